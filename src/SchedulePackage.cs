/*
 * Reads a schedule's packages from SchedulePackages in order and opens the package each one refers
 * to. Rows with a LibraryName become Library.AutoDeploySchedulePackage instances and the rest
 * plain SchedulePackage, which is why the class is not sealed. Static publishers for inserted and
 * updated ids, and a shared data manager, are also held here.
 */
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class SchedulePackageId : RowId
    {
    }

    /// <summary>
    /// A package of a schedule (SchedulePackages), deployed in the order of Position.
    /// </summary>
    public class SchedulePackage
    {
        private static readonly Publisher<SchedulePackageId> _inserted = new Publisher<SchedulePackageId>();
        private static readonly Publisher<SchedulePackageId> _updated = new Publisher<SchedulePackageId>();
        private static readonly SchedulePackageDataManager _dataManager = new SchedulePackageDataManager();
        /// <summary>
        /// Set only by OpenAll; the stored id is resolved again on every OpenPackage call.
        /// </summary>
        private PackageId _packageId;

        public static Publisher<SchedulePackageId> Inserted
        {
            get { return _inserted; }
        }

        public static Publisher<SchedulePackageId> Updated
        {
            get { return _updated; }
        }

        public static SchedulePackageDataManager DataManager
        {
            get { return _dataManager; }
        }

        public SchedulePackageId Id { get; private set; }

        /// <summary>
        /// Null when the package is gone.
        /// </summary>
        public Package OpenPackage()
        {
            return Package.Open(_packageId);
        }

        internal static IEnumerable<SchedulePackage> OpenAll(ScheduleId scheduleId)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Ties in Position fall back to SchedulePackageId, so the order is stable. The
                // list is built before the connection is disposed.
                return connection.Query("select SchedulePackageId, PackageId, LibraryName from SchedulePackages where ScheduleId = @0 order by Position, SchedulePackageId", scheduleId).Select(row =>
                {
                    // A null LibraryName gives the plain type and any value gives the library
                    // subclass; both are filled the same way below.
                    var item = row.IsNull("LibraryName") ? new SchedulePackage() : new Library.AutoDeploySchedulePackage();
                    item.Id = row.Get<SchedulePackageId>("SchedulePackageId");
                    item._packageId = row.Get<PackageId>("PackageId");
                    return item;
                }).ToList();
            }
        }
    }
}
