using System;
using QuabeNix.Data;
using QuabeNix.Stats;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class DeploymentDataManager
    {
        private static readonly DeploymentDataManager _current = new DeploymentDataManager();
        private readonly Publisher<DeploymentId> _updated = new Publisher<DeploymentId>();

        public static DeploymentDataManager Current
        {
            get { return _current; }
        }

        public Publisher<DeploymentId> Updated
        {
            get { return _updated; }
        }

        /// <summary>
        /// Deletes the deployments that finished more than the given days ago, with their computers,
        /// steps and nested packages.
        /// </summary>
        public static void Cleanup(int days)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                connection.Execute("delete from Deployments where Finished < @0", DateTime.Now.AddDays(-days));
            }
            DatabaseManager.Current.Cleanup();
        }

        /// <summary>
        /// Records a finished deployment in the statistics: its computers and failed computers.
        /// </summary>
        public void LogStats(Deployment deployment)
        {
            if (deployment == null)
            {
                return;
            }
            var computers = deployment.OpenComputers().AsList();
            StatsDataManager.Current.Save("DP", DateTime.Now, computers.Count, computers.FindAll(item => item.IsFailed).Count);
        }
    }
}
