/*
 * Queues deployment computers for Wake-on-LAN and tracks each one until its wake is done. Add puts
 * a computer into a shared pending set. Each Execute pass first moves finished wakes from the
 * running set to the finished set. It then wakes a snapshot of the pending computers on background
 * threads, at most eight at a time. Each thread moves its computer out of pending into running or
 * finished. GetFinished drains the finished set, and GetPendingAndRunning reports work still in
 * progress. All three static sets are guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QuabeNix.Diagnostics;

namespace QuabeNix.ZALVOTODeploy
{
    internal class WolThread : QuabeNix.Service.ServiceThread
    {
        /// <summary>
        /// Computers whose wake is over, whether it succeeded, timed out, aborted or failed; they
        /// stay here until GetFinished collects them.
        /// </summary>
        private static readonly HashSet<RunningDeploymentComputer> Finished = new HashSet<RunningDeploymentComputer>();

        private static readonly HashSet<RunningDeploymentComputer> Pending = new HashSet<RunningDeploymentComputer>();

        /// <summary>
        /// Wakes already sent but not yet finished; they are polled at the start of every Execute
        /// pass.
        /// </summary>
        private static readonly HashSet<PendingWake> Running = new HashSet<PendingWake>();

        /// <summary>
        /// One lock covers all three sets, so a computer moves from one set to another in a single
        /// step.
        /// </summary>
        private static readonly object Lock = new object();

        public WolThread() : base(TimeSpan.FromSeconds(5))
        {
        }

        public static void Add(RunningDeploymentComputer computer)
        {
            lock (Lock)
            {
                Log.Current.Debug("Adding {0} (Deployment {1}) to Wake Queue", computer.EffectiveHostName, computer.Deployment.Deployment.Id);
                // A computer equal to one already pending is not stored twice.
                Pending.Add(computer);
            }
        }

        protected override void Execute()
        {
            lock (Lock)
            {
                // first remove finished runners
                foreach (var pendingWake in Running.ToList())
                {
                    if (pendingWake.IsFinished)
                    {
                        Log.Current.Debug("Removing {0} (Deployment {1}) from Wake Queue", pendingWake.Computer.EffectiveHostName, pendingWake.Computer.Deployment.Deployment.Id);
                        Running.Remove(pendingWake);
                        Finished.Add(pendingWake.Computer);
                    }
                }
            }

            // This is a copy, so computers stay in Pending until their own thread moves them, and
            // GetPendingAndRunning still reports them.
            var pendingComputers = GetPending().AsList();
            var threads = new Dictionary<RunningDeploymentComputer, Thread>();
            while (true)
            {
                // remove finished threads
                threads.RemoveWhere(item => !item.Value.IsAlive);

                // Execute returns only when every snapshot computer has been handed to a thread
                // and all those threads have ended; computers added meanwhile wait for the next
                // pass.
                if (pendingComputers.IsEmpty() && threads.IsEmpty())
                {
                    return;
                }

                // At most eight wake threads run at once: with 20 pending, eight start now and the
                // rest start as slots free up.
                while (threads.Count < 8)
                {
                    if (pendingComputers.IsEmpty())
                    {
                        break;
                    }
                    var computer = pendingComputers.First();
                    pendingComputers.RemoveAt(0);

                    threads[computer] = QuabeNix.Threads.StartBackgroundThread(WakeComputer, computer, "Wake Computer " + computer.Target.Name);
                }

                Thread.Sleep(100);
            }
        }

        public static IEnumerable<RunningDeploymentComputer> GetFinished()
        {
            lock (Lock)
            {
                // The list is copied and the set cleared under the same lock, so each finished
                // computer is returned only once.
                var result = Finished.ToList();
                Finished.Clear();
                return result;
            }
        }

        private IEnumerable<RunningDeploymentComputer> GetPending()
        {
            lock (Lock)
            {
                return new List<RunningDeploymentComputer>(Pending);
            }
        }

        public static Dictionary<TargetComputer, RunningDeploymentComputer> GetPendingAndRunning()
        {
            var result = new Dictionary<TargetComputer, RunningDeploymentComputer>();
            lock (Lock)
            {
                Pending.ForEach(item=> result[item.Target] = item);
            }

            lock (Lock)
            {
                // Running entries are written second, so they replace any pending entry with the
                // same target.
                Running.ForEach(item => result[item.Computer.Target] = item.Computer);
            }

            return result;
        }

        private void WakeComputer(object parameter)
        {
            var computer = (RunningDeploymentComputer) parameter;
            try
            {
                // The constructor sends the wake and updates status, so any exception from either
                // call lands in the catch below.
                var wake = new PendingWake(computer);
                lock (Lock)
                {
                    if (wake.IsFinished)
                    {
                        Finished.Add(computer);
                    }
                    else
                    {
                        Running.Add(wake);
                    }
                    Pending.Remove(computer);
                }
            }
            catch (Exception e)
            {
                // A failed wake is still counted as finished, so the computer does not sit in
                // Pending forever.
                Log.Current.Warning(e);
                lock (Lock)
                {
                    Finished.Add(computer);
                    Pending.Remove(computer);
                }
            }
        }

        private sealed class PendingWake
        {
            private readonly RunningDeploymentComputer _computer;

            private readonly DateTime _started = DateTime.Now;

            public PendingWake(RunningDeploymentComputer computer)
            {
                _computer = computer;
                _computer.SendWake();
                _computer.UpdateStatus();
            }

            public RunningDeploymentComputer Computer
            {
                get { return _computer; }
            }

            /// <summary>
            /// Checks run in order: abort, reported wake completion, then the WaitForWakeOnline
            /// timeout since construction. Only after those does it try a heartbeat.
            /// </summary>
            public bool IsFinished
            {
                get
                {
                    if (_computer.Runner.Status.IsAborting)
                    {
                        return true;
                    }

                    if (Computer.IsWakeFinished)
                    {
                        return true;
                    }

                    if (_started.Elapsed() > DeploymentSettings.Current.WaitForWakeOnline)
                    {
                        return true;
                    }

                    if (Computer.Heartbeat(true))
                    {
                        return true;
                    }

                    return false;
                }
            }
        }
    }
}
