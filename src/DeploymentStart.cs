/*
 * Every 5 seconds this takes each deployment with Pending status and opens it and its package. It
 * then marks the deployment Running with a start time inside a transaction and hands it to
 * DeploymentRun.
 */
using System;
using QuabeNix.Data;
using QuabeNix.Diagnostics;
using QuabeNix.ZALVOTODeploy.Packages;
using QuabeNix.Service;

namespace QuabeNix.ZALVOTODeploy
{
    internal class DeploymentStart : ServiceThread
    {
        public DeploymentStart()
            : base(TimeSpan.FromSeconds(5))
        {
        }

        protected override void Execute()
        {
            foreach (DeploymentId deploymentId in Deployment.GetIdsByStatus(DeploymentStatus.Pending))
            {
                Log.Current.Debug("DeploymentStart.Start {0}", deploymentId);
                var deployment = Deployment.Open(deploymentId);
                if (deployment == null)
                {
                    Log.Current.Debug("DeploymentStart.Deployment.Open == null");
                    // A deployment that cannot be opened is skipped and left unchanged.
                    continue;
                }
                var package = PackageDefinition.Open(deployment.PackageDefinitionId);
                if (package == null)
                {
                    Log.Current.Debug("DeploymentStart.PackageDefinition.Open == null");
                    // If its package cannot be opened, the deployment is aborted instead of
                    // started.
                    deployment.Abort();
                    continue;
                }
                using (var database = DatabaseManager.Current.Connect())
                {
                    using (var transaction = database.BeginTransaction())
                    {
                        // The start check and the status update share one transaction. If the
                        // deployment already has a start time, return leaves Execute without
                        // committing, so the remaining pending ids wait for the next pass.
                        var exists = database.QueryBoolean("select 1 from Deployments where DeploymentId = @0 and Started is not null", deploymentId);
                        if (exists) return;
                        database.Execute("update Deployments set Status = @1, Started = @2 where DeploymentId = @0", deploymentId, DeploymentStatus.Running.ToString(), DateTime.Now);
                        transaction.Commit();
                    }
                }
                // The deployment is handed to DeploymentRun only after the commit.
                DeploymentRun.Current.Start(new RunningDeployment(deployment, package));
            }
        }
    }
}
