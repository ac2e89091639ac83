/*
 * Reads the per-computer rows of a deployment and provides the two publishers that announce
 * inserted and updated computer rows. Deployment.Save publishes each new id on Inserted. Updated
 * returns the publisher owned by DeploymentComputerDataManager.Current, so both classes hand out
 * the same object. Each static query opens and closes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class DeploymentComputerId : RowId
    {
    }

    /// <summary>
    /// A stored computer of a deployment (DeploymentComputers). An empty Error means it succeeded.
    /// </summary>
    public sealed class DeploymentComputer
    {
        private static readonly Publisher<DeploymentComputerId> _inserted = new Publisher<DeploymentComputerId>();

        private DeploymentComputer(DataRow row)
        {
            Name = row.Get<string>("Name");
            Error = row.Get<Error>("Error");
            Started = row.Get<DateTime?>("Started");
            Ended = row.Get<DateTime?>("Ended");
        }

        public static Publisher<DeploymentComputerId> Inserted
        {
            get { return _inserted; }
        }

        public static Publisher<DeploymentComputerId> Updated
        {
            // Delegates to the data manager, so subscribers here and there receive the same
            // notifications.
            get { return DeploymentComputerDataManager.Current.Updated; }
        }

        public string Name { get; private set; }

        public Error Error { get; private set; }

        public DateTime? Started { get; private set; }

        public DateTime? Ended { get; private set; }

        public bool IsFailed
        {
            // A computer counts as failed whenever its Error is non-empty. An aborted computer
            // carries the abort error, so it counts as failed too.
            get { return Error.IsNotEmpty; }
        }

        public static bool GetIsFinished(DeploymentComputerId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Stage is stored as the enum's name, so the text is compared with
                // RunnerStage.Finished.ToString(). Any other stage gives false.
                return connection.QueryString("select Stage from DeploymentComputers where DeploymentComputerId = @0", id) == RunnerStage.Finished.ToString();
            }
        }

        /// <summary>
        /// Null when there is no such computer.
        /// </summary>
        public static string GetComputerName(DeploymentComputerId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.QueryString("select Name from DeploymentComputers where DeploymentComputerId = @0", id);
            }
        }

        internal static IEnumerable<DeploymentComputer> OpenAll(DeploymentId deploymentId)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Ordered by DeploymentComputerId and materialized before the connection closes.
                return connection.Query("select * from DeploymentComputers where DeploymentId = @0 order by DeploymentComputerId", deploymentId).Select(row => new DeploymentComputer(row)).ToList();
            }
        }
    }
}
