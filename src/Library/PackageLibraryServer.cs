namespace QuabeNix.ZALVOTODeploy.Library
{
    public sealed class PackageLibraryServer
    {
        public static PackageLibraryServer Current { get { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
        public void Update() { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); }
        public void AutoDeployApproval() { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); }
    }
}
