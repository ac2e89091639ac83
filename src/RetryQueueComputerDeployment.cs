using QuabeNix.Remote;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueueComputerDeployment
    {
        public RetryQueueComputerDeployment(RetryQueuePackage package) { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
        public RetryQueuePackage RetryPackage { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public RemoteRunner Runner { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public EventHandlerPublisher Finished { get { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); } }
        public void Start() { throw new System.NotImplementedException("Retry queue: offline targets are retried when they come back"); }
    }
}
