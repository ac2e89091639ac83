using System.Collections.Generic;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleDataManager
    {
        public static ScheduleDataManager Current { get { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); } }
        public void StartHeartbeatSchedules(IEnumerable<TargetComputer> computers) { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
    }
}
