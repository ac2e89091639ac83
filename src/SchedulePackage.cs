using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class SchedulePackageId : RowId
    {
    }

    public class SchedulePackage
    {
        public static Publisher<SchedulePackageId> Inserted { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public static Publisher<SchedulePackageId> Updated { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public static SchedulePackageDataManager DataManager { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public SchedulePackageId Id { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public Package OpenPackage() { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); }
    }
}
