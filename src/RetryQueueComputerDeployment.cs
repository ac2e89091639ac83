/*
 * Runs one attempt for a queued package's computer on a background thread and publishes Finished
 * when it is done. The constructor configures the runner with the queue computer's name, and Start
 * must be called once to begin.
 */
using QuabeNix.Remote;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// A try of the computer: a runner without steps that fails as offline without a ping answer.
    /// </summary>
    public sealed class RetryQueueComputerDeployment
    {
        public RetryQueueComputerDeployment(RetryQueuePackage package)
        {
            RetryPackage = package;
            Finished = new EventHandlerPublisher();
            var settings = new RemoteRunnerSettings(DeploymentSettings.TargetServiceName, "Retry queue");
            settings.ComputerName = RetryQueueComputer.Open(package.RetryQueueComputerId).Name;
            // The runner is built once here; Start only processes it.
            Runner = new RemoteRunner(settings);
        }

        public RetryQueuePackage RetryPackage { get; private set; }

        public RemoteRunner Runner { get; private set; }

        public EventHandlerPublisher Finished { get; private set; }

        public void Start()
        {
            Threads.StartBackgroundThread(() =>
            {
                Runner.Process();
                // Published on the worker thread after Process returns, with this object as the
                // sender, so handlers run on that thread.
                Finished.Publish(this);
            }, "Retry " + Runner.ComputerName);
        }
    }
}
