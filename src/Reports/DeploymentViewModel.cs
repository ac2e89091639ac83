/*
 * Wraps a deployment for the reports, exposing it as Model for its package name and computers.
 */
using System.Collections.Generic;

namespace QuabeNix.ZALVOTODeploy.Reports
{
    public sealed class DeploymentViewModel
    {
        public DeploymentViewModel(Deployment deployment, IEnumerable<string> computerNames)
        {
            Model = deployment;
        }

        public Deployment Model { get; private set; }
    }
}
