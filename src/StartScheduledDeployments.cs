/*
 * Once a second, outside free mode, starts deployments for cached open schedules whose next run
 * time falls between the previous pass and this one. The schedule cache is reloaded every five
 * minutes and patched on insert, update and delete events, under the same lock Execute holds.
 * StartSchedule does not deploy auto-deploy packages outside enterprise mode. Instead it records
 * them in a shared pending table and throws AutoDeployNoPackageException when the schedule fires
 * again more than 15 minutes after the package was first recorded.
 */
namespace QuabeNix.ZALVOTODeploy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QuabeNix;
    using QuabeNix.Diagnostics;
    using QuabeNix.License;
    using QuabeNix.ZALVOTODeploy.Library;
    using QuabeNix.ZALVOTODeploy.Packages;
    using QuabeNix.Service;


    internal class StartScheduledDeployments : ServiceThread
    {
        private DateTime _lastRefresh;
        private readonly List<Schedule> _schedules=new List<Schedule>( );
        /// <summary>
        /// Start of the current trigger window. Each pass looks for run times after the previous
        /// pass, so each trigger time is caught by exactly one pass.
        /// </summary>
        private DateTime _packageStartWindow=DateTime.Now;

        /// <summary>
        /// Static, so pending entries are shared by all instances and by direct calls to
        /// StartSchedule.
        /// </summary>
        private static readonly Dictionary<SchedulePackageId, DateTime> PendingAutoDeploySchedules
            =new Dictionary<SchedulePackageId, DateTime>( );


        public StartScheduledDeployments( )
            : base(TimeSpan.FromSeconds(1))
        {
            Schedule.Deleted.Published+=this.ScheduleChanged;
            Schedule.Inserted.Published+=this.ScheduleChanged;
            Schedule.Updated.Published+=this.ScheduleChanged;
        }

        protected override bool CanExecute( )
        {
            return ProductLicense.Current.IsNotFreeMode;
        }

        protected override void Execute( )
        {
            lock(this._schedules)
            {
                // _lastRefresh starts at its default value, so the first pass loads all open
                // schedules.
                if(this._lastRefresh.Elapsed( ).TotalMinutes>=5 )
                {
                    this._schedules.ResetWith(Schedule.OpenAll( ));
                    this._lastRefresh=DateTime.Now;
                }
                var now=DateTime.Now;
                foreach(var schedule in this._schedules.ToList( ))
                {
                    try
                    {
                        // For example, with the previous pass at 10:00:00, a trigger at 10:00:00.5
                        // and now at 10:00:01, the next run is at or before now, so the schedule
                        // starts. The next pass looks after 10:00:01 and does not start it again.
                        var nextRun=schedule.ScheduleTriggers.GetNextRunTime(this._packageStartWindow);
                        if(nextRun!=null&&nextRun.Value<=now )
                        {
                            StartSchedule(schedule);
                        }
                    }
                    catch(Exception ex)
                    {
                        // A failing schedule is logged and does not stop the remaining schedules.
                        Log.Current.Warning(ex);
                    }
                }
                
                if(ProductLicense.Current.IsEnterpriseMode)
                {
                    // Only in enterprise mode, where StartSchedule never adds entries, pending
                    // packages are retried each pass until a current version exists, then
                    // deployed once and no longer pending.
                    foreach(var schedulePackageId in PendingAutoDeploySchedules.Keys.ToList( ) )
                    {
                        try
                        {
                            var currentVersionId=SchedulePackage.DataManager.GetCurrentVersionId(schedulePackageId);
                            if(currentVersionId!=null)
                            {
                                var package=PackageDataManager.Current.OpenAutoDeploy(currentVersionId);
                                if(package!=null)
                                {
                                    StartAutoDeploySchedule(
                                        Schedule.Open(SchedulePackage.DataManager.GetScheduleId(schedulePackageId)),
                                        package);
                                    PendingAutoDeploySchedules.Remove(schedulePackageId);
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.Current.Warning(ex);
                        }
                    }
                }
                // The window advances to the time taken before the loop, so time spent starting
                // deployments is checked again on the next pass.
                this._packageStartWindow=now;
            }
        }

        private void ScheduleChanged(ScheduleId scheduleId)
        {
            lock(this._schedules )
            {
                // Replaces the cached copy with a fresh one. If Open returns null, as for a
                // deleted schedule, the entry is simply dropped.
                this._schedules.RemoveWhere(item => item.Id==scheduleId);
                var schedule=Schedule.Open(scheduleId);
                if(schedule!=null)
                {
                    this._schedules.Add(schedule);
                }
            }
        }

        private static void StartAutoDeploySchedule(Schedule schedule, [NotNull] ZALVOTODeploy.Packages.Package package)
        {
            var computers=Deployment.GetDeploymentComputers(schedule, null);
            var deployment=Deployment.Create(schedule, package.Id, computers);
            // A deployment with no target computers is not saved.
            if(deployment.Targets.IsNotEmpty())
            {
                deployment.Save();
            }
        }

        internal static void StartSchedule([NotNull] Schedule schedule)
        {
            // This method can be called directly, so it repeats the free-mode check that
            // CanExecute makes for the thread.
            if(ProductLicense.Current.IsFreeMode)
            {
                return;
            }
            try
            {
                // The target computers are worked out once and shared by every package of the
                // schedule.
                var computers=Deployment.GetDeploymentComputers(schedule, null);
                foreach(var package in schedule.Packages )
                {
                    var auto=package as AutoDeploySchedulePackage;
                    if(auto!=null&&!ProductLicense.Current.IsEnterpriseMode)
                    {
                        if(PendingAutoDeploySchedules.ContainsKey(auto.Id))
                        {
                            // For example, a package recorded pending at 10:00 is skipped quietly
                            // until 10:15. After that a new firing throws, and the error is stored
                            // on the schedule.
                            if(PendingAutoDeploySchedules[auto.Id]+TimeSpan.FromMinutes(15)<DateTime.Now)
                            {
                                throw new AutoDeployNoPackageException(auto.CurrentVersionId);
                            }
                            continue;
                        }
                        PendingAutoDeploySchedules.Add(auto.Id,DateTime.Now);
                    }
                    else
                    {
                        var localPackage=package.OpenPackage();
                        if(localPackage!=null)
                        {
                            Log.Current.Debug("Starting Schedule {0} Package {1} {2}", schedule.Id, package.Id, localPackage.Path);
                            var newDeployment=Deployment.Create(schedule, localPackage.Id, computers);
                            if(newDeployment.Targets.IsNotEmpty())
                            {
                                newDeployment.Save();
                            }
                        }
                    }
                }
                // Any exception stops the remaining packages of this schedule and is logged and
                // stored as its last error; success clears the stored error.
                Schedule.SetLastError(schedule.Id,Error.Empty);
            }
            catch(Exception ex)
            {
                Log.Current.Error(ex);
                Schedule.SetLastError(schedule.Id, Error.Create(ex));
            }
        }
    }
}
