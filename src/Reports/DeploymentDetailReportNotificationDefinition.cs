using System.Data;
using QuabeNix.Data;
using QuabeNix.Output;
using QuabeNix.Reports;

namespace QuabeNix.ZALVOTODeploy.Reports
{
    /// <summary>
    /// Which computers the report of a deployment shows: all, the successful or the failed ones.
    /// </summary>
    public enum DeploymentDetailReportComputerFilter
    {
        All,
        Successful,
        Failed
    }

    /// <summary>
    /// The order of the computers; None orders them by name.
    /// </summary>
    public enum DeploymentDetailReportComputerSort
    {
        None,
        Started,
        Ended,
        Elapsed
    }

    /// <summary>
    /// The mail a finished deployment sends (Deployments.SendNotify): its recipients (lists
    /// separated by commas), subject, HTML body with $(runningdeployment:...) variables, and the
    /// deployment report attached in FileFormat, its computers filtered and sorted.
    /// </summary>
    public sealed class DeploymentDetailReportNotificationDefinition : DetailReportDefinition
    {
        internal DeploymentDetailReportNotificationDefinition(DataRow row)
        {
            Recipients = row.Get<string>("Recipients").AsString();
            CcRecipients = row.Get<string>("CcRecipients").AsString();
            BccRecipients = row.Get<string>("BccRecipients").AsString();
            Subject = row.Get<string>("Subject").AsString();
            EmailBody = row.Get<string>("EmailBody").AsString();
            FileFormat = row.Get<OutputFileFormat>("FileFormat");
            SendOnlyOnChange = row.Get<bool>("SendOnlyOnChange");
            DoNotSendForRetryQueue = row.Get<bool>("DoNotSendForRetryQueue");
            ComputerFilter = row.Get<DeploymentDetailReportComputerFilter>("ComputerFilter");
            ComputerSort = row.Get<DeploymentDetailReportComputerSort>("ComputerSort");
            ComputerSortAscending = row.Get<bool>("ComputerSortAscending");
        }

        public string Recipients { get; private set; }

        public string CcRecipients { get; private set; }

        public string BccRecipients { get; private set; }

        public string Subject { get; private set; }

        public string EmailBody { get; private set; }

        public OutputFileFormat FileFormat { get; private set; }

        /// <summary>
        /// Sends only when a computer's result differs from earlier deployments of the package.
        /// </summary>
        public bool SendOnlyOnChange { get; private set; }

        /// <summary>
        /// With SendOnlyOnChange, a deployment started by the retry queue sends nothing.
        /// </summary>
        public bool DoNotSendForRetryQueue { get; private set; }

        public DeploymentDetailReportComputerFilter ComputerFilter { get; private set; }

        public DeploymentDetailReportComputerSort ComputerSort { get; private set; }

        public bool ComputerSortAscending { get; private set; }
    }
}
