/*
 * Wraps a report notification definition so that the report can read its computer filter and sort
 * settings through Model.
 */
namespace QuabeNix.ZALVOTODeploy.Reports
{
    public sealed class DeploymentDetailReportNotificationDefinitionViewModel
    {
        public DeploymentDetailReportNotificationDefinitionViewModel(DeploymentDetailReportNotificationDefinition definition)
        {
            Model = definition;
        }

        public DeploymentDetailReportNotificationDefinition Model { get; private set; }
    }
}
