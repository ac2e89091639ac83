using System.Collections.Generic;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueuePackageDataManager
    {
        public static RetryQueuePackageDataManager Current { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public IEnumerable<RetryQueuePackage> Get(PackageId packageId, string computerName) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public IEnumerable<RetryQueuePackage> OpenAll(RetryQueueComputerId id) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public void UpdateIsRunning(PackageId packageId, string computerName) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public void UpdateIsRunning(IEnumerable<RetryQueuePackageId> ids) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public void RemoveExpiredPackages() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public IEnumerable<RetryQueuePackageId> GetAllIds() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
    }
}
