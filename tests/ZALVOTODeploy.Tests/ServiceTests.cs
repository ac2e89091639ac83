/*
 * Runs the built executable under mono-service as a separate process on the default database
 * folder. It checks that every service thread starts and stops, that Restart moves the service to
 * a new process, that a run with no command prints the usage, and that a read-only folder stops
 * startup. The constructor removes the data folder and the lock file. Dispose kills any service
 * whose process id is still in the lock file. StartService waits for WolThread's start line, and
 * StopService waits until the process is gone from /proc.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using QuabeNix.CommandLine;
using QuabeNix.Data;
using QuabeNix.Service;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    /// <summary>
    /// The service as mono-service runs it, on the default database folder.
    /// </summary>
    public class ServiceTests : TestSupport
    {
        /// <summary>
        /// Path of the assembly that holds Server, which is the executable that mono-service and
        /// mono run here.
        /// </summary>
        private static readonly string Exe = new Uri(typeof(Server).Assembly.CodeBase).LocalPath;
        private static readonly string DataFolder = Path.GetDirectoryName(DatabaseSettings.DefaultFileName);
        private static readonly string LogFile = Path.Combine(DataFolder, "ZALVOTODeploy.log");

        public ServiceTests()
        {
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }
            File.Delete(CommandProcessor.ServiceLockFile);
        }

        public override void Dispose()
        {
            if (File.Exists(CommandProcessor.ServiceLockFile))
            {
                Run("kill", "-KILL " + File.ReadAllText(CommandProcessor.ServiceLockFile).Trim()).WaitForExit();
            }
            base.Dispose();
        }

        [Fact]
        public void ServiceStartsStopsAndStartsAgainButNotOnAReadOnlyFolder()
        {
            var threads = typeof(Server).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(ServiceThread)) && !type.IsAbstract).ToList();
            // The count of concrete ServiceThread subclasses. Adding or removing a thread type
            // changes it.
            Assert.Equal(22, threads.Count);
            StartService();
            Assert.True(File.Exists(DatabaseSettings.DefaultFileName));
            // The trailing newline makes the check match the whole thread name, so a name that is
            // a prefix of another cannot pass by accident.
            threads.ForEach(type => Assert.Contains("Info Started thread " + type.Name + Environment.NewLine, ReadLog()));
            StopService();
            Assert.Contains("Info Stopped thread DeploymentRun", ReadLog());

            File.Delete(LogFile);
            StartService();
            StopService();

            // As another user the folder is read-only; the log file it may still write.
            File.WriteAllText(LogFile, string.Empty);
            // Lets the other user write the log, which holds the reason the service stops.
            Run("chmod", "666 \"" + LogFile + "\"").WaitForExit();
            var registry = Path.Combine(Root, "registry-nobody");
            Directory.CreateDirectory(registry);
            Run("chmod", "777 " + registry).WaitForExit();
            var lockFile = "/tmp/ZALVOTODeploy.Tests.nobody.lock";
            File.Delete(lockFile);
            // Starts the service as user and group 65534, with a registry folder and a lock file
            // that this user can write.
            Run("setpriv", "--reuid=65534 --regid=65534 --clear-groups env MONO_REGISTRY_PATH={0} mono-service -l:{1} \"{2}\" service".FormatWith(registry, lockFile, Exe)).WaitForExit();
            WaitFor(() => ReadLog().Contains("VerifyWriteAccessToDatabaseDirectory"));
            var pid = File.ReadAllText(lockFile).Trim();
            // The service exits on its own after its write check fails, and no thread starts.
            WaitFor(() => !Directory.Exists("/proc/" + pid));
            Assert.DoesNotContain("Started thread", ReadLog());
        }

        [Fact]
        public void RestartRunsTheServiceInANewProcess()
        {
            StartService();
            var pid = File.ReadAllText(CommandProcessor.ServiceLockFile).Trim();
            File.Delete(LogFile);
            var restart = Run("mono", "\"{0}\" Restart".FormatWith(Exe));
            restart.WaitForExit();
            Assert.Equal(0, restart.ExitCode);
            // Waits for the new process's start line in a fresh log, then checks that the old
            // process id is gone and has been replaced.
            WaitFor(() => File.Exists(LogFile) && ReadLog().Contains("Started thread WolThread"));
            Assert.False(Directory.Exists("/proc/" + pid));
            Assert.NotEqual(pid, File.ReadAllText(CommandProcessor.ServiceLockFile).Trim());
            StopService();
        }

        [Fact]
        public void NoCommandListsTheCommands()
        {
            var process = Run("mono", "\"" + Exe + "\"");
            var output = process.StandardError.ReadToEnd();
            process.WaitForExit();
            // With no command the program exits with 1 and writes the usage to standard error.
            Assert.Equal(1, process.ExitCode);
            Assert.Contains("StartSchedule -ScheduleId N", output);
        }

        [Fact]
        public void RegistrySettingsReachTheSettingsTable()
        {
            // A registry value named "Section.Property" reaches DeploymentSettings after one
            // RegistrySettingsLoad pass.
            Registry.SetValue(AppInfo.Executing.ProductRegistryPathLocalMachine + @"\Settings", "DeploymentSettings.CleanupDays", "7");
            Pass(Create<RegistrySettingsLoad>());
            Assert.Equal(7, DeploymentSettings.Current.CleanupDays);
        }

        private static string ReadLog()
        {
            // FileShare.ReadWrite lets the log be read while the service keeps it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        private static void StartService()
        {
            Run("mono-service", "-l:{0} \"{1}\" service".FormatWith(CommandProcessor.ServiceLockFile, Exe)).WaitForExit();
            WaitFor(() => File.Exists(LogFile) && ReadLog().Contains("Started thread WolThread"));
        }

        private static void StopService()
        {
            var pid = File.ReadAllText(CommandProcessor.ServiceLockFile).Trim();
            Run("kill", "-TERM " + pid).WaitForExit();
            WaitFor(() => !Directory.Exists("/proc/" + pid), 60);
        }

        private static Process Run(string file, string arguments)
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true };
            // Passed to every child process started through Run.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(start);
        }
    }
}
