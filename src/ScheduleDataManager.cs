/*
 * Starts schedules that have a heartbeat trigger. It reads their ids, opens each schedule, matches
 * it against the given computers, and saves one new deployment per package to the matching ones.
 */
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleDataManager
    {
        private static readonly ScheduleDataManager _current = new ScheduleDataManager();

        public static ScheduleDataManager Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Pending deployments of each heartbeat schedule's packages to those of the computers that
        /// are its targets.
        /// </summary>
        public void StartHeartbeatSchedules(IEnumerable<TargetComputer> computers)
        {
            List<ScheduleId> ids;
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Distinct, so a schedule with several heartbeat triggers is handled only once;
                // the connection is closed before any schedule is opened.
                ids = connection.Query("select distinct ScheduleId from ScheduleTriggers where Kind = @0", "Heartbeat").Select(row => row.Get<ScheduleId>("ScheduleId")).ToList();
            }
            // Schedules that can no longer be opened come back null and are skipped.
            foreach (var schedule in ids.Select(Schedule.Open).Where(item => item != null))
            {
                var targets = Deployment.GetDeploymentComputers(schedule, computers);
                // Creates no deployment when none of the given computers is a target of this
                // schedule.
                if (targets.IsEmpty())
                {
                    continue;
                }
                foreach (var package in schedule.Packages.Select(item => item.OpenPackage()).Where(item => item != null))
                {
                    // Saves one deployment per package, in the schedule's package order; packages
                    // that can no longer be opened are skipped.
                    Deployment.Create(schedule, package.Id, targets).Save();
                }
            }
        }
    }
}
