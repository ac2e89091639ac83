using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    /// <summary>
    /// Runs a file with parameters; the step succeeds when the file returns one of its success codes
    /// (comma-separated).
    /// </summary>
    public sealed class InstallStep : PackageStep
    {
        internal InstallStep(DataRow row)
            : base(row)
        {
            File = row.Get<string>("File");
            Parameters = row.Get<string>("Parameters");
            SuccessCodes = row.Get<string>("SuccessCodes").Split(',').Select(item => int.Parse(item.Trim())).ToList();
        }

        public string File { get; private set; }

        public string Parameters { get; private set; }

        public IEnumerable<int> SuccessCodes { get; private set; }

        public override RunnerStep GetRunnerStep()
        {
            return new InstallRunnerStep(this);
        }
    }
}
