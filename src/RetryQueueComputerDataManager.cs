using System.Collections.Generic;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueueComputerDataManager
    {
        public static RetryQueueComputerDataManager Current { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public RetryQueueComputer Open(string computerName) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public IEnumerable<RetryQueueComputer> GetRetryComputers() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
    }
}
