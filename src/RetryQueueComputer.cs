using System;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueueComputerId : RowId
    {
    }

    public sealed class RetryQueueComputer
    {
        public static RetryQueueComputerDataManager DataManager { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public RetryQueueComputerId Id { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public bool IsAlreadyRunning { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public DateTime LastTry { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } set { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public static RetryQueueComputer Open(RetryQueueComputerId id) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public void Save() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
    }
}
