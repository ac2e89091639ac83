using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class TargetFilterDataManager
    {
        private static readonly TargetFilterDataManager _current = new TargetFilterDataManager();

        public static TargetFilterDataManager Current
        {
            get { return _current; }
        }

        public IEnumerable<TargetFilter> OpenAll()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query("select IsInclude, Pattern from TargetFilters").Select(row => new TargetFilter(row.Get<bool>("IsInclude"), row.Get<string>("Pattern"))).ToList();
            }
        }
    }
}
