/*
 * Tracks one target computer's part in a running deployment. It lazily resolves the effective host
 * name, a DNS entry and a RemoteRunner built from deployment, package and license settings, then
 * runs that runner on a background thread started by Start. Process first calls PrepareToProcess,
 * which can queue the computer for wake-on-LAN and mark it Offline instead of running it. The
 * runner's Starting event rejects empty, filtered-out or unreachable targets by throwing.
 * UpdateStatus copies the runner's status into this object, and the private setters raise
 * IsChanged only when a value actually differs, so pollers can detect changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using QuabeNix.Data;
using QuabeNix.Diagnostics;
using QuabeNix.License;
using QuabeNix.Net;
using QuabeNix.ZALVOTODeploy.Integration;
using QuabeNix.ZALVOTODeploy.Packages;
using QuabeNix.Remote;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy {
    /// <summary>
    /// Manages one Target for one RunningDeployment
    /// </summary>
    internal sealed class RunningDeploymentComputer {
        [NotNull]
        private readonly RunningDeployment _deployment;
        [CanBeNull]
        private readonly ScheduleComputer _scheduleComputer;
        [NotNull]
        private readonly TargetComputer _target;

        /// <summary>
        /// Cached on the first read of EffectiveHostName and never refreshed after that.
        /// </summary>
        private string _effectiveHostName;
        private Error _error;
        private DateTime? _finished;
        /// <summary>
        /// Cached on the first read of HostEntry; later DNS changes are not seen by the filters.
        /// </summary>
        private IPHostEntry _hostEntry;
        private bool _isFailed;
        private bool _isReconnecting;
        /// <summary>
        /// Created on demand by Runner; Abort and UpdateStatus test this field directly so they
        /// never build a runner just to inspect it.
        /// </summary>
        [CanBeNull]
        private RemoteRunner _runner;
        private RunnerStage _stage;
        private DateTime? _started;

        internal RunningDeploymentComputer([NotNull] RunningDeployment deployment,
                                           [NotNull] TargetComputer target,
                                           [CanBeNull] ScheduleComputer scheduleComputer) {
            _deployment = deployment;
            _target = target;

            IsAlive = true;

            _scheduleComputer = scheduleComputer;
        }

        [NotNull]
        internal RunningDeployment Deployment {
            get { return _deployment; }
        }
        public string EffectiveHostName {
            get {
                // Resolved once from the target name and the multiple-addresses setting; a later
                // change to that setting does not affect an object that has already resolved its
                // name.
                if (_effectiveHostName == null) {
                    _effectiveHostName = Network.GetEffectiveHostName(Target.Name, PerformanceSettings.Current.TestMultipleAddressesEnabled);
                }

                return _effectiveHostName;
            }
        }
        public TimeSpan ElapsedRunTime {
            get;
            private set;
        }
        internal Error Error {
            get { return _error; }
            private set {
                // Tags the new error with the package path unless the error already carries one,
                // then flags the change.
                if (_error != value) {
                    _error = value;
                    if (!_error.Data.ContainsKey("Package")) {
                        _error.Data["Package"] = Deployment.Deployment.PackagePath;
                    }
                    IsChanged = true;
                }
            }
        }
        public Exception Exception {
            get;
            private set;
        }
        internal DateTime? Finished {
            get { return _finished; }
            private set {
                if (_finished != value) {
                    _finished = value;
                    IsChanged = true;
                }
            }
        }
        private IPHostEntry HostEntry {
            get {
                if (_hostEntry == null) {
                    _hostEntry = GetHostEntry(EffectiveHostName);
                }
                return _hostEntry;
            }
        }
        public bool IsAlive {
            get;
            private set;
        }
        /// <summary>
        /// Set by the change-detecting setters and by step refreshes; UpdateStatus clears it before
        /// copying a new status.
        /// </summary>
        public bool IsChanged {
            get;
            private set;
        }
        private bool IsExcluded {
            // Filters apply only outside free mode. The host is excluded if include filters exist
            // and none of them match, or if any exclude filter matches. For example, with include
            // filters A and B and neither matching, the host is excluded whatever the exclude
            // filters say. The filter lists are reloaded on every read.
            get {
                if (ProductLicense.Current.IsNotFreeMode) {
                    var includeFilters = TargetFilterDataManager.Current.OpenAll().Where(item => item.IsInclude).ToList();
                    if (includeFilters.Count > 0 && !includeFilters.Any(item => item.Matches(HostEntry))) {
                        return true;
                    }
                    var excludeFilters = TargetFilterDataManager.Current.OpenAll().Where(item => !item.IsInclude).ToList();
                    if (excludeFilters.Count > 0 && excludeFilters.Any(item => item.Matches(HostEntry))) {
                        return true;
                    }
                }
                return false;
            }
        }
        internal bool IsFailed {
            get { return _isFailed; }
            private set {
                if (_isFailed != value) {
                    _isFailed = value;
                    IsChanged = true;
                }
            }
        }
        internal bool IsReconnecting {
            get { return _isReconnecting; }
            private set {
                if (_isReconnecting != value) {
                    _isReconnecting = value;
                    IsChanged = true;
                }
            }
        }
        public bool IsWakeFinished {
            get;
            private set;
        }
        public bool IsWakeStarted {
            get;
            private set;
        }
        internal int RowId {
            get;
            set;
        }
        [NotNull]
        public RemoteRunner Runner {
            get {
                if (_runner == null) {
                    _runner = CreateRunner();
                }
                return _runner;
            }
        }
        internal ScheduleComputer ScheduleComputer {
            get { return _scheduleComputer; }
        }
        internal RunnerStage Stage {
            get { return _stage; }
            private set {
                if (_stage != value) {
                    _stage = value;
                    IsChanged = true;
                }
            }
        }

        internal DateTime? Started {
            get { return _started; }
            private set {
                // Keeps the first start time. Once it is set, later values are ignored, so a
                // status that reports a newer start cannot move it. A null value leaves it unset.
                if (!_started.HasValue) {
                    if (_started != value) {
                        _started = value;
                        IsChanged = true;
                    }
                }
            }
        }
        public IEnumerable<RunningDeploymentComputerStep> Steps {
            get { return _steps; }
        }
        internal TargetComputer Target {
            get { return _target; }
        }
        public Thread Thread {
            get;
            private set;
        }
        public TimeSpan TotalRunTime {
            get;
            private set;
        }
        public string Trace {
            get;
            private set;
        }
        /// <summary>
        /// Grows to match the runner's reported step count in UpdateStatus and is never shrunk.
        /// </summary>
        private readonly List<RunningDeploymentComputerStep> _steps = new List<RunningDeploymentComputerStep>();

        /// <summary>
        /// Aborting a computer that never got a runner creates none; the recorded trace is then
        /// empty. IsAlive is cleared in either case.
        /// </summary>
        public void Abort() {
            if (_runner != null) {
                Runner.Abort();
            }
            IsFailed = true;
            var trace = "";
            if (_runner != null) {
                trace = Runner.Status.Trace;
            }
            Error = Error.Create(new AbortedException(trace));
            IsAlive = false;
        }

        /// <summary>
        /// Opens a connection to the IPC$ share of the runner's computer with the deployment
        /// credentials. A nonzero result code is raised as a Win32Exception, which Heartbeat turns
        /// into a false result.
        /// </summary>
        private void Authenticate([NotNull] RemoteRunner runner) {
            var credentials = Deployment.Credentials;
            var resource = new Win32.NetResource {
                                                     ResourceType = Win32.ResourceType.Any,
                                                     LocalName = null,
                                                     RemoteName = "\\\\{0}\\IPC$".FormatWith(Network.MakeUncName(runner.ComputerName))
                                                 };
            var userName = credentials.UserName; // avoid changing user name case returned by credential manager
            // A user name whose domain is local is rewritten with "localhost" as the domain. For
            // example, "HOST\admin" with HOST local becomes "localhost\admin".
            if (Network.IsLocalDomain(userName.ParseDomain())) {
                userName = "{0}\\{1}".FormatWith("localhost", userName.ParseUserName());
            }
            var result = Win32.WNetAddConnection2(resource, credentials.Password.ToUnsecureString(), userName, 0x00000004);
            if (result != 0) {
                throw new Win32Exception(result);
            }
        }

        [NotNull]
        private RemoteRunner CreateRunner() {
            var settings = new RemoteRunnerSettings(DeploymentSettings.TargetServiceName, "Deployment: " + Deployment.Deployment.Id);
            TargetServiceSettings.Current.Initialize(settings);
            settings.ComputerName = EffectiveHostName;
            settings.UseEffectiveComputerName = true;
            settings.RunAs = _deployment.Deployment.RunAs ?? Packages.Package.GetRunAs(_deployment.Deployment.PackageId) ?? AuthenticationSettings.Current.RunAs;
            settings.Timeout = TimeSpan.FromMinutes(Deployment.Package.ActualTimeout);
            settings.UsePullCopy = Deployment.Package.ActualCopyMode == CopyMode.Pull;
            settings.MaxOutputSize = DeploymentSettings.Current.MaxStepOutputSize;
            if (ProductLicense.Current.IsNotFreeMode) {
                settings.BandwidthThrottlePercent = PerformanceSettings.Current.BandwidthLimitPercent;
            }
            settings.UserName = Deployment.Credentials.UserName;
            settings.Password = Deployment.Credentials.Password;

            // In free mode only the first InstallStep of the package is sent to the runner.
            // Otherwise every package step is converted in order.
            if (ProductLicense.Current.IsFreeMode) {
                foreach (var step in Deployment.Package.Steps) {
                    var installStep = step as InstallStep;
                    if (installStep != null) {
                        settings.Steps.Add(new InstallRunnerStep(installStep));
                        break;
                    }
                }
            } else {
                foreach (var step in Deployment.Package.Steps) {
                    settings.Steps.Add(step.GetRunnerStep());
                }
            }
            Log.Current.Debug("DeploymentID: {0}: HostName: {1}, EffectiveHostName: {2}, ".FormatWith(Deployment.Deployment.Id, Target.Name, EffectiveHostName));
            var runner = new RemoteRunner(settings);
            // The Starting handler runs the exclusion and offline checks before the runner
            // proceeds.
            runner.Starting += RemoteRunner_Starting;
            return runner;
        }

        [DebuggerHidden]
        private static IPHostEntry GetHostEntry([NotNull] string computerName) {
            if (computerName == null) {
                throw new ArgumentNullException("computerName");
            }

            try {
                return Dns.GetHostEntry(computerName);
            } catch (Exception) {
                return new IPHostEntry {HostName = computerName};
            }
        }

        /// <summary>
        /// Unlike Abort, this also aborts the processing thread and forces the Finished stage. It
        /// creates a runner if none exists yet. _finished is written directly, so that value alone
        /// does not raise IsChanged.
        /// </summary>
        public void HardAbort(Exception ex) {
            Runner.Abort();
            Thread.Abort();
            IsFailed = true;
            Stage = RunnerStage.Finished;
            _finished = DateTime.Now;
            Error = Error.Create(ex);
            IsAlive = false;
        }

        internal bool Heartbeat(bool authenticate = false) {
            Log.Current.Debug("RunningDeploymentComputer.Heartbeat {0} ({1})", EffectiveHostName, Deployment.Deployment.Id);
            // Pings with a 2000 ms timeout. Authentication runs only after a successful ping. A
            // Win32 authentication failure is logged and reported as false. Only success sets
            // IsWakeFinished.
            if (Network.TryPing(EffectiveHostName, 2000)) {
                if (authenticate) {
                    try {
                        Authenticate(Runner);
                    } catch (Win32Exception ex) {
                        Log.Current.Debug(ex);
                        return false;
                    }
                }
                IsWakeFinished = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sends wake if needed
        /// </summary>
        /// <returns>True if process should continue, false if process is on hold</returns>
        private bool PrepareToProcess() {
            // Holds the computer only when every condition is true: a paid license, no exclusion,
            // wake-on-LAN enabled, a failed ping and no wake already started. The conditions
            // short-circuit, so the ping is sent only if the earlier checks pass. On hold, the
            // computer is queued for waking, its status is marked Offline and false is returned.
            if (ProductLicense.Current.IsNotFreeMode
                && !IsExcluded
                && OfflineSettings.Current.TryWol
                && !Heartbeat(false)
                && !IsWakeStarted) {
                WolThread.Add(this);
                Runner.Status.Start();
                Runner.Status.SetStage(RunnerStage.Offline);
                return false;
            }
            return true;
        }

        private void Process() {
            // success starts as true, so an exception thrown by PrepareToProcess or Runner.Process
            // still ends with IsAlive false. Only a hold for waking keeps IsAlive true.
            var success = true;
            try {
                success = PrepareToProcess();
                if (success) {
                    Runner.Process();
                }
            } catch (ThreadAbortException ex) {
                Log.Current.Debug(ex);
                // Cancels the pending abort so the thread can exit through the normal path.
                Thread.ResetAbort();
            } catch (Exception ex) {
                Log.Current.Error(ex);
            }
            if (success) {
                IsAlive = false;
            }
        }

        private void RemoteRunner_Starting(object sender, RemoteRunnerEventArgs e) {
            if (Target.Name.IsEmpty()) {
                throw new System.Reflection.TargetException("Target name is empty");
            }
            if (IsExcluded) {
                throw new TargetExcludedException(Runner.ComputerName);
            }
            // The ping here runs only in free mode or when wake-on-LAN is off. On the paid wake
            // path, PrepareToProcess has already pinged.
            if (OfflineSettings.Current.UsePing) {
                if (ProductLicense.Current.IsFreeMode || !OfflineSettings.Current.TryWol) {
                    Log.Current.Debug("RunningDeploymentComputer.RemoteRunner_Starting.TryPing {0} ({1})", EffectiveHostName, Deployment.Deployment.Id);
                    if (!Network.TryPing(EffectiveHostName, 2000)) {
                        throw new OfflinePolicyException();
                    }
                }
            }
        }

        internal void SendWake() {
            // Does nothing in free mode. Otherwise it marks the wake as started and pings; if the
            // host is still down, it asks the inventory component to wake it. If that request
            // cannot be made, the wake is marked finished anyway.
            if (ProductLicense.Current.IsFreeMode) {
                return;
            }
            Log.Current.Debug("RunningDeploymentComputer.SendWake {0} ({1})", EffectiveHostName, Deployment.Deployment.Id);
            IsWakeStarted = true;
            Heartbeat(false);
            if (!IsWakeFinished) {
                if (!SendWakeWithInventory()) {
                    IsWakeFinished = true;
                }
            }
        }

        private bool SendWakeWithInventory() {
            Log.Current.Debug("RunningDeploymentComputer.SendWakeWithInventory {0} ({1})", EffectiveHostName, Deployment.Deployment.Id);
            // True only if the inventory component is installed, meets the minimum version and
            // accepts the wake request for this target.
            return ZALVOTOInventoryInstallation.Current.IsInstalled
                && ZALVOTOInventoryInstallation.Current.Version >= new Version(3, 1, 0, 2004)
                && ZALVOTOInventoryDatabase.Current.WakeComputer(Target.Name);

        }

        internal void Start() {
            Thread = Threads.StartBackgroundThread(Process, "Deployment {0} Computer {1}".FormatWith(Deployment.Deployment.Id, Target.Name));
        }

        internal void UpdateStatus() {
            // Does nothing until a runner exists.
            if (_runner == null) {
                return;
            }
            var status = Runner.GetStatus();
            // IsChanged is cleared first and then set again by any setter that sees a different
            // value. Exception, run times and Trace do not affect it.
            IsChanged = false;
            Stage = status.Stage;
            IsReconnecting = status.IsReconnecting;
            IsFailed = status.IsFailed;
            Started = status.Started;
            Finished = status.Finished;
            Error = Error.Create(status.Error);
            Exception = status.Error;
            TotalRunTime = status.TotalRunTime;
            ElapsedRunTime = status.ElapsedRunTime;
            Trace = status.Trace;
            var steps = status.Steps.ToList();
            for (var index = 0; index < steps.Count; index++) {
                // Adds a wrapper for each step the runner reports beyond those already tracked.
                // Each refresh result is ORed into IsChanged.
                if (index >= _steps.Count) {
                    _steps.Add(new RunningDeploymentComputerStep(this));
                }

                var stepStatus = steps[index];
                IsChanged |= _steps[index].Refresh(stepStatus);
            }
        }
    }
}
