/*
 * Holds one package queued for retry on one computer, with IsRunning and HasDeployments filled in
 * when it is read. The static Enqueue adds a computer and a package to the queue and refreshes
 * IsRunning. TryNow turns a queued entry into a new retry deployment for that one computer and
 * takes it out of the queue. The instance Enqueue restores a removed entry with its original id
 * and creation time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueuePackageId : RowId
    {
    }

    public sealed class RetryQueuePackage
    {
        internal RetryQueuePackage(DataRow row)
        {
            Id = row.Get<RetryQueuePackageId>("RetryQueuePackageId");
            RetryQueueComputerId = row.Get<RetryQueueComputerId>("RetryQueueComputerId");
            PackageId = row.Get<PackageId>("PackageId");
            DeploymentId = row.Get<DeploymentId>("DeploymentId");
            Created = row.Get<DateTime>("Created");
            IsRunning = row.Get<bool>("IsRunning");
            // Computed by the data manager's query rather than stored; it is false once the source
            // deployment has been deleted.
            HasDeployments = row.Get<bool>("HasDeployments");
        }

        public static RetryQueuePackageDataManager DataManager
        {
            get { return RetryQueuePackageDataManager.Current; }
        }

        public RetryQueuePackageId Id { get; private set; }

        public RetryQueueComputerId RetryQueueComputerId { get; private set; }

        public PackageId PackageId { get; private set; }

        public DeploymentId DeploymentId { get; private set; }

        public DateTime Created { get; private set; }

        /// <summary>
        /// A retry deployment of it to the computer is unfinished.
        /// </summary>
        public bool IsRunning { get; private set; }

        public bool HasDeployments { get; private set; }

        public static void Enqueue(Deployment deployment, string computerName, PackageId packageId)
        {
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                // Insert or ignore leaves an existing conflicting row untouched instead of
                // failing, so repeating a name does not abort the transaction.
                connection.Execute("insert or ignore into RetryQueueComputers (Name) values (@0)", computerName);
                // Queues the package only when the computer has no entry for it yet, so the first
                // entry keeps its deployment and creation time. Using 'is' rather than '=' also
                // makes a null package id match a null one.
                connection.Execute(@"insert into RetryQueuePackages (RetryQueueComputerId, PackageId, DeploymentId, Created)
                    select RetryQueueComputerId, @1, @2, @3 from RetryQueueComputers c where Name = @0 and not exists
                    (select 1 from RetryQueuePackages p where p.RetryQueueComputerId = c.RetryQueueComputerId and PackageId is @1)",
                    computerName, packageId, deployment.Id, DateTime.Now);
                transaction.Commit();
            }
            // Runs after the commit, through the data manager, so the new row is visible when
            // IsRunning is recomputed for every entry of this package and computer.
            DataManager.UpdateIsRunning(packageId, computerName);
        }

        public static IEnumerable<RetryQueuePackage> OpenAll(RetryQueueComputerId id)
        {
            return DataManager.OpenAll(id);
        }

        /// <summary>
        /// Puts the package back as it was if it has left the queue meanwhile.
        /// </summary>
        public void Enqueue()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Insert or ignore with the original id: an entry that is still present stays
                // untouched, and one deleted since is recreated with its old Created, so its
                // expiry does not move.
                connection.Execute("insert or ignore into RetryQueuePackages (RetryQueuePackageId, RetryQueueComputerId, PackageId, DeploymentId, Created) values (@0, @1, @2, @3, @4)",
                    Id, RetryQueueComputerId, PackageId, DeploymentId, Created);
            }
        }

        public void Delete()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                connection.Execute("delete from RetryQueuePackages where RetryQueuePackageId = @0", Id);
            }
        }

        /// <summary>
        /// A copy of its deployment for the computer alone, pending; the package leaves the queue.
        /// </summary>
        public void TryNow()
        {
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                // Proceeds only while the source deployment still exists; otherwise nothing
                // changes and the entry stays queued.
                if (connection.QueryBoolean("select 1 from RetryQueuePackages join Deployments using (DeploymentId) where RetryQueuePackageId = @0", Id))
                {
                    Delete();
                    // Copies the source deployment's package and settings into a new deployment,
                    // with IsRetryDeployment set to 1 and a fresh Created time; the source's
                    // computers are not copied.
                    connection.Execute(@"insert into Deployments (PackageId, PackageDefinitionId, PackageName, PackagePath, UserId, RunAs, SendNotify, IsRetryDeployment, Created)
                        select PackageId, PackageDefinitionId, PackageName, PackagePath, UserId, RunAs, SendNotify, 1, @1 from Deployments where DeploymentId = @0",
                        DeploymentId, DateTime.Now);
                    // GetLastInsertLong reads the id of the deployment just inserted on this
                    // connection, so no other insert may come between the two. The single computer
                    // added is the queued one, by name.
                    connection.Insert("DeploymentComputers", "DeploymentId, Name", connection.GetLastInsertLong(), RetryQueueComputer.Open(RetryQueueComputerId).Name);
                    transaction.Commit();
                }
            }
        }
    }
}
