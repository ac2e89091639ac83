/*
 * Declares the deployment settings with their stored names and defaults, and exposes read-only
 * typed properties on one shared instance. Each getter goes through SettingsBase.Get on every
 * access, and nothing is cached here.
 */
using System;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Deployment preferences.
    /// </summary>
    public sealed class DeploymentSettings : SettingsBase
    {
        public const string TargetServiceName = "ZALVOTODeployAgent";

        /// <summary>
        /// Default 0, which CleanupDays treats as keeping finished deployments forever.
        /// </summary>
        public static readonly Setting<int> CleanupDaysSetting = new Setting<int>(typeof(DeploymentSettings), "CleanupDays", 0);
        /// <summary>
        /// Default 30, which ComputerTimeout reads as minutes.
        /// </summary>
        public static readonly Setting<int> ComputerTimeoutSetting = new Setting<int>(typeof(DeploymentSettings), "ComputerTimeout", 30);
        /// <summary>
        /// Default 1024 * 1024, that is 1,048,576.
        /// </summary>
        public static readonly Setting<int> MaxStepOutputSizeSetting = new Setting<int>(typeof(DeploymentSettings), "MaxStepOutputSize", 1024 * 1024);
        /// <summary>
        /// Default is five minutes.
        /// </summary>
        public static readonly Setting<TimeSpan> WaitForWakeOnlineSetting = new Setting<TimeSpan>(typeof(DeploymentSettings), "WaitForWakeOnline", TimeSpan.FromMinutes(5));
        /// <summary>
        /// Default false.
        /// </summary>
        public static readonly Setting<bool> ScanAfterDeploymentSetting = new Setting<bool>(typeof(DeploymentSettings), "ScanAfterDeployment", false);
        /// <summary>
        /// Default null, so no scan profile is chosen until one is set.
        /// </summary>
        public static readonly Setting<ScanProfileId> InventoryScanProfileIdSetting = new Setting<ScanProfileId>(typeof(DeploymentSettings), "InventoryScanProfileId", null);

        private static readonly DeploymentSettings _current = new DeploymentSettings();

        public static DeploymentSettings Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Days a finished deployment is kept; 0 or less keeps them forever.
        /// </summary>
        public int CleanupDays
        {
            get { return Get(CleanupDaysSetting); }
        }

        /// <summary>
        /// Minutes a computer may run a package that sets no timeout of its own.
        /// </summary>
        public int ComputerTimeout
        {
            get { return Get(ComputerTimeoutSetting); }
        }

        public int MaxStepOutputSize
        {
            get { return Get(MaxStepOutputSizeSetting); }
        }

        public TimeSpan WaitForWakeOnline
        {
            get { return Get(WaitForWakeOnlineSetting); }
        }

        public bool ScanAfterDeployment
        {
            get { return Get(ScanAfterDeploymentSetting); }
        }

        public ScanProfileId InventoryScanProfileId
        {
            get { return Get(InventoryScanProfileIdSetting); }
        }
    }
}
