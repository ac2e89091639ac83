using System;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleTriggers
    {
        public DateTime? GetNextRunTime(DateTime after) { throw new System.NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command"); }
    }
}
