/*
 * A single instance, created by the static constructor, schedules running deployments on a
 * 0.25-second tick. Start queues each computer of a deployment under its target. Each tick updates
 * deployments that have running or waking computers, removes finished deployments, then starts
 * queued computers within a server-wide limit and a per-deployment limit. State is a list of
 * deployments, a queue list per target, at most one running computer per target, and the computers
 * being woken by WolThread. Execute, Start and Stopping all lock the instance, and the private
 * helpers run only inside Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Diagnostics;
using QuabeNix.License;
using QuabeNix.Service;

namespace QuabeNix.ZALVOTODeploy
{
    internal class DeploymentRun : ServiceThread
    {
        private readonly List<RunningDeployment> _deployments = new List<RunningDeployment>();
        /// <summary>
        /// A target can hold queued computers from several deployments; they wait here until the
        /// target is free.
        /// </summary>
        private readonly Dictionary<TargetComputer, List<RunningDeploymentComputer>> _queuedComputers = new Dictionary<TargetComputer, List<RunningDeploymentComputer>>();
        private readonly Dictionary<TargetComputer, RunningDeploymentComputer> _runningComputers = new Dictionary<TargetComputer, RunningDeploymentComputer>();
        /// <summary>
        /// Refilled from WolThread on every start pass, so it holds only the wake-ups WolThread
        /// reports as pending or running.
        /// </summary>
        private readonly Dictionary<TargetComputer, RunningDeploymentComputer> _wakingComputers = new Dictionary<TargetComputer, RunningDeploymentComputer>();

        static DeploymentRun()
        {
            Current = new DeploymentRun();
        }

        private DeploymentRun()
            : base(TimeSpan.FromSeconds(0.25))
        {
        }

        [NotNull]
        public static DeploymentRun Current { get; private set; }

        protected override void Execute()
        {
            lock (this)
            {
                UpdateRunningDeployments();
                RemoveFinished();
                StartComputers();
            }
        }

        private void RemoveFinished()
        {
            // A deployment finishes only once none of its computers is alive, also when none of
            // them ever ran; it is taken before the finished computers, so all of its computers
            // leave the running set with it. Notification is queued and the deployment is dropped
            // once.
            var deployments = _deployments.Where(item => !item.IsAlive).ToList();
            var finished = _runningComputers.Values.Where(item => !item.IsAlive).ToList();
            finished.ForEach(item => _runningComputers.Remove(item.Target));
            foreach (var deployment in deployments)
            {
                deployment.Finish();
                DeploymentNotify.Add(deployment);
                _deployments.Remove(deployment);
            }
        }

        internal void Start(RunningDeployment deployment)
        {
            lock (this)
            {
                Log.Current.Debug("DeploymentRun.Start {0}", deployment.Deployment.Id);
                foreach (var computer in deployment.Computers)
                {
                    // The list for a target is created on first use and is kept, even when empty,
                    // until Stopping clears everything.
                    if (!_queuedComputers.ContainsKey(computer.Target)) _queuedComputers[computer.Target] = new List<RunningDeploymentComputer>();
                    _queuedComputers[computer.Target].Add(computer);
                }
                _deployments.Add(deployment);
                Log.Current.Debug("DeploymentRun.Start._deployments.Count {0}", _deployments.Count);
            }
        }

        private void StartComputers()
        {
            // In free mode the settings' default values are the limits; otherwise the configured
            // values are used.
            var serverMax = PerformanceSettings.MaxServerThreadsSetting.DefaultValue;
            var deploymentMax = PerformanceSettings.MaxDeploymentThreadsSetting.DefaultValue;
            if (ProductLicense.Current.IsNotFreeMode)
            {
                serverMax = PerformanceSettings.Current.MaxServerThreads;
                deploymentMax = PerformanceSettings.Current.MaxDeploymentThreads;
            }

            _wakingComputers.ResetWith(WolThread.GetPendingAndRunning().ToList());
            // A computer being woken leaves the running set, so it no longer takes a server slot
            // or blocks its target.
            _wakingComputers.ForEach(item =>
            {
                if (_runningComputers.ContainsKey(item.Key))
                {
                    Log.Current.Debug("Moving computer from _running to _waking {0} ({1})", item.Value.EffectiveHostName, item.Value.Deployment.Deployment.Id);
                    _runningComputers.Remove(item.Key);
                }
            });
            // When its wake-up ends, the computer goes back into its target's queue, which Start
            // created, and can be picked again in this same pass.
            WolThread.GetFinished().ForEach(item =>
            {
                Log.Current.Debug("Moving computer from _waking to _queued {0} ({1})", item.EffectiveHostName, item.Deployment.Deployment.Id);
                _runningComputers.Remove(item.Target);
                _queuedComputers[item.Target].Add(item);
            });

            // Each target that is not waking yields one candidate: its queued computer with the
            // lowest deployment id. The candidates are then ordered by that id. Example: target A
            // queues deployments 5 and 3 and target B queues 4, so the list is A(3), B(4).
            var list = _queuedComputers.Where(item => !_wakingComputers.Keys.Contains(item.Key)) 
                .Select(item => item.Value)
                .Where(item => item.IsNotEmpty()) 
                .Select(item => item.OrderBy(computer => computer.Deployment.Deployment.Id).FirstOrDefault())
                .OrderBy(item => item.Deployment.Deployment.Id)
                .ToList();
            // The wake bookkeeping above still runs when the server is already full.
            if (_runningComputers.Count >= serverMax) return;

            foreach (var computer in list)
            {
                if (_runningComputers.ContainsKey(computer.Target)) continue;
                if (_wakingComputers.Keys.Contains(computer.Target)) continue;
                // Example: with deploymentMax 2 and two computers of the same deployment already
                // running, a third computer of that deployment stays queued.
                if (_runningComputers.Values.Count(item => item.Deployment == computer.Deployment) >= deploymentMax) continue;
                // Removed from the queue before the abort check, so computers of aborting
                // deployments, or aborted while queued, are discarded without starting. The
                // update sees an abort written since the deployment was last updated.
                _queuedComputers[computer.Target].Remove(computer);
                computer.Deployment.Update();
                if (computer.Deployment.Status == DeploymentStatus.Aborting || !computer.IsAlive)
                {
                    computer.Abort();
                    continue;
                }
                computer.Start();
                _runningComputers[computer.Target] = computer;
                // The loop stops once the server-wide limit is reached; the remaining candidates
                // stay queued.
                if (_runningComputers.Count >= serverMax) break;
            }
        }

        protected override void Stopping()
        {
            lock (this)
            {
                // Every computer of every tracked deployment is aborted, including queued ones.
                _deployments.SelectMany(item => item.Computers).ForEach(item => item.Abort());
                _deployments.Clear();
                _queuedComputers.Clear();
                _runningComputers.Clear();
            }
        }

        private void UpdateRunningDeployments()
        {
            // Each deployment is updated once, even when several of its computers are running or
            // waking. Deployments with only queued computers are updated in StartComputers just
            // before a computer starts.
            var runningDeployments = _runningComputers.Values.Select(item => item.Deployment).Union(_wakingComputers.Values.Select(item => item.Deployment)).Distinct().ToList();
            runningDeployments.ForEach(item => item.Update());
        }
    }
}
