using DevExpress.XtraReports.UI;

namespace QuabeNix.Output
{
    public sealed class OutputManager
    {
        public static OutputManager Current { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public Margins Margins { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }
}
