using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// What happens to targets that don't answer.
    /// </summary>
    public sealed class OfflineSettings : SettingsBase
    {
        public static readonly Setting<bool> UsePingSetting = new Setting<bool>(typeof(OfflineSettings), "UsePing", true);
        public static readonly Setting<bool> TryWolSetting = new Setting<bool>(typeof(OfflineSettings), "TryWol", false);
        public static readonly Setting<int> RetryQueueDaysSetting = new Setting<int>(typeof(OfflineSettings), "RetryQueueDays", 7);

        private static readonly OfflineSettings _current = new OfflineSettings();

        public static OfflineSettings Current
        {
            get { return _current; }
        }

        /// <summary>
        /// A target that doesn't answer ping fails as offline.
        /// </summary>
        public bool UsePing
        {
            get { return Get(UsePingSetting); }
        }

        /// <summary>
        /// A target that doesn't answer ping is woken first.
        /// </summary>
        public bool TryWol
        {
            get { return Get(TryWolSetting); }
        }

        public int RetryQueueDays
        {
            get { return Get(RetryQueueDaysSetting); }
        }
    }
}
