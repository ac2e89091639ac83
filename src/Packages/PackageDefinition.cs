/*
 * Loads a definition row and its ordered steps on one connection, keeps each option as stored,
 * with null meaning "not set", and offers Actual properties that fall back to global settings when
 * an option is null. Steps are made by PackageStep.Create from each step row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    /// <summary>
    /// Ids derive from RowId, so DbValue stores them as their number.
    /// </summary>
    public sealed class PackageDefinitionId : RowId
    {
    }

    public sealed class ScanProfileId : RowId
    {
    }

    /// <summary>
    /// Stored by name through DbValue, so renaming a member makes stored rows fail to parse.
    /// </summary>
    public enum CopyMode
    {
        Push,
        Pull
    }

    /// <summary>
    /// What a package does: its steps and options (PackageDefinitions, PackageSteps). Each Actual
    /// value is the package's own, else the default of the settings.
    /// </summary>
    public sealed class PackageDefinition
    {
        /// <summary>
        /// Fixed at load and exposed only as IEnumerable.
        /// </summary>
        private readonly List<PackageStep> _steps;

        private PackageDefinition(DataRow row, List<PackageStep> steps)
        {
            // A NULL column gives null here, which the Actual properties read as "use the
            // default".
            Timeout = row.Get<int?>("Timeout");
            CopyMode = row.Get<CopyMode?>("CopyMode");
            ScanAfterDeployment = row.Get<bool?>("ScanAfterDeployment");
            InventoryScanProfileId = row.Get<ScanProfileId>("InventoryScanProfileId");
            _steps = steps;
        }

        public int? Timeout { get; private set; }

        public CopyMode? CopyMode { get; private set; }

        public bool? ScanAfterDeployment { get; private set; }

        public ScanProfileId InventoryScanProfileId { get; private set; }

        public IEnumerable<PackageStep> Steps
        {
            get { return _steps; }
        }

        /// <summary>
        /// Minutes a computer may run the package.
        /// </summary>
        public int ActualTimeout
        {
            // Only null falls back: Timeout null with ComputerTimeout 30 gives 30, while a stored
            // 0 stays 0.
            get { return Timeout ?? DeploymentSettings.Current.ComputerTimeout; }
        }

        public CopyMode ActualCopyMode
        {
            // This default comes from PerformanceSettings, unlike the others, which come from
            // DeploymentSettings.
            get { return CopyMode ?? PerformanceSettings.Current.ActualCopyMode; }
        }

        public bool ActualScanAfterDeployment
        {
            get { return ScanAfterDeployment ?? DeploymentSettings.Current.ScanAfterDeployment; }
        }

        public ScanProfileId ActualInventoryScanProfileId
        {
            // A NULL column gives a null id, so the setting's profile is used.
            get { return InventoryScanProfileId ?? DeploymentSettings.Current.InventoryScanProfileId; }
        }

        /// <summary>
        /// Null when there is no such definition.
        /// </summary>
        public static PackageDefinition Open(PackageDefinitionId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // The definition row is read first, so a missing definition costs one query and
                // loads no steps.
                var row = connection.Query("select * from PackageDefinitions where PackageDefinitionId = @0", id).FirstOrDefault();
                if (row == null)
                {
                    return null;
                }
                // Ordering by Position gives the order the steps run in.
                var steps = connection.Query("select * from PackageSteps where PackageDefinitionId = @0 order by Position", id).Select(PackageStep.Create).ToList();
                return new PackageDefinition(row, steps);
            }
        }
    }
}
