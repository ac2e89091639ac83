/*
 * Builds the report's rows as a string table: one header row, then one row per computer across all
 * the given deployments, filtered and ordered by a definition. The deployments are fixed at
 * construction, and UseDefinition must be called to fill Rows. It opens each deployment's
 * computers afresh on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraReports.UI;

namespace QuabeNix.ZALVOTODeploy.Reports
{
    /// <summary>
    /// The deployments with each computer's name, status, error, start and end.
    /// </summary>
    public sealed class DeploymentsXtraReport : XtraReport
    {
        private readonly List<DeploymentViewModel> _deployments;

        public DeploymentsXtraReport(IEnumerable<DeploymentViewModel> deployments)
        {
            // Materialized once, so that repeated UseDefinition calls enumerate the same set of
            // deployments.
            _deployments = deployments.ToList();
        }

        /// <summary>
        /// A title row, then the computers the definition's filter keeps, in its order (by name when
        /// it sets none), failed ones after successful ones among equals.
        /// </summary>
        public void UseDefinition(DeploymentDetailReportNotificationDefinitionViewModel definition)
        {
            var model = definition.Model;
            // With All, every computer passes. Otherwise a computer passes when its success equals
            // whether the filter is Successful: Failed gives false, so only computers with
            // IsSuccessful false are kept.
            var computers = _deployments.SelectMany(deployment => deployment.Model.OpenComputers().Select(item => new DeploymentComputerViewModel(deployment, item)))
                .Where(item => model.ComputerFilter == DeploymentDetailReportComputerFilter.All || item.IsSuccessful == (model.ComputerFilter == DeploymentDetailReportComputerFilter.Successful));
            // The default key is the lower-cased name, so names sort without regard to case; it is
            // used for None and for any sort value not handled below.
            Func<DeploymentComputerViewModel, object> key = item => item.Name.ToLower();
            switch (model.ComputerSort)
            {
                case DeploymentDetailReportComputerSort.Started:
                    key = item => item.Started;
                    break;

                case DeploymentDetailReportComputerSort.Ended:
                    key = item => item.Ended;
                    break;

                case DeploymentDetailReportComputerSort.Elapsed:
                    // This gives a nullable TimeSpan: a missing start or end makes it null, and
                    // the default comparer orders null before any value.
                    key = item => item.Ended - item.Started;
                    break;
            }
            // None always sorts ascending by name, whatever the ascending flag says.
            var sorted = model.ComputerSort == DeploymentDetailReportComputerSort.None || model.ComputerSortAscending ? computers.OrderBy(key) : computers.OrderByDescending(key);
            // The cells follow the header's column order, so a column added to one must be added
            // to the other. ThenBy on a bool orders false before true.
            Rows = new[] { new[] { "Package", "Computer", "Status", "Error", "Started", "Ended" } }
                .Concat(sorted.ThenBy(item => item.IsFailed).Select(item => new[] { item.Deployment.Model.PackageName.AsString(), item.Name, item.IsFailed ? "Failed" : "Successful", item.Model.Error.Text, item.Started.AsString(), item.Ended.AsString() }))
                .ToList();
        }
    }
}
