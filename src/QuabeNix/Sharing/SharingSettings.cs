using QuabeNix.Data;

namespace QuabeNix.Sharing
{
    public sealed class SharingSettings : SettingsBase
    {
        public static SharingSettings Current { get { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); } }
        public bool CanShareWithSelf { get { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); } }
        public bool RequestFullRefresh { get { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); } set { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); } }
        public bool IsTesting { get { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); } }
        public void StartTesting(bool isTesting) { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); }
        public void Test() { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); }
    }
}
