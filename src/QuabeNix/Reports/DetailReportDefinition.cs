using System.Linq;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Reports;

namespace QuabeNix.Reports
{
    /// <summary>
    /// A stored report definition (DetailReportDefinitions); the only kind stored is the deployment
    /// notification.
    /// </summary>
    public abstract class DetailReportDefinition
    {
        /// <summary>
        /// Null when there is no such definition.
        /// </summary>
        public static DetailReportDefinition Open(DetailReportDefinitionId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query("select * from DetailReportDefinitions where DetailReportDefinitionId = @0", id).Select(row => new DeploymentDetailReportNotificationDefinition(row)).FirstOrDefault();
            }
        }
    }
}
