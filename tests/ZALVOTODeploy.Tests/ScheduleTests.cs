using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using QuabeNix.CommandLine;
using QuabeNix.Data;
using QuabeNix.License;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class ScheduleTests : TestSupport
    {
        public ScheduleTests()
        {
            License(AALicenseMode.Pro);
        }

        [Fact]
        public void AChangedTriggerIsUsedAtOnceAndStartsOncePerPass()
        {
            var thread = Create<StartScheduledDeployments>();
            var schedule = AddSchedule("Once", DateTime.Now.AddDays(1));
            // The Once trigger is a day away, so this pass starts nothing.
            Pass(thread);
            // Due 0.5 s and 2.5 s from now: the pass in 3 s starts one.
            Sql("update ScheduleTriggers set Kind = 'Repeat', StartTime = @0, Interval = '00:00:02'", DateTime.Now.AddSeconds(-9.5));
            // Publishing the update makes the thread use the changed trigger without waiting.
            Schedule.Updated.Publish(schedule.Id);
            Thread.Sleep(3000);
            Pass(thread);
            // Two passes after the wait start only one run. That run follows the schedule order
            // Two, One and skips package 9.
            Pass(thread);
            Assert.Equal("Two One", Value("select group_concat(PackageName, ' ') from Deployments where Status = 'Pending' and PackageDefinitionId > 1"));
            Assert.Equal("localhost 127.0.0.1 localhost 127.0.0.1", Value("select group_concat(Name, ' ') from DeploymentComputers"));
            // Each deployment adds a copy of the package's single step, so there are 3 steps in
            // all.
            Assert.Equal("3", Count("PackageSteps"));
            Assert.Null(Value("select LastError from Schedules"));
            DeploymentTests.RunAll();
            Assert.Equal("2 2", Value("select group_concat(SuccessCount, ' ') from ScheduleComputers"));
            // After two more seconds the next repeat is due, so one more pass adds two
            // deployments.
            Thread.Sleep(2000);
            Pass(thread);
            Assert.Equal("4", Count("Deployments"));
        }

        [Fact]
        public void NextRunTimeIsTheFirstRunAfterAGivenTime()
        {
            var time = new DateTime(2030, 1, 1);
            Func<double, DateTime> at = time.AddMinutes;
            var schedule = AddSchedule();
            // Without triggers there is no next run.
            Assert.Null(schedule.ScheduleTriggers.GetNextRunTime(time));
            Sql("insert into ScheduleTriggers (ScheduleId, Kind, StartTime, Interval) values (1, 'Once', @0, null), (1, 'Repeat', @1, '01:00:00')", time, at(30));
            var triggers = Schedule.Open(schedule.Id).ScheduleTriggers;
            // The Once run is at time and the hourly runs start 30 minutes later. Asking at minute
            // 0 gives 30 and at 30 gives 90, so the result is the first run strictly after the
            // given time.
            Assert.Equal(new DateTime?[] { time, at(30), at(90), at(90) }, new[] { -0.001, 0, 30, 89.999 }.Select(minutes => triggers.GetNextRunTime(at(minutes))));
        }

        [Fact]
        public void StartScheduleRecordsAFailureUntilASuccess()
        {
            DatabaseSettings.Initialize(string.Empty);
            // Deletes the default database folder and re-initializes, so the command works on a
            // fresh database with the current schema.
            Directory.Delete(Path.GetDirectoryName(DatabaseSettings.DefaultFileName), true);
            DatabaseSettings.Initialize(string.Empty);
            DatabaseManager.Current.UpdateSchema();
            AddSchedule();
            // Schedule 2 does not exist, so the command returns 1.
            Assert.Equal(1, StartSchedule("2"));
            Sql("create trigger Full before insert on Deployments begin select raise(abort, 'disk full'); end");
            Assert.Equal(1, StartSchedule("1"));
            Assert.Contains("disk full", Value("select LastError from Schedules"));
            Sql("drop trigger Full");
            License(AALicenseMode.Free);
            // Under the Free license the command fails and copies no package definition.
            Assert.Equal(1, StartSchedule("1"));
            Assert.Equal("1", Count("PackageDefinitions"));
            License(AALicenseMode.Pro);
            // Program.Main with "schedule=1" returns 0, starts both packages and clears the
            // recorded error.
            Assert.Equal(0, typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new[] { "schedule=1" } }));
            Assert.Equal("2", Count("Deployments where Status = 'Pending'"));
            Assert.Null(Value("select LastError from Schedules"));
        }

        private static string Count(string rows)
        {
            return Value("select count(*) from " + rows);
        }

        private static int StartSchedule(string id)
        {
            return CommandProcessor.Execute(new[] { "StartSchedule", "-ScheduleId", id });
        }

        private static Schedule AddSchedule(string kind = "Heartbeat", DateTime? start = null, string interval = null)
        {
            // Package 9 has no Packages row.
            Sql(@"insert into Schedules (ScheduleId) values (1);
            insert into ScheduleTriggers (ScheduleId, Kind, StartTime, Interval) values (1, @0, @1, @2);
            insert into ScheduleComputers (ScheduleId, Name) values (1, 'localhost'), (1, '127.0.0.1');
            insert into PackageDefinitions (PackageDefinitionId) values (1);
            insert into PackageSteps (PackageDefinitionId, Position, File) values (1, 1, 'true');
            insert into Packages (PackageId, Name, PackageDefinitionId) values (1, 'One', 1), (2, 'Two', 1);
            insert into SchedulePackages (ScheduleId, PackageId) values (1, 2), (1, 9), (1, 1)", kind, start, interval);
            return Schedule.Open(1.AsRowId<ScheduleId>());
        }
    }
}
