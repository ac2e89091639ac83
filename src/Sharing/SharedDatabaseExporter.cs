namespace QuabeNix.ZALVOTODeploy.Sharing
{
    public sealed class SharedDatabaseExporter
    {
        public void Export() { throw new System.NotImplementedException("Shared packages: export, import and test of the shared folder"); }
    }
}
