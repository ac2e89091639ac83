using System.Collections.Generic;

namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    public sealed class SpiceworksCache
    {
        public Dictionary<string, SpiceworksGroup> Groups { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
    }
}
