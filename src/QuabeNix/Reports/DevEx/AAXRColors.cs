namespace QuabeNix.Reports.DevEx
{
    /// <summary>
    /// The colours of the reports (the plain-text exports of the report stand-in have none).
    /// </summary>
    public static class AAXRColors
    {
        public static bool IsInColor { get; set; }
    }
}
