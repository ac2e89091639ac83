/*
 * Reads single columns of a SchedulePackages row by id, converting the returned text to the
 * requested type through DbValue.FromDb.
 */
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class SchedulePackageDataManager
    {
        public PackageVersionId GetCurrentVersionId(SchedulePackageId id)
        {
            return Get<PackageVersionId>("CurrentVersionId", id);
        }

        public ScheduleId GetScheduleId(SchedulePackageId id)
        {
            return Get<ScheduleId>("ScheduleId", id);
        }

        private static T Get<T>(string column, SchedulePackageId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // The column name is concatenated into the query, so only the fixed column names
                // passed by the methods above should reach it.
                return DbValue.FromDb<T>(connection.QueryString("select " + column + " from SchedulePackages where SchedulePackageId = @0", id));
            }
        }
    }
}
