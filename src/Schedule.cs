/*
 * Reads schedules from the database and offers static publishers that announce inserted, updated
 * and deleted schedules by id. OpenAll lists every ScheduleId and calls Open for each. Open checks
 * that the row exists, then loads that schedule's trigger rows into a ScheduleTriggers. Packages
 * are not loaded with the schedule; they are queried each time the property is read. SetLastError
 * writes an error to a schedule row without opening the schedule.
 */
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleId : RowId
    {
    }

    /// <summary>
    /// A schedule (Schedules): its triggers (ScheduleTriggers), the packages it deploys
    /// (SchedulePackages) and its target computers (ScheduleComputers). The console publishes
    /// Inserted, Updated and Deleted when it saves one.
    /// </summary>
    public sealed class Schedule
    {
        private static readonly Publisher<ScheduleId> _inserted = new Publisher<ScheduleId>();
        private static readonly Publisher<ScheduleId> _updated = new Publisher<ScheduleId>();
        private static readonly Publisher<ScheduleId> _deleted = new Publisher<ScheduleId>();

        public static Publisher<ScheduleId> Inserted
        {
            get { return _inserted; }
        }

        public static Publisher<ScheduleId> Updated
        {
            get { return _updated; }
        }

        public static Publisher<ScheduleId> Deleted
        {
            get { return _deleted; }
        }

        /// <summary>
        /// Set only by Open, so it always names a row that existed when the schedule was opened.
        /// </summary>
        public ScheduleId Id { get; private set; }

        /// <summary>
        /// In their order, read anew on every get.
        /// </summary>
        public IEnumerable<SchedulePackage> Packages
        {
            get { return SchedulePackage.OpenAll(Id); }
        }

        public ScheduleTriggers ScheduleTriggers { get; private set; }

        public static IEnumerable<Schedule> OpenAll()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // ToList runs the query and every Open before the connection is disposed; a
                // schedule deleted between the two queries yields a null entry.
                return connection.Query("select ScheduleId from Schedules").Select(row => Open(row.Get<ScheduleId>("ScheduleId"))).ToList();
            }
        }

        /// <summary>
        /// Null when there is no such schedule.
        /// </summary>
        public static Schedule Open(ScheduleId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Checked first, so an unknown id gives null rather than a schedule with no
                // triggers.
                if (!connection.QueryBoolean("select 1 from Schedules where ScheduleId = @0", id))
                {
                    return null;
                }
                // Triggers are read once here, so later trigger changes are seen only after a
                // fresh Open.
                return new Schedule { Id = id, ScheduleTriggers = new ScheduleTriggers(connection.Query("select * from ScheduleTriggers where ScheduleId = @0", id)) };
            }
        }

        public static void SetLastError(ScheduleId id, Error error)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Parameters bind by position, @0 to id and @1 to error; an unknown id updates no
                // row.
                connection.Execute("update Schedules set LastError = @1 where ScheduleId = @0", id, error);
            }
        }
    }
}
