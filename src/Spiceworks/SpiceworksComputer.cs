namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    public sealed class SpiceworksComputer
    {
        public static int Count() { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
    }
}
