/*
 * Once a minute, outside free mode, asks the inventory database for computers reported online
 * since the last successful query and starts heartbeat schedules for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Diagnostics;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy.Integration;
using QuabeNix.Service;

namespace QuabeNix.ZALVOTODeploy
{
    internal class StartHeartbeatScheduledDeployments : ServiceThread
    {
        private DateTime _lastExecuted;

        public StartHeartbeatScheduledDeployments()
            : base( TimeSpan.FromSeconds( 60 ) )
        {
            this._lastExecuted = DateTime.Now;
        }

        protected override bool CanExecute()
        {
            return ProductLicense.Current.IsNotFreeMode;
        }

        protected override void Execute()
        {
            var computerList = this.GetOnlineComputers();
            if(computerList != null)
            {
                ScheduleDataManager.Current.StartHeartbeatSchedules(computerList);
            }
        }

        [CanBeNull]
        private IEnumerable<TargetComputer> GetOnlineComputers()
        {
            var now = DateTime.Now;
            try
            {
                var onlineComputers = ZALVOTOInventoryDatabase.Current.GetOnlineComputers(this._lastExecuted).Select(item => new TargetComputer(item.HostName)).ToList();
                // The time is taken before the query, so entries that arrive while it runs fall
                // into the next window. The window moves only on success, so after a failure the
                // next pass queries again from the same point.
                this._lastExecuted = now.AddMilliseconds(1);
                return onlineComputers;
            }
            catch(Exception ex)
            {
                Log.Current.Debug(ex);
            }
            // Null tells Execute to skip scheduling for this pass.
            return null;
        }
    }
}
