using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Library
{
    public sealed class LibrarySettings : SettingsBase
    {
        public static Setting<Error> AutoDeployApprovalErrorSetting { get { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
        public static LibrarySettings Current { get { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
        public Error AutoDeployApprovalError { get { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } set { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
        public bool ConsolePerformAutoDeployApproval { set { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
        public Error UpdateError { get { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
        public bool ConsolePerformUpdate { set { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
    }
}
