using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using QuabeNix.Data;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy;

namespace QuabeNix.CommandLine
{
    /// <summary>
    /// Runs a command line: the first word names a command, "-Name value" pairs fill its parameters.
    /// Returns the process exit code.
    /// </summary>
    public static class CommandProcessor
    {
        /// <summary>
        /// The lock file of the service that mono-service runs (its -l: option).
        /// </summary>
        public const string ServiceLockFile = "/tmp/ZALVOTODeploy.exe.lock";

        private static readonly Dictionary<string, Func<Dictionary<string, string>, int>> Commands =
            new Dictionary<string, Func<Dictionary<string, string>, int>>(StringComparer.OrdinalIgnoreCase)
            {
                { "Restart", parameters => Restart() },
                { "StartSchedule", StartSchedule }
            };

        public static int Execute(string[] args)
        {
            // The legacy "schedule=N" form names no command; Program turns it into "-ScheduleId N".
            if (args.Length > 0 && args[0].EqualsIgnoreCase("-ScheduleId"))
            {
                args = new[] { "StartSchedule" }.Concat(args).ToArray();
            }
            if (args.Length == 0 || !Commands.ContainsKey(args[0]))
            {
                Console.Error.WriteLine("Commands:");
                Console.Error.WriteLine("  Restart                      restarts the running service");
                Console.Error.WriteLine("  StartSchedule -ScheduleId N  queues the deployments of schedule N now");
                return 1;
            }
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var index = 1; index < args.Length; index++)
            {
                if (args[index].StartsWith("-"))
                {
                    parameters[args[index].Substring(1)] = index + 1 < args.Length ? args[++index] : string.Empty;
                }
            }
            return Commands[args[0]](parameters);
        }

        /// <summary>
        /// Stops the process in the service's lock file with TERM, waits for it to end, and starts it
        /// again the same way: same command line, environment and folder.
        /// </summary>
        private static int Restart()
        {
            if (!File.Exists(ServiceLockFile))
            {
                Console.Error.WriteLine("The service is not running.");
                return 1;
            }
            var pid = File.ReadAllText(ServiceLockFile).Trim();
            var process = "/proc/" + pid;
            var commandLine = File.ReadAllText(process + "/cmdline").TrimEnd('\0').Split('\0');
            var environment = File.ReadAllText(process + "/environ").Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            var readLink = Process.Start(new ProcessStartInfo("readlink", process + "/cwd") { UseShellExecute = false, RedirectStandardOutput = true });
            var folder = readLink.StandardOutput.ReadToEnd().Trim();
            Process.Start("kill", "-TERM " + pid).WaitForExit();
            while (Directory.Exists(process))
            {
                Thread.Sleep(100);
            }
            // As mono-service does: in the background, without input or output.
            var arguments = "-c \"exec \\\"$@\\\" </dev/null >/dev/null 2>&1 &\" sh " + string.Join(" ", commandLine.Select(item => "\"" + item.Replace("\"", "\\\"") + "\""));
            var start = new ProcessStartInfo("/bin/sh", arguments) { UseShellExecute = false, WorkingDirectory = folder };
            start.EnvironmentVariables.Clear();
            foreach (var variable in environment.Select(item => item.Split(new[] { '=' }, 2)))
            {
                start.EnvironmentVariables[variable[0]] = variable.Length > 1 ? variable[1] : string.Empty;
            }
            Process.Start(start).WaitForExit();
            return 0;
        }

        /// <summary>
        /// Queues the schedule's deployments now, as when its trigger is due.
        /// </summary>
        private static int StartSchedule(Dictionary<string, string> parameters)
        {
            DatabaseSettings.Initialize(string.Empty);
            if (DatabaseManager.Current.IsNotReady)
            {
                Console.Error.WriteLine("The database is not ready.");
                return 1;
            }
            int id;
            var schedule = int.TryParse(parameters.GetValue("ScheduleId"), out id) ? Schedule.Open(id.AsRowId<ScheduleId>()) : null;
            if (schedule == null)
            {
                Console.Error.WriteLine("There is no schedule {0}.".FormatWith(parameters.GetValue("ScheduleId")));
                return 1;
            }
            StartScheduledDeployments.StartSchedule(schedule);
            if (ProductLicense.Current.IsFreeMode)
            {
                Console.Error.WriteLine("Schedules are refused in free mode.");
                return 1;
            }
            using (var connection = DatabaseManager.Current.Connect())
            {
                var error = connection.QueryString("select LastError from Schedules where ScheduleId = @0", schedule.Id);
                if (error != null)
                {
                    Console.Error.WriteLine(error);
                    return 1;
                }
            }
            Console.WriteLine("The deployments of schedule {0} are queued.".FormatWith(id));
            return 0;
        }
    }
}
