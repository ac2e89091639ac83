namespace QuabeNix.ZALVOTODeploy.Sharing
{
    public sealed class SharedDatabaseImporter
    {
        public void Import(bool fullRefresh) { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); }
    }
}
