/*
 * Wraps one computer of a deployment for the reports, pairing it with its deployment's view model
 * and passing its name, failure flag and times straight through.
 */
using System;

namespace QuabeNix.ZALVOTODeploy.Reports
{
    public sealed class DeploymentComputerViewModel
    {
        public DeploymentComputerViewModel(DeploymentViewModel deployment, DeploymentComputer computer)
        {
            Deployment = deployment;
            Model = computer;
        }

        public DeploymentViewModel Deployment { get; private set; }

        public DeploymentComputer Model { get; private set; }

        public string Name
        {
            get { return Model.Name; }
        }

        public bool IsFailed
        {
            get { return Model.IsFailed; }
        }

        /// <summary>
        /// There is no third state: whatever is not flagged failed reports as successful, and the
        /// report's filter and status text rely on that.
        /// </summary>
        public bool IsSuccessful
        {
            get { return !IsFailed; }
        }

        /// <summary>
        /// Null when the computer has no start time; an Elapsed sort then sees a null difference
        /// for it.
        /// </summary>
        public DateTime? Started
        {
            get { return Model.Started; }
        }

        public DateTime? Ended
        {
            get { return Model.Ended; }
        }
    }
}
