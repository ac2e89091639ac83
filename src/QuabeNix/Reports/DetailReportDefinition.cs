using QuabeNix.ZALVOTODeploy.Reports;

namespace QuabeNix.Reports
{
    public class DetailReportDefinition
    {
        public static DetailReportDefinition Open(DetailReportDefinitionId id) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
    }
}
