using System.Collections.Generic;

namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    public sealed class SpiceworksGroup
    {
        public string Name { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public int CollectionId { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public string FriendlyName { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public static void RefreshGroup(SpiceworksGroup group, IEnumerable<SpiceworksComputer> computers) { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
        public static void Refresh(IEnumerable<SpiceworksGroup> groups, Dictionary<int, IEnumerable<SpiceworksComputer>> computers) { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
        public static int Count() { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
    }
}
