/*
 * Tracks one deployment run across its target computers and keeps the database in step with their
 * in-memory progress. The constructor builds one RunningDeploymentComputer per computer name and
 * runs a first Update. Update can be called repeatedly, and Finish marks the run finished and
 * writes that through one more Update. Each Update pass first checks the Deployments table for a
 * run that was deleted or finished elsewhere, and aborts every computer if so. Otherwise it polls
 * the unfinished computers, enforces a timeout, and writes changed computer and step rows in one
 * transaction. Update and Finish share a lock on the instance, and computers that reach Finished
 * are remembered so later passes skip them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuabeNix.Authentication;
using QuabeNix.Data;
using QuabeNix.Data.SQLite;
using QuabeNix.Diagnostics;
using QuabeNix.ZALVOTODeploy.Packages;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy
{
    internal sealed class RunningDeployment
    {
        [NotNull]
        private readonly Credentials _credentials;

        [NotNull]
        private readonly Deployment _deployment;

        [NotNull]
        private readonly PackageDefinition _package;

        [NotNull]
        private readonly List<RunningDeploymentComputer> _computers = new List<RunningDeploymentComputer>();

        /// <summary>
        /// Grows across Update passes. Computers listed here are skipped by the polling loop,
        /// whether they finished normally or were found finished in the database.
        /// </summary>
        private readonly List<RunningDeploymentComputer> _finishedComputers = new List<RunningDeploymentComputer>();

        /// <summary>
        /// Captured once, when the instance is constructed.
        /// </summary>
        private readonly DateTime _startTime = DateTime.Now.StripMilliseconds();

        /// <summary>
        /// Starts as Running and in the shown code changes only in Finish. Update writes it to the
        /// Deployments row on each full pass.
        /// </summary>
        private DeploymentStatus _status = DeploymentStatus.Running;

        internal RunningDeployment([NotNull] Deployment deployment, [NotNull] PackageDefinition package)
        {
            _deployment = deployment;
            _package = package;
            // Falls back to the default credentials when none can be opened for the deployment's
            // user.
            _credentials = Credentials.Open(deployment.UserId) ?? Credentials.OpenDefault();
            var scheduleComputers = ScheduleComputer.OpenAll(deployment.ScheduleId, deployment.PackageId);
            // One computer per name from the deployment. Each is paired with the schedule computer
            // found under the same name in the map opened above.
            _computers.AddRange(deployment.GetComputerNames().Select(item => new RunningDeploymentComputer(this, new TargetComputer(item), scheduleComputers.GetValue(item))));
            Log.Current.Debug("RunningDeployment.{0}.Update.Start", Deployment.Id);
            // Runs a first pass right away, so a deployment whose row is already gone or marked
            // Finished has its computers aborted at once.
            Update();
        }

        [NotNull]
        internal IEnumerable<RunningDeploymentComputer> Computers
        {
            get { return _computers; }
        }

        [NotNull]
        internal Credentials Credentials
        {
            get { return _credentials; }
        }

        [NotNull]
        internal Deployment Deployment
        {
            get { return _deployment; }
        }

        internal DateTime? FinishedTime { get; private set; }

        private bool IsAborted { get; set; }

        public bool IsAlive
        {
            // False for a deployment with no computers; otherwise true while at least one computer
            // is alive.
            get { return _computers.IsNotEmpty() && _computers.Any(item => item.IsAlive); }
        }

        private bool IsDeleted { get; set; }

        [NotNull]
        internal PackageDefinition Package
        {
            get { return _package; }
        }

        internal DateTime StartTime
        {
            get { return _startTime; }
        }

        internal DeploymentStatus Status
        {
            get { return _status; }
            private set
            {
                _status = value;
            }
        }

        internal void Finish()
        {
            // Update takes the same lock again. C# monitors are reentrant, so the nested call does
            // not block.
            lock (this)
            {
                Status = DeploymentStatus.Finished;
                FinishedTime = DateTime.Now;
                Log.Current.Debug("RunningDeployment.{0}.Update.Finish", Deployment.Id);
                // Status and FinishedTime are set first so this pass writes Finished and the end
                // time to the Deployments row. After that, later Update passes read Finished back
                // and only abort computers.
                Update();
                // Stats are logged from a Deployment opened after the Update pass has run.
                DeploymentDataManager.Current.LogStats(Deployment.Open(Deployment.Id));
            }
        }

        internal void Update()
        {
            lock (this)
            {
                // The deleted flag is sticky: once a pass finds the row gone, every later call
                // returns here without touching the database.
                if (IsDeleted)
                {
                    Log.Current.Debug("RunningDeployment.{0}.Update.IsDeleteed", Deployment.Id);
                    return;
                }
                if (IsAborted)
                {
                    Log.Current.Debug("RunningDeployment.{0}.Update.IsAborted", Deployment.Id);
                    return;
                }
                // Holds only the computers that finish during this pass. After the connection
                // closes, it is used to notify RetryQueue once per computer.
                var finishedComputers = new List<RunningDeploymentComputer>();
                using (var connection = DatabaseManager.Current.Connect())
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        // A missing Deployments row means the deployment was deleted. Every
                        // computer is aborted and the transaction is left uncommitted.
                        IsDeleted = !connection.QueryBoolean("select 1 from Deployments where DeploymentId = @0", Deployment.Id);
                        if (IsDeleted)
                        {
                            Log.Current.Debug("RunningDeployment.{0}.Update.IsDeleted.Abort", Deployment.Id);
                            Computers.ForEach(item => item.Abort());
                            return;
                        }
                        var dbStatusString = connection.QueryString("select Status from Deployments where DeploymentId = @0", Deployment.Id);
                        DeploymentStatus dbStatus;
                        // The status is parsed case-insensitively. A status that does not parse is
                        // treated as not finished, and the pass goes on.
                        if (Enum.TryParse(dbStatusString, true, out dbStatus) && dbStatus == DeploymentStatus.Finished)
                        {
                            Computers.ForEach(item => item.Abort());
                            return;
                        }
                        transaction.Commit();
                    }
                    var recordsToUpdate = new HashSet<RunningDeploymentComputer>();
                    // Computers already in _finishedComputers are not polled again.
                    foreach (var computer in Computers.Except(_finishedComputers))
                    {
                        // The row id is looked up by deployment id and computer name only while it
                        // is 0, then kept on the computer.
                        if (computer.RowId == 0)
                        {
                            computer.RowId = connection.QueryInt("select RowId from DeploymentComputers where DeploymentId = @0 and Name = @1", Deployment.Id, computer.Target.Name);
                        }
                        RunnerStage dbStage = connection.QueryString("select Stage from DeploymentComputers where DeploymentComputerId = @0", computer.RowId).AsEnum(RunnerStage.Finished);
                        // The database says Finished but the in-memory runner is not, so the row
                        // was finished elsewhere. The runner is aborted and dropped from polling.
                        // Its row is not rewritten later, because the second transaction skips
                        // Finished rows, but its Updated event is still published. It never
                        // reaches RetryQueue, since it is not added to the local list.
                        if (dbStage == RunnerStage.Finished && computer.Stage != RunnerStage.Finished)
                        {
                            Log.Current.Debug("RunningDeployment.{0}.Update.1.Abort", Deployment.Id);
                            computer.Abort();
                            _finishedComputers.Add(computer);
                            recordsToUpdate.Add(computer);
                        }
                        else
                        {
                            computer.UpdateStatus();
                            if (computer.IsChanged)
                            {
                                recordsToUpdate.Add(computer);
                            }
                            // The limit in minutes is twice the package's ActualTimeout, as
                            // compared with TotalRunTime.TotalMinutes. For example, ActualTimeout
                            // 30 gives 60, so a computer whose total run time is 61 minutes is
                            // hard-aborted.
                            var computerTimeout = computer.Deployment.Package.ActualTimeout * 2;
                            // Computers that have not started yet are never timed out.
                            if (computer.Started.HasValue)
                            {
                                if (computer.TotalRunTime.TotalMinutes > computerTimeout)
                                {
                                    var exception = new TimeoutException("Deployment thread locked up and was terminated");
                                    exception.Data["Deployment ID"] = Deployment.Id;
                                    exception.Data["Computer"] = computer.Target.Name;
                                    exception.Data["Computer ID"] = computer.RowId;
                                    exception.Data["Stage"] = computer.Stage;
                                    exception.Data["Total Run Time"] = computer.TotalRunTime;
                                    exception.Data["Elapsed Run Time"] = computer.ElapsedRunTime;
                                    exception.Data["IsWakeStarted"] = computer.IsWakeStarted;
                                    exception.Data["IsWakeFinished"] = computer.IsWakeFinished;
                                    exception.Data["Computer Timeout"] = DeploymentSettings.Current.ComputerTimeout;
                                    exception.Data["IsAlive"] = computer.Thread.IsAlive;
                                    exception.Data["Trace"] = computer.Trace;
                                    // The diagnostic data is logged as a warning before the hard
                                    // abort, and the computer is queued for a write so its new
                                    // state is saved.
                                    Log.Current.Warning(exception);
                                    computer.HardAbort(exception);
                                    recordsToUpdate.Add(computer);
                                }
                            }
                        }
                    }
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var computer in recordsToUpdate)
                        {
                            // The stage is read again inside the write transaction, so a row
                            // finished elsewhere since the polling loop is not overwritten.
                            RunnerStage dbStage = connection.QueryString("select Stage from DeploymentComputers where DeploymentComputerId = @0", computer.RowId).AsEnum(RunnerStage.Finished);
                            if (dbStage == RunnerStage.Finished)
                            {
                                Log.Current.Debug("Update computer aborted before transaction started {0} ({1})", computer.EffectiveHostName, computer.Deployment.Deployment.Id);
                                continue;
                            }
                            connection.Execute(@"update DeploymentComputers set Stage = @1, Error = @2, Started = @3, Ended = @4,  IsReconnecting = @5 where DeploymentComputerId = @0",
                                computer.RowId, computer.Stage.ToString(), computer.Error, computer.Started, computer.Finished, computer.IsReconnecting);
                            foreach (var step in computer.Steps.Where(item => item.IsChanged))
                            {
                                // Steps with a row id are updated in place. New steps are inserted
                                // and given the new row id, so the next pass updates them instead
                                // of inserting again.
                                if (step.RowId != 0)
                                {
                                    connection.Execute(
                                        @"update DeploymentComputerSteps set ReturnCode = @1, Started = @2, Finished = @3, 
                                            Error = @4, IsFailed = @5, OutputFile = @6, CopyBytesPerSecond = @7, CopyPercent = @8, Note = @9,
                                            NestedPackageId = @10
                                        where DeploymentComputerStepId = @0", step.RowId, step.ReturnCode, step.Started, step.Finished,
                                        step.Error, step.IsFailed, step.OutputFile, step.CopyBytesPerSecond, step.CopyPercent, step.Note,
                                        step.NestedPackageId);
                                }
                                else
                                {
                                    connection.Insert("DeploymentComputerSteps",
                                        "DeploymentComputerId, Number, Title, ReturnCode, Started, Finished, Error, IsFailed, OutputFile, CopyBytesPerSecond, CopyPercent, Note, NestedPackageId",
                                        computer.RowId, step.Number, step.Title, step.ReturnCode, step.Started, step.Finished, step.Error,
                                        step.IsFailed, step.OutputFile, step.CopyBytesPerSecond, step.CopyPercent, step.Note, step.NestedPackageId);
                                    step.RowId = connection.GetLastInsertLong();
                                    // The not-exists guard keeps one DeploymentNestedPackages row
                                    // per deployment and nested package, even when several steps
                                    // name the same package.
                                    if (step.NestedPackageId != null && step.IsEnabled)
                                    {
                                        connection.Execute(@"
                                            insert into DeploymentNestedPackages (DeploymentId, NestedPackageId) 
                                            select @0, @1 where not exists 
                                            (select 1 from DeploymentNestedPackages where DeploymentId = @0 and NestedPackageId = @1)", Deployment.Id, step.NestedPackageId);
                                    }
                                }
                            }
                            // The computer is added to both lists. The field stops future polling,
                            // and the local list drives the RetryQueue call once the connection is
                            // closed.
                            if (computer.Stage == RunnerStage.Finished)
                            {
                                Log.Current.Debug("Finishing computer {0} ({1})", computer.EffectiveHostName, computer.Deployment.Deployment.Id);
                                finishedComputers.Add(computer);
                                _finishedComputers.Add(computer);
                                DeploymentScan.Add(computer);
                                NotifyRefreshDeploymentsThread.Enqueue(computer.Target.Name);
                                if (computer.ScheduleComputer != null)
                                {
                                    // An empty Error counts as a success and anything else as a
                                    // failure. Coalesce turns a null count into 0 before adding 1.
                                    connection.Execute((computer.Error.IsEmpty
                                        ? "update ScheduleComputers set SuccessCount = Coalesce(SuccessCount, 0) + 1 where ScheduleComputerId = @0"
                                        : "update ScheduleComputers set FailCount = Coalesce(FailCount, 0) + 1 where ScheduleComputerId = @0"),
                                        computer.ScheduleComputer.Id);
                                }
                                DeploymentComputerDataManager.Current.UpdateOsStats(computer.Runner.Status.Target);
                            }
                        }
                        // The Deployments row is written on every full pass, with Modified set to
                        // now. Finished stays null until Finish has set FinishedTime.
                        connection.Execute(@"update Deployments set Status = @1, Finished = @2, Modified = @3 where DeploymentId = @0", Deployment.Id, Status.ToString(), FinishedTime, DateTime.Now);
                        // Updated events go out for every queued computer, including ones skipped
                        // above, then for their schedule computers and the deployment, all before
                        // the commit.
                        recordsToUpdate.Select(item => item.RowId.AsRowId<DeploymentComputerId>()).ForEach(DeploymentComputerDataManager.Current.Updated.Publish);
                        recordsToUpdate.Where(item => item.ScheduleComputer != null).Select(item => item.ScheduleComputer.Id).ForEach(ScheduleComputerDataManager.Current.Updated.Publish);
                        DeploymentDataManager.Current.Updated.Publish(Deployment.Id);
                        transaction.Commit();
                    }
                }
                // Runs after the connection is disposed but still under the lock.
                foreach (var computer in finishedComputers)
                {
                    RetryQueue.ComputerFinished(computer);
                }
            }
        }
    }
}
