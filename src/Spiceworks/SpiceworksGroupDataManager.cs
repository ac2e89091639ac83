namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    public sealed class SpiceworksGroupDataManager
    {
        public static SpiceworksGroupDataManager Current { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public int GetCount() { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
    }
}
