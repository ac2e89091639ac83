using System;
using System.Collections.Generic;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueuePackageId : RowId
    {
    }

    public sealed class RetryQueuePackage
    {
        public static RetryQueuePackageDataManager DataManager { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public RetryQueuePackageId Id { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public RetryQueueComputerId RetryQueueComputerId { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public DateTime Created { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public bool IsRunning { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public bool HasDeployments { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public static void Enqueue(Deployment deployment, string computerName, PackageId packageId) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public static IEnumerable<RetryQueuePackage> OpenAll(RetryQueueComputerId id) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public void Enqueue() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public void Delete() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public void TryNow() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
    }
}
