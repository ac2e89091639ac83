using QuabeNix.Output;
using QuabeNix.Reports;

namespace QuabeNix.ZALVOTODeploy.Reports
{
    public enum DeploymentDetailReportComputerFilter
    {
        All,
        Successful,
        Failed
    }

    public enum DeploymentDetailReportComputerSort
    {
        None,
        Started,
        Ended,
        Elapsed
    }

    public sealed class DeploymentDetailReportNotificationDefinition : DetailReportDefinition
    {
        public string Recipients { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string CcRecipients { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string BccRecipients { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public bool SendOnlyOnChange { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public bool DoNotSendForRetryQueue { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public OutputFileFormat FileFormat { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public DeploymentDetailReportComputerFilter ComputerFilter { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public DeploymentDetailReportComputerSort ComputerSort { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public bool ComputerSortAscending { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string EmailBody { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string Subject { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }
}
