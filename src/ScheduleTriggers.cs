using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// A schedule's rows of ScheduleTriggers (see Schema.sql for their kinds).
    /// </summary>
    public sealed class ScheduleTriggers
    {
        private readonly List<DataRow> _triggers;

        internal ScheduleTriggers(List<DataRow> triggers)
        {
            _triggers = triggers;
        }

        /// <summary>
        /// The earliest run time of the triggers later than the given time; null for none.
        /// </summary>
        public DateTime? GetNextRunTime(DateTime after)
        {
            return _triggers.Select(item => GetNextRunTime(item, after)).Min();
        }

        private static DateTime? GetNextRunTime(DataRow trigger, DateTime after)
        {
            var kind = trigger.Get<string>("Kind");
            var start = trigger.Get<DateTime>("StartTime");
            if (kind == "Heartbeat" || (kind == "Once" && start <= after))
            {
                return null;
            }
            if (start > after)
            {
                return start;
            }
            var interval = trigger.Get<TimeSpan>("Interval").Ticks;
            return start.AddTicks(((after - start).Ticks / interval + 1) * interval);
        }
    }
}
