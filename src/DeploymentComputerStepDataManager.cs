using System;
using System.IO;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// The whole output of steps, in files of the Output folder beside the database; a step row keeps
    /// its file's name.
    /// </summary>
    public sealed class DeploymentComputerStepDataManager
    {
        private static readonly DeploymentComputerStepDataManager _current = new DeploymentComputerStepDataManager();

        public static DeploymentComputerStepDataManager Current
        {
            get { return _current; }
        }

        public string OutputFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(DatabaseManager.Current.FileName), "Output"); }
        }

        /// <summary>
        /// Writes the output to a new file and returns the file's name.
        /// </summary>
        public string CreateOutputFile(long stepRowId, string output)
        {
            var name = "{0}-{1:N}.txt".FormatWith(stepRowId, Guid.NewGuid());
            Directory.CreateDirectory(OutputFolder);
            File.WriteAllText(Path.Combine(OutputFolder, name), output);
            return name;
        }

        /// <summary>
        /// Deletes the output files whose step row is gone.
        /// </summary>
        public void CleanupOutputFiles()
        {
            CleanupOutputFolder();
        }

        /// <summary>
        /// Deletes the files in the output folder that no step row names; a file younger than a
        /// minute is kept, since its row may not be written yet.
        /// </summary>
        public void CleanupOutputFolder()
        {
            if (!Directory.Exists(OutputFolder))
            {
                return;
            }
            using (var connection = DatabaseManager.Current.Connect())
            {
                var names = connection.Query("select OutputFile from DeploymentComputerSteps where OutputFile is not null").Select(row => row.Get<string>("OutputFile")).ToHashSet();
                new DirectoryInfo(OutputFolder).GetFiles()
                    .Where(file => !names.Contains(file.Name) && file.LastWriteTime.Elapsed() > TimeSpan.FromMinutes(1))
                    .ForEach(file => file.Delete());
            }
        }
    }
}
