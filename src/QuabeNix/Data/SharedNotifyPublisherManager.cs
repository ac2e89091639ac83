namespace QuabeNix.Data
{
    /// <summary>
    /// Switches publishing of the change events off and on.
    /// </summary>
    public static class SharedNotifyPublisherManager
    {
        public static bool IsPaused { get; private set; }

        public static void Pause()
        {
            IsPaused = true;
        }

        public static void Resume()
        {
            IsPaused = false;
        }
    }
}
