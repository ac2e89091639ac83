// Stand-in for the remote agent library, which can't be had here. See RemoteRunner.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuabeNix.Remote.Agent
{
    /// <summary>
    /// What a step did: times, return code, output and error.
    /// </summary>
    public sealed class RunnerStepStatus
    {
        public RunnerStepStatus(RunnerStep step, string number)
        {
            Step = step;
            Number = number;
            Title = step.Title;
        }

        public RunnerStep Step { get; private set; }

        public string Number { get; private set; }

        public string Title { get; private set; }

        public int CopyBytesPerSecond { get; internal set; }

        public int CopyPercent { get; internal set; }

        public DateTime? Started { get; internal set; }

        public DateTime? Finished { get; internal set; }

        public int? ReturnCode { get; internal set; }

        public string Output { get; internal set; }

        public string Note { get; internal set; }

        public Exception Error { get; internal set; }

        public bool IsFailed
        {
            get { return Error != null; }
        }
    }

    /// <summary>
    /// The live state of a runner; GetStatus hands out copies, since the runner's thread changes it.
    /// </summary>
    public sealed class RunnerStatus
    {
        private List<RunnerStepStatus> _steps = new List<RunnerStepStatus>();
        private DateTime _stageChanged = DateTime.Now;

        public RunnerStage Stage { get; private set; }

        public DateTime? Started { get; private set; }

        public DateTime? Finished { get; private set; }

        public Exception Error { get; private set; }

        public bool IsAborting { get; internal set; }

        public bool IsFailed
        {
            get { return Error != null; }
        }

        public bool IsReconnecting { get; private set; }

        public RunnerTarget Target { get; internal set; }

        public string Trace { get; private set; }

        public TimeSpan TotalRunTime
        {
            get { return Started.HasValue ? (Finished ?? DateTime.Now) - Started.Value : TimeSpan.Zero; }
        }

        public TimeSpan ElapsedRunTime
        {
            get { return (Finished ?? DateTime.Now) - _stageChanged; }
        }

        public IEnumerable<RunnerStepStatus> Steps
        {
            get { return _steps; }
        }

        public void Start()
        {
            lock (this)
            {
                Started = DateTime.Now;
                Finished = null;
                AddTrace("Started");
            }
        }

        public void SetStage(RunnerStage stage)
        {
            lock (this)
            {
                Stage = stage;
                _stageChanged = DateTime.Now;
                if (stage == RunnerStage.Finished)
                {
                    Finished = DateTime.Now;
                }
                AddTrace("Stage " + stage);
            }
        }

        internal void AddStep(RunnerStepStatus step)
        {
            lock (this)
            {
                _steps.Add(step);
                AddTrace("Step {0} {1}".FormatWith(step.Number, step.Title));
            }
        }

        internal void Fail(Exception error)
        {
            lock (this)
            {
                Error = error;
                AddTrace("Failed: " + error.Message);
            }
        }

        internal RunnerStatus Copy()
        {
            lock (this)
            {
                var copy = (RunnerStatus) MemberwiseClone();
                copy._steps = _steps.ToList();
                return copy;
            }
        }

        private void AddTrace(string line)
        {
            Trace += "{0:HH:mm:ss} {1}{2}".FormatWith(DateTime.Now, line, Environment.NewLine);
        }
    }
}
