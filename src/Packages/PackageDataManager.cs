using System;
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

        public Package OpenAutoDeploy(PackageVersionId versionId)
        {
            throw new NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules");
        }

        private static int GetCount(string kind)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.QueryInt("select count(*) from Packages where Kind = @0", kind);
            }
        }
    }
}
