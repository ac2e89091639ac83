/*
 * Stores computer names per collection id and counts them, through one shared instance.
 */
using System.Collections.Generic;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    public sealed class SpiceworksComputerDataManager
    {
        private static readonly SpiceworksComputerDataManager _current = new SpiceworksComputerDataManager();

        public static SpiceworksComputerDataManager Current
        {
            get { return _current; }
        }

        public int GetCount()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Names that differ only in case, or that appear in several collections, are
                // counted once.
                return connection.QueryInt("select count(distinct lower(Name)) from SpiceworksComputers");
            }
        }

        public void Replace(int collectionId, IEnumerable<SpiceworksComputer> computers)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Replaces the whole collection: the old names go and the given ones are inserted
                // one by one, so an empty list leaves the collection with no computers.
                connection.Execute("delete from SpiceworksComputers where CollectionId = @0", collectionId);
                computers.ForEach(item => connection.Insert("SpiceworksComputers", "CollectionId, Name", collectionId, item.Name));
            }
        }
    }
}
