using System;
using System.Collections.Generic;

namespace QuabeNix.ZALVOTODeploy.Reports
{
    public sealed class DeploymentViewModel
    {
        public DeploymentViewModel(Deployment deployment, IEnumerable<string> computerNames) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public Deployment Model { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }

    public sealed class DeploymentComputerViewModel
    {
        public DeploymentComputerViewModel(DeploymentViewModel deployment, DeploymentComputer computer) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public bool IsSuccessful { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public bool IsFailed { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string Name { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public DateTime? Started { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public DateTime? Ended { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }

    public sealed class DeploymentDetailReportNotificationDefinitionViewModel
    {
        public DeploymentDetailReportNotificationDefinitionViewModel(DeploymentDetailReportNotificationDefinition definition) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
    }

    public sealed class DeploymentsXtraReport : DevExpress.XtraReports.UI.XtraReport
    {
        public DeploymentsXtraReport(IEnumerable<DeploymentViewModel> deployments) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void UseDefinition(DeploymentDetailReportNotificationDefinitionViewModel definition) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
    }
}
