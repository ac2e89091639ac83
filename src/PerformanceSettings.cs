/*
 * Declares the performance settings as static Setting descriptors, each with its name and default,
 * and reads them through SettingsBase.Get on one shared instance. All properties here are
 * read-only.
 */
using System.Reflection;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Thread limits, bandwidth, copy mode and address testing.
    /// </summary>
    public sealed class PerformanceSettings : SettingsBase
    {
        /// <summary>
        /// Public static descriptors let other code refer to a setting, or to its Property, without
        /// an instance.
        /// </summary>
        public static readonly Setting<int> MaxServerThreadsSetting = new Setting<int>(typeof(PerformanceSettings), "MaxServerThreads", 10);
        public static readonly Setting<int> MaxDeploymentThreadsSetting = new Setting<int>(typeof(PerformanceSettings), "MaxDeploymentThreads", 5);
        public static readonly Setting<bool> TestMultipleAddressesEnabledSetting = new Setting<bool>(typeof(PerformanceSettings), "TestMultipleAddressesEnabled", false);
        /// <summary>
        /// Default 100 percent.
        /// </summary>
        public static readonly Setting<int> BandwidthLimitPercentSetting = new Setting<int>(typeof(PerformanceSettings), "BandwidthLimitPercent", 100);
        /// <summary>
        /// Push is the default; PackageDefinition.ActualCopyMode falls back to this value when a
        /// package sets none.
        /// </summary>
        public static readonly Setting<CopyMode> ActualCopyModeSetting = new Setting<CopyMode>(typeof(PerformanceSettings), "ActualCopyMode", CopyMode.Push);

        private static readonly PerformanceSettings _current = new PerformanceSettings();

        public static PerformanceSettings Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The property is taken from the Setting descriptor.
        /// </summary>
        public static PropertyInfo ActualCopyModeProperty
        {
            get { return ActualCopyModeSetting.Property; }
        }

        public int MaxServerThreads
        {
            get { return Get(MaxServerThreadsSetting); }
        }

        public int MaxDeploymentThreads
        {
            get { return Get(MaxDeploymentThreadsSetting); }
        }

        public bool TestMultipleAddressesEnabled
        {
            get { return Get(TestMultipleAddressesEnabledSetting); }
        }

        public int BandwidthLimitPercent
        {
            get { return Get(BandwidthLimitPercentSetting); }
        }

        /// <summary>
        /// The copy mode of packages that set none of their own.
        /// </summary>
        public CopyMode ActualCopyMode
        {
            get { return Get(ActualCopyModeSetting); }
        }
    }
}
