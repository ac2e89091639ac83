/*
 * Copies an install step's title, enabled flag, file, parameters and success codes into a runner
 * step at construction.
 */
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    public sealed class InstallRunnerStep : RunnerStep
    {
        public InstallRunnerStep(InstallStep step)
        {
            Title = step.Title;
            IsEnabled = step.IsEnabled;
            FileName = step.File;
            Parameters = step.Parameters;
            SuccessCodes = step.SuccessCodes;
        }
    }
}
