using System.IO;
using QuabeNix.Data;
using QuabeNix.Remote;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Settings of the agent service that runs the steps on a target.
    /// </summary>
    public sealed class TargetServiceSettings : SettingsBase
    {
        public static readonly Setting<string> WorkingFolderSetting = new Setting<string>(typeof(TargetServiceSettings), "WorkingFolder", Path.Combine(Path.GetTempPath(), DeploymentSettings.TargetServiceName));

        private static readonly TargetServiceSettings _current = new TargetServiceSettings();

        public static TargetServiceSettings Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The folder on the target where the agent runs the steps.
        /// </summary>
        public string WorkingFolder
        {
            get { return Get(WorkingFolderSetting); }
        }

        public void Initialize(RemoteRunnerSettings settings)
        {
            settings.WorkingFolder = WorkingFolder;
        }
    }
}
