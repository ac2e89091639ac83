/*
 * Computers are collected from other threads through Add into a shared static set. Every 5 seconds
 * Execute drains the set and asks the inventory database to scan each computer by target name with
 * its package's scan profile, but only when the product is not in free mode and the package
 * enables scanning after deployment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.License;
using QuabeNix.Service;
using QuabeNix.ZALVOTODeploy.Integration;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Requests inventory scans of computers after deployment.
    /// </summary>
    internal class DeploymentScan : ServiceThread
    {
        /// <summary>
        /// Because this is a set, a computer added twice before a drain is scanned once. Every
        /// access locks it.
        /// </summary>
        [NotNull] private static readonly HashSet<RunningDeploymentComputer> _computers = new HashSet<RunningDeploymentComputer>();

        public DeploymentScan()
            : base(TimeSpan.FromSeconds(5))
        {
        }

        internal static void Add(RunningDeploymentComputer computer)
        {
            lock (_computers)
            {
                _computers.Add(computer);
            }
        }

        protected override void Execute()
        {
            foreach (RunningDeploymentComputer computer in GetComputers())
            {
                // The license and package are checked at drain time, and a computer that fails the
                // check is dropped.
                if (ProductLicense.Current.IsNotFreeMode && computer.Deployment.Package.ActualScanAfterDeployment)
                {
                    ZALVOTOInventoryDatabase.Current.ScanComputer(computer.Deployment.Package.ActualInventoryScanProfileId, computer.Target.Name);
                }
            }
        }

        private IEnumerable<RunningDeploymentComputer> GetComputers()
        {
            List<RunningDeploymentComputer> computers;
            lock (_computers)
            {
                computers = _computers.ToList();
                _computers.Clear();
            }
            return computers;
        }
    }
}
