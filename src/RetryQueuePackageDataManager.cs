/*
 * Reads and maintains queue entries in RetryQueuePackages. Every read goes through Select, which
 * joins the computer table so that Name can be used in where clauses, and computes HasDeployments.
 * UpdateIsRunning recomputes the stored running flag, and RemoveExpiredPackages drops entries
 * older than the configured number of days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Remote.Agent;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueuePackageDataManager
    {
        private static readonly RetryQueuePackageDataManager _current = new RetryQueuePackageDataManager();

        public static RetryQueuePackageDataManager Current
        {
            get { return _current; }
        }

        public IEnumerable<RetryQueuePackage> Get(PackageId packageId, string computerName)
        {
            // Using 'is' lets a null package id match entries whose package id is null.
            return Select("PackageId is @0 and Name = @1", packageId, computerName);
        }

        public IEnumerable<RetryQueuePackage> OpenAll(RetryQueueComputerId id)
        {
            // Only @0 is referenced, so the second argument is null.
            return Select("p.RetryQueueComputerId = @0", id, null);
        }

        public void UpdateIsRunning(PackageId packageId, string computerName)
        {
            UpdateIsRunning(Get(packageId, computerName).Select(item => item.Id));
        }

        public void UpdateIsRunning(IEnumerable<RetryQueuePackageId> ids)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // One update per id: IsRunning becomes true when some retry deployment of the same
                // package has a computer with the queue computer's name and a stage other than
                // Finished, and false otherwise.
                ids.ForEach(id => connection.Execute(@"update RetryQueuePackages set IsRunning = exists (select 1 from Deployments d
                    join DeploymentComputers dc using (DeploymentId) join RetryQueueComputers c on c.Name = dc.Name where IsRetryDeployment = 1
                    and d.PackageId = RetryQueuePackages.PackageId and c.RetryQueueComputerId = RetryQueuePackages.RetryQueueComputerId and Stage != @0)
                    where RetryQueuePackageId = @1", RunnerStage.Finished, id));
            }
        }

        public void RemoveExpiredPackages()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Removes entries created more than RetryQueueDays before now. With 7 days, an
                // entry created 8 days ago goes and one created 6 days ago stays; with 0,
                // everything created before now goes.
                connection.Execute("delete from RetryQueuePackages where Created < @0", DateTime.Now.AddDays(-OfflineSettings.Current.RetryQueueDays));
            }
        }

        public IEnumerable<RetryQueuePackageId> GetAllIds()
        {
            // '1' as the where clause keeps every row; the list is materialized before it is
            // returned.
            return Select("1", null, null).Select(item => item.Id).ToList();
        }

        private static List<RetryQueuePackage> Select(string where, object arg0, object arg1)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // HasDeployments is true only when the entry's DeploymentId is still found in
                // Deployments.
                return connection.Query(@"select p.*, DeploymentId in (select DeploymentId from Deployments) as HasDeployments
                    from RetryQueuePackages p join RetryQueueComputers using (RetryQueueComputerId) where " + where, arg0, arg1)
                    .Select(row => new RetryQueuePackage(row)).ToList();
            }
        }
    }
}
