/*
 * Every 8 hours this deletes deployment reports through DeploymentDataManager and removes step
 * output files.
 */
using System;
using QuabeNix.Service;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Removes deployment reports from the database.
    /// </summary>
    internal class DeploymentCleanup : ServiceThread
    {
        public DeploymentCleanup()
            : base(TimeSpan.FromHours(8))
        {
        }

        protected override void Execute()
        {
            var days = DeploymentSettings.Current.CleanupDays;
            // A CleanupDays of zero or less keeps all reports, but output files are cleaned either
            // way.
            if (days > 0)
            {
                DeploymentDataManager.Cleanup(days);
            }
            DeploymentComputerStepDataManager.Current.CleanupOutputFiles();
        }
    }
}
