/*
 * Keeps the list of groups, keyed by CollectionId, through one shared instance, and keeps the
 * computers table in step with it: replacing the groups removes computers whose collection is no
 * longer listed.
 */
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Spiceworks
{
    public sealed class SpiceworksGroupDataManager
    {
        private static readonly SpiceworksGroupDataManager _current = new SpiceworksGroupDataManager();

        public static SpiceworksGroupDataManager Current
        {
            get { return _current; }
        }

        public int GetCount()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.QueryInt("select count(*) from SpiceworksGroups");
            }
        }

        public List<SpiceworksGroup> GetAll()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query("select CollectionId, Name from SpiceworksGroups").Select(row => new SpiceworksGroup(row.Get<int>("CollectionId"), row.Get<string>("Name"))).ToList();
            }
        }

        public void Save(SpiceworksGroup group)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Insert or replace overwrites a conflicting row instead of failing, so saving a
                // group again rewrites it rather than raising an error.
                connection.Execute("insert or replace into SpiceworksGroups (CollectionId, Name) values (@0, @1)", group.CollectionId, group.Name);
            }
        }

        /// <summary>
        /// Makes the groups given the only ones; the computers of the groups gone go with them.
        /// </summary>
        public void Replace(IEnumerable<SpiceworksGroup> groups)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                connection.Execute("delete from SpiceworksGroups");
                // Save opens its own connection for each group.
                groups.ForEach(Save);
                // Runs after the new groups are saved, so computers of groups that remain are
                // kept; an empty list removes every computer.
                connection.Execute("delete from SpiceworksComputers where CollectionId not in (select CollectionId from SpiceworksGroups)");
            }
        }
    }
}
