using System.Collections.Generic;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleId : RowId
    {
    }

    public sealed class Schedule
    {
        public static Publisher<ScheduleId> Inserted { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public static Publisher<ScheduleId> Updated { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public static Publisher<ScheduleId> Deleted { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public ScheduleId Id { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public IEnumerable<SchedulePackage> Packages { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public ScheduleTriggers ScheduleTriggers { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public static IEnumerable<Schedule> OpenAll() { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); }
        public static Schedule Open(ScheduleId id) { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); }
        public static void SetLastError(ScheduleId id, Error error) { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); }
    }
}
