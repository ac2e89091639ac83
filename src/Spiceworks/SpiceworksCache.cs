using System.Collections.Generic;
using System.Linq;

namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    /// <summary>
    /// The cached groups as they are now, keyed by their CollectionId as text.
    /// </summary>
    public sealed class SpiceworksCache
    {
        private readonly Dictionary<string, SpiceworksGroup> _groups = SpiceworksGroupDataManager.Current.GetAll().ToDictionary(item => item.CollectionId.AsString());

        public Dictionary<string, SpiceworksGroup> Groups
        {
            get { return _groups; }
        }
    }
}
