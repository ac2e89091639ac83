// Stand-in for the remote agent library, which can't be had here. See RemoteRunner.
using System;
using System.Collections.Generic;
using System.Security;
using QuabeNix.Remote.Agent;

namespace QuabeNix.Remote
{
    /// <summary>
    /// Whose account a target runs the steps as.
    /// </summary>
    public enum RunAsMode
    {
        DeploymentUser,
        LocalSystem,
        LoggedOnUser
    }

    /// <summary>
    /// What one runner does: where, as whom, with which steps and limits.
    /// </summary>
    public sealed class RemoteRunnerSettings
    {
        private readonly List<RunnerStep> _steps = new List<RunnerStep>();

        public RemoteRunnerSettings(string serviceName, string description)
        {
            ServiceName = serviceName;
            Description = description;
        }

        public string ServiceName { get; private set; }

        public string Description { get; private set; }

        public string ComputerName { get; set; }

        public bool UseEffectiveComputerName { get; set; }

        public RunAsMode RunAs { get; set; }

        public TimeSpan Timeout { get; set; }

        public bool UsePullCopy { get; set; }

        public int MaxOutputSize { get; set; }

        public int BandwidthThrottlePercent { get; set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        /// <summary>
        /// The folder on the target where the agent runs the steps.
        /// </summary>
        public string WorkingFolder { get; set; }

        public List<RunnerStep> Steps
        {
            get { return _steps; }
        }
    }

    public sealed class RemoteRunnerEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The run was aborted; the message is the runner's trace.
    /// </summary>
    public sealed class AbortedException : Exception
    {
        public AbortedException(string trace)
            : base("Aborted" + (trace.IsEmpty() ? string.Empty : Environment.NewLine + trace))
        {
        }
    }

    /// <summary>
    /// The target did not answer and the offline policy says not to try it.
    /// </summary>
    public sealed class OfflinePolicyException : Exception
    {
        public OfflinePolicyException()
            : base("The computer is offline")
        {
        }
    }

    public sealed class TargetExcludedException : Exception
    {
        public TargetExcludedException(string computerName)
            : base("{0} is excluded by the target filters".FormatWith(computerName))
        {
        }
    }
}
