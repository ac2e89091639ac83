/*
 * Builds the runner step for a nested package by opening the package, then its current definition,
 * then turning each of its steps into a runner step; a missing package or definition leaves Steps
 * empty.
 */
using System.Linq;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    /// <summary>
    /// The steps of the nested package's current definition.
    /// </summary>
    public sealed class NestedPackageRunnerStep : RunnerStep
    {
        public NestedPackageRunnerStep(NestedPackageStep step)
        {
            Title = step.Title;
            IsEnabled = step.IsEnabled;
            PackageId = step.NestedPackageId;
            var package = Package.Open(PackageId);
            var definition = package == null ? null : PackageDefinition.Open(package.PackageDefinitionId);
            if (definition != null)
            {
                // A nested step in the definition builds its own NestedPackageRunnerStep here, so
                // nesting is expanded level by level.
                Steps.AddRange(definition.Steps.Select(item => item.GetRunnerStep()));
            }
        }

        public PackageId PackageId { get; private set; }
    }
}
