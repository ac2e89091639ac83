using System.Collections.Generic;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleDataManager
    {
        private static readonly ScheduleDataManager _current = new ScheduleDataManager();

        public static ScheduleDataManager Current
        {
            get { return _current; }
        }

        public void StartHeartbeatSchedules(IEnumerable<TargetComputer> computers) { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
    }
}
