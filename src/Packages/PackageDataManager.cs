/*
 * Counts and finds Packages rows by their Kind text ("Local", "Library", "AutoDeploy"), each query
 * on its own connection.
 */
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    public sealed class PackageDataManager
    {
        private static readonly PackageDataManager _current = new PackageDataManager();

        public static PackageDataManager Current
        {
            get { return _current; }
        }

        public int GetCountLocal()
        {
            return GetCount("Local");
        }

        public int GetCountLibrary()
        {
            return GetCount("Library");
        }

        public int GetCountAutoDeploy()
        {
            return GetCount("AutoDeploy");
        }

        /// <summary>
        /// The approved version's copy, or null.
        /// </summary>
        public Package OpenAutoDeploy(PackageVersionId versionId)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // The found PackageId is turned into a typed id and passed to Package.Open, which
                // loads the row outside this connection's query.
                return Package.Open(connection.QueryInt("select PackageId from Packages where Kind = @0 and PackageVersionId = @1", "AutoDeploy", versionId).AsRowId<PackageId>());
            }
        }

        /// <summary>
        /// Shared by the three count methods; the kind text must match the stored Kind exactly as
        /// the query compares it.
        /// </summary>
        private static int GetCount(string kind)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Gives 0 when no package has that kind.
                return connection.QueryInt("select count(*) from Packages where Kind = @0", kind);
            }
        }
    }
}
