/*
 * Mirrors the status of one package step on one target computer of a running deployment. Refresh
 * copies each field of a RunnerStepStatus into change-tracked properties. Every setter sets
 * IsChanged only when the value differs, and Refresh clears IsChanged first and returns it, so the
 * caller learns whether this refresh changed anything. The step's output is kept as a one-line
 * summary, and output longer than that summary is written to an output file keyed by RowId.
 */
using System;
using System.Linq;
using QuabeNix.ZALVOTODeploy.Packages;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy
{
    internal class RunningDeploymentComputerStep
    {
        private readonly RunningDeploymentComputer _computer;
        private int _copyBytesPerSecond;
        private int _copyPercent;
        private Error _error;
        private DateTime? _finished;
        private bool _isFailed;
        private PackageId _nestedPackageId;
        private string _note;
        private string _number;
        /// <summary>
        /// Holds the summary of the output: the first line of the trimmed text after
        /// TrimToFit(100). Once it is non-empty it is never refreshed.
        /// </summary>
        private string _output;
        private string _outputFile;
        private int _percent;
        private int? _returnCode;
        private DateTime? _started;
        private string _title;
        private bool _isEnabled;

        public RunningDeploymentComputerStep(RunningDeploymentComputer computer)
        {
            _computer = computer;
        }

        public int? ReturnCode
        {
            get { return _returnCode; }
            // Like every tracked setter, it assigns and marks a change only on a differing value,
            // so refreshing with an identical status leaves IsChanged false.
            private set
            {
                if (_returnCode != value)
                {
                    _returnCode = value;
                    IsChanged = true;
                }
            }
        }

        public bool IsChanged { get; private set; }

        public RunningDeploymentComputer Computer
        {
            get { return _computer; }
        }

        internal int CopyBytesPerSecond
        {
            get { return _copyBytesPerSecond; }
            private set
            {
                if (_copyBytesPerSecond != value)
                {
                    _copyBytesPerSecond = value;
                    IsChanged = true;
                }
            }
        }

        internal int CopyPercent
        {
            get { return _copyPercent; }
            private set
            {
                if (_copyPercent != value)
                {
                    _copyPercent = value;
                    IsChanged = true;
                }
            }
        }

        public string Note
        {
            get { return _note; }
            private set
            {
                if (_note != value)
                {
                    _note = value;
                    IsChanged = true;
                }
            }
        }

        public string OutputFile
        {
            get { return _outputFile; }
            // Unlike the other setters this one is public; setting it also marks the step changed.
            set
            {
                if (_outputFile != value)
                {
                    _outputFile = value;
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Not change-tracked. RefreshOutput passes it to CreateOutputFile, so the value it has at
        /// that refresh is the one used.
        /// </summary>
        public long RowId { get; set; }

        internal int Percent
        {
            get { return _percent; }
            private set
            {
                if (_percent != value)
                {
                    _percent = value;
                    IsChanged = true;
                }
            }
        }

        internal DateTime? Started
        {
            get { return _started; }
            private set
            {
                // A change means exactly one side is null, or both have values that differ. Null
                // to null and t to t are no change; null to t and t to null are changes.
                if (_started.HasValue != value.HasValue ||
                    (_started.HasValue && !Equals(_started.Value, value)))
                {
                    _started = value;
                    IsChanged = true;
                }
            }
        }

        internal bool IsFailed
        {
            get { return _isFailed; }
            private set
            {
                if (_isFailed != value)
                {
                    _isFailed = value;
                    IsChanged = true;
                }
            }
        }

        internal DateTime? Finished
        {
            get { return _finished; }
            private set
            {
                if (_finished.HasValue != value.HasValue ||
                    (_finished.HasValue && !Equals(_finished.Value, value)))
                {
                    _finished = value;
                    IsChanged = true;
                }
            }
        }

        internal Error Error
        {
            get { return _error; }
            private set
            {
                if (_error != value)
                {
                    _error = value;
                    // A new error gets the package path under the Data key Package, unless it
                    // already has that key.
                    if (!_error.Data.ContainsKey("Package")) _error.Data["Package"] = Computer.Deployment.Deployment.PackagePath;
                    IsChanged = true;
                }
            }
        }

        internal string Number
        {
            get { return _number; }
            private set
            {
                if (_number != value)
                {
                    _number = value;
                    IsChanged = true;
                }
            }
        }

        internal bool IsEnabled
        {
            get { return _isEnabled; }
            private set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    IsChanged = true;
                }
            }
        }

        internal string Title
        {
            get { return _title; }
            private set
            {
                if (_title != value)
                {
                    _title = value;
                    IsChanged = true;
                }
            }
        }

        public PackageId NestedPackageId
        {
            get { return _nestedPackageId; }
            private set
            {
                if (_nestedPackageId != value)
                {
                    _nestedPackageId = value;
                    IsChanged = true;
                }
            }
        }

        public bool Refresh(RunnerStepStatus source)
        {
            // Cleared first so the result reports only the changes made by this call.
            IsChanged = false;
            CopyBytesPerSecond = source.CopyBytesPerSecond;
            Finished = source.Finished;
            IsFailed = source.IsFailed;
            Number = source.Number;
            Percent = source.CopyPercent;
            Started = source.Started;
            Title = source.Title;
            ReturnCode = source.ReturnCode;
            Note = source.Note;
            CopyPercent = source.CopyPercent;
            Error = Error.Create(source.Error);
            // This runs before IsEnabled and NestedPackageId are set. An output file created here
            // also sets IsChanged.
            RefreshOutput(source);
            IsEnabled = source.Step.IsEnabled;
            // Only a nested package step updates NestedPackageId; for other steps the previous
            // value stays.
            var nested = source.Step as NestedPackageRunnerStep;
            if (!ReferenceEquals(nested, null))
            {
                NestedPackageId = nested.PackageId;
            }
            return IsChanged;
        }

        private void RefreshOutput(RunnerStepStatus source)
        {
            // Example: the output " a\nb " trims to "a\nb" and its summary is "a". The lengths 1
            // and 3 differ, so the full output is saved to a file. Empty output leaves the summary
            // empty, and the check repeats on the next refresh.
            if (_output.IsEmpty())
            {
                _output = source.Output.AsString().Trim().TrimToFit(100, "").SplitLines(false).FirstOrDefault().AsString();
                if (_output.Length != source.Output.AsString().Trim().Length)
                {
                    OutputFile = DeploymentComputerStepDataManager.Current.CreateOutputFile(RowId, source.Output);
                }
            }
        }

        public override string ToString()
        {
            // Number and Title are joined with a space and trimmed, so a missing number leaves
            // only the title.
            return (Number + " " + Title).Trim();
        }
    }
}
