// Stand-in for the remote agent library (the service that runs package steps on target computers),
// which can't be had here. See RemoteRunner.
using System.Collections.Generic;

namespace QuabeNix.Remote.Agent
{
    public enum RunnerStage
    {
        Ready,
        Offline,
        Connecting,
        Running,
        Finished
    }

    /// <summary>
    /// One step for the runner: a file to run with its parameters and success codes, and the steps
    /// it holds (a nested package).
    /// </summary>
    public abstract class RunnerStep
    {
        private readonly List<RunnerStep> _steps = new List<RunnerStep>();

        protected RunnerStep()
        {
            IsEnabled = true;
            SuccessCodes = new[] { 0 };
        }

        public string Title { get; protected set; }

        public bool IsEnabled { get; protected set; }

        public string FileName { get; protected set; }

        public string Parameters { get; protected set; }

        public IEnumerable<int> SuccessCodes { get; protected set; }

        public List<RunnerStep> Steps
        {
            get { return _steps; }
        }
    }

    /// <summary>
    /// The computer a runner worked on, with its operating system.
    /// </summary>
    public sealed class RunnerTarget
    {
        public RunnerTarget(string name, string version, int architecture, int type)
        {
            Name = name;
            Version = version;
            Architecture = architecture;
            Type = type;
        }

        public string Name { get; private set; }

        public string Version { get; private set; }

        public int Architecture { get; private set; }

        public int Type { get; private set; }
    }
}
