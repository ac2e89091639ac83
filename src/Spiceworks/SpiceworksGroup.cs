using System.Collections.Generic;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    /// <summary>
    /// A Spiceworks group of computers, identified on the server by its CollectionId.
    /// </summary>
    public sealed class SpiceworksGroup
    {
        public SpiceworksGroup(int collectionId, string name)
        {
            CollectionId = collectionId;
            Name = name;
        }

        public string Name { get; private set; }

        public int CollectionId { get; private set; }

        public string FriendlyName
        {
            get { return Name.IfEmpty("Group " + CollectionId); }
        }

        public static void RefreshGroup(SpiceworksGroup group, IEnumerable<SpiceworksComputer> computers)
        {
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                SpiceworksGroupDataManager.Current.Save(group);
                SpiceworksComputerDataManager.Current.Replace(group.CollectionId, computers);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Makes the cached groups those given and replaces the computers of each group in the
        /// dictionary; a group missing from it keeps the computers it had.
        /// </summary>
        public static void Refresh(IEnumerable<SpiceworksGroup> groups, Dictionary<int, IEnumerable<SpiceworksComputer>> computers)
        {
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                SpiceworksGroupDataManager.Current.Replace(groups);
                computers.ForEach(item => SpiceworksComputerDataManager.Current.Replace(item.Key, item.Value));
                transaction.Commit();
            }
        }

        public static int Count()
        {
            return SpiceworksGroupDataManager.Current.GetCount();
        }
    }
}
