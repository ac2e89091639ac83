using System;

namespace DevExpress.XtraReports.UI
{
    public sealed class Margins
    {
    }

    public class XtraReport : IDisposable
    {
        public Margins Margins { set { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public void ExportToCsv(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToHtml(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToImage(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToMht(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToPdf(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToRtf(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToText(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToXls(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void ExportToXlsx(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public void Dispose() { }
    }
}
