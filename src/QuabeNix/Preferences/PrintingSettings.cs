/*
 * Holds one setting, IsInColor, defaulting to true, declared as a static Setting and read through
 * SettingsBase.Get on the one shared instance, with no setter.
 */
using QuabeNix.Data;

namespace QuabeNix.Preferences
{
    public sealed class PrintingSettings : SettingsBase
    {
        public static readonly Setting<bool> IsInColorSetting = new Setting<bool>(typeof(PrintingSettings), "IsInColor", true);

        private static readonly PrintingSettings _current = new PrintingSettings();

        public static PrintingSettings Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Whether reports are printed and exported in colour.
        /// </summary>
        public bool IsInColor
        {
            get { return Get(IsInColorSetting); }
        }
    }
}
