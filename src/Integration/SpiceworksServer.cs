using System.Collections.Generic;
using QuabeNix.ZALVOTODeploy.Spiceworks;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    public sealed class SpiceworksServer
    {
        public IEnumerable<SpiceworksGroup> GetAllGroups() { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
        public SpiceworksGroup GetGroup(int collectionId, IEnumerable<SpiceworksGroup> groups) { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
        public IEnumerable<SpiceworksComputer> GetGroupComputers(SpiceworksGroup group) { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
        public IEnumerable<SpiceworksComputer> GetGroupComputers(int collectionId, IEnumerable<SpiceworksGroup> groups) { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
    }
}
