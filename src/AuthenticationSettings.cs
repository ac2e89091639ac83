using QuabeNix.Data;
using QuabeNix.Remote;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class AuthenticationSettings : SettingsBase
    {
        public static readonly Setting<RunAsMode> RunAsSetting = new Setting<RunAsMode>(typeof(AuthenticationSettings), "RunAs", RunAsMode.DeploymentUser);

        private static readonly AuthenticationSettings _current = new AuthenticationSettings();

        public static AuthenticationSettings Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The run-as of deployments and packages that set none of their own.
        /// </summary>
        public RunAsMode RunAs
        {
            get { return Get(RunAsSetting); }
        }
    }
}
