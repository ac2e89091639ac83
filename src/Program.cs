/*
 * Entry point: deregisters the integration, rewrites legacy schedule= arguments, then runs as a
 * Windows service when the only argument is "service". Otherwise it passes the arguments to the
 * command processor, whose result becomes the exit code.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuabeNix.Integration;
using QuabeNix.CommandLine;

namespace QuabeNix.ZALVOTODeploy
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      IntegrationProcessor.Deregister("ZALVOTO Deploy");

      // translate the legacy 'schedule' argument to 'ScheduleId'
      args = ProcessLegacyArguments(args);

      if (args.Length == 1 && args[0].EqualsIgnoreCaseOrdinal("service")) {
        Service.Start();
        return 0;
      }

      return CommandProcessor.Execute(args);
    }

    private static string[] ProcessLegacyArguments(IEnumerable<string> args)
    {
      var list = new List<string>();
      foreach (var item in args) {
        // The match is not anchored, so "schedule=42" or "/schedule=42" both become "-ScheduleId",
        // "42".
        var m = Regex.Match(item, "schedule=(.+)", RegexOptions.IgnoreCase);
        if (m.Success) {
          list.Add("-ScheduleId");
          list.Add(m.Groups[1].Value);
        } else {
          list.Add(item);
        }
      }
      return list.ToArray();
    }
  }
}
