using System.Data;
using QuabeNix.Data;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    /// <summary>
    /// A step of a package definition (PackageSteps); its Type says which kind.
    /// </summary>
    public abstract class PackageStep
    {
        protected PackageStep(DataRow row)
        {
            Title = row.Get<string>("Title");
            IsEnabled = row.Get<bool>("IsEnabled");
        }

        public string Title { get; private set; }

        public bool IsEnabled { get; private set; }

        /// <summary>
        /// What the runner does for this step.
        /// </summary>
        public abstract RunnerStep GetRunnerStep();

        internal static PackageStep Create(DataRow row)
        {
            return row.Get<string>("Type") == "NestedPackage" ? (PackageStep) new NestedPackageStep(row) : new InstallStep(row);
        }
    }
}
