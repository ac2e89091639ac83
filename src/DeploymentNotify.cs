/*
 * Finished deployments are collected from other threads through Add into a shared static set.
 * Every 5 seconds, on an STA thread, Execute drains the set and sends a notification for each
 * deployment whose SendNotify is not the default report id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Service;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// When a deployment ends, schedules an email message to be sent if enabled in the package.
    /// </summary>
    internal class DeploymentNotify : ServiceThread
    {
        /// <summary>
        /// Because this is a set, a deployment added twice before the next drain is notified once.
        /// Every access locks it.
        /// </summary>
        [NotNull] private static readonly HashSet<RunningDeployment> _deployments = new HashSet<RunningDeployment>();

        public DeploymentNotify()
            : base(TimeSpan.FromSeconds(5))
        {
        }

        protected override bool UseSTAThread
        {
            get { return true; }
        }

        internal static void Add(RunningDeployment runningDeployment)
        {
            lock (_deployments)
            {
                _deployments.Add(runningDeployment);
            }
        }

        protected override void Execute()
        {
            foreach (var deployment in GetDeployments())
            {
                if (deployment.Deployment.SendNotify != default(Reports.DetailReportDefinitionId))
                {
                    Notification.SendNotification(deployment);
                }
            }
        }

        private IEnumerable<RunningDeployment> GetDeployments()
        {
            List<RunningDeployment> deployments;
            lock (_deployments)
            {
                // The set is copied and cleared under the lock, so sending runs outside it. Each
                // deployment is taken out once and is not queued again here.
                deployments = _deployments.ToList();
                _deployments.Clear();
            }
            return deployments;
        }
    }
}
