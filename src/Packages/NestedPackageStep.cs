/*
 * A package step read from a PackageSteps row that names another package by NestedPackageId;
 * building its runner step loads that package's steps.
 */
using System.Data;
using QuabeNix.Data;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    /// <summary>
    /// Runs the steps of another package.
    /// </summary>
    public sealed class NestedPackageStep : PackageStep
    {
        internal NestedPackageStep(DataRow row)
            : base(row)
        {
            NestedPackageId = row.Get<PackageId>("NestedPackageId");
        }

        public PackageId NestedPackageId { get; private set; }

        public override RunnerStep GetRunnerStep()
        {
            return new NestedPackageRunnerStep(this);
        }
    }
}
