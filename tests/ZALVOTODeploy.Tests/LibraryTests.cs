/*
 * Tests the package library threads against a catalog that a local python3 http.server serves on a
 * free loopback port. UpdatePackageLibrary copies the catalog into the package tables.
 * AutoDeployVersionApproval takes versions whose release is older than the approval delay.
 * StartScheduledDeployments turns due schedules into deployments. Each test writes a catalog with
 * Serve, runs a thread one pass at a time and checks the error records in the shared
 * LibrarySettings and the database. The static Pending dictionary outlives each test, so Dispose
 * clears it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy.Library;
using QuabeNix.ZALVOTODeploy.Packages;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class LibraryTests : TestSupport
    {
        /// <summary>
        /// Process-wide settings object; the constructor sets its ServerAddress to this test's own
        /// server.
        /// </summary>
        private static readonly LibrarySettings Settings = LibrarySettings.Current;
        /// <summary>
        /// Private static field of StartScheduledDeployments, read through reflection so a test can
        /// back-date an entry. The 15-minute test shows its keys are schedule package ids and its
        /// values are times.
        /// </summary>
        private static readonly IDictionary Pending = (IDictionary) typeof(StartScheduledDeployments).GetField("PendingAutoDeploySchedules", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        private readonly Process _server;

        public LibraryTests()
        {
            // Port 0 lets the OS choose a free port. -u turns off output buffering, so the first
            // line can be read at once.
            _server = Process.Start(new ProcessStartInfo("python3", "-u -m http.server 0 --bind 127.0.0.1 --directory " + Folder) { UseShellExecute = false, RedirectStandardOutput = true });
            Settings.ServerAddress = _server.StandardOutput.ReadLine().Split(' ')[6].Trim('(', ')');
            License(AALicenseMode.Enterprise);
        }

        public override void Dispose()
        {
            // The update test kills the server itself, so Kill runs only if the process is still
            // alive.
            if (!_server.HasExited)
            {
                _server.Kill();
            }
            Pending.Clear();
            base.Dispose();
        }

        [Fact]
        public void UpdateAddsNewVersionsAndKeepsItsError()
        {
            // No catalog.xml is served yet, so the first pass records a 404 in UpdateError.
            var thread = Create<UpdatePackageLibrary>();
            Pass(thread);
            Assert.Contains("404", Settings.UpdateError.Text);
            Serve("Editor 1 0", "Viewer 5 0");
            Pass(thread);
            Assert.Equal(2, PackageDataManager.Current.GetCountLibrary());
            Assert.True(Settings.UpdateError.IsEmpty);
            // Viewer 5 is served again and Editor 2 is new. The count rises from 2 to 3, so known
            // versions are kept and only the new one is added.
            Serve("Viewer 5 0", "Editor 2 0");
            Pass(thread);
            Assert.Equal(3, PackageDataManager.Current.GetCountLibrary());
            // Once the server is gone, the pass records a WebException and still sets
            // ConsolePerformUpdate.
            _server.Kill();
            _server.WaitForExit();
            Pass(thread);
            Assert.StartsWith("WebException", Settings.UpdateError.Text);
            Assert.True(Settings.ConsolePerformUpdate);
        }

        [Fact]
        public void ApprovalTakesTheNewestVersionPastTheDelay()
        {
            var thread = Create<AutoDeployVersionApproval>();
            // Release ages past the delay are 9999 s, 5 s and -5 s. Editor 3 is still inside the
            // delay, so Editor 2 is the newest version that may be approved.
            AddSchedule("Editor 1 9999", "Editor 2 5", "Editor 3 -5");
            // This trigger makes every insert into Packages fail, so the approval pass fails with
            // this message.
            Sql("create trigger Full before insert on Packages begin select raise(abort, 'disk full'); end");
            Pass(thread);
            Assert.Contains("disk full", Settings.AutoDeployApprovalError.Text);
            Assert.True(Settings.ConsolePerformAutoDeployApproval);
            Sql("drop trigger Full");
            // With the trigger gone, this pass still adds nothing while AutoDeployApprovalError is
            // set. Only after the error is cleared does the next pass approve.
            Pass(thread);
            Assert.Equal(0, PackageDataManager.Current.GetCountAutoDeploy());
            Settings.AutoDeployApprovalError = Error.Empty;
            Pass(thread);
            PassDue(Create<StartScheduledDeployments>());
            // SuccessCodes '0,7' come from the catalog entry, through approval, into the package
            // step the deployment runs.
            Assert.Equal("Editor 2 0,7", Value("select PackageName || ' ' || SuccessCodes from Deployments join PackageSteps using (PackageDefinitionId)"));
        }

        [Fact]
        public void OutsideEnterpriseAutoDeployFailsTheScheduleAfter15MinutesAndEnterpriseDeploysItOnce()
        {
            AddSchedule("Editor 1 5");
            Pass(Create<AutoDeployVersionApproval>());
            // Under Pro, the due schedule does not deploy and records no error at first.
            License(AALicenseMode.Pro);
            var thread = Create<StartScheduledDeployments>();
            PassDue(thread);
            Assert.Null(Value("select LastError from Schedules"));
            // Back-dates the first schedule package's pending entry to just over 15 minutes ago,
            // so the next due pass records the failure.
            Pending[1.AsRowId<SchedulePackageId>()] = DateTime.Now.AddMinutes(-15.1);
            PassDue(thread);
            Assert.EndsWith("package for Editor 1", Value("select LastError from Schedules"));
            // Moves the trigger far into the future. The Enterprise passes below still deploy the
            // pending package once, and the second pass adds no further deployment.
            Sql("update ScheduleTriggers set StartTime = '2100-01-01'");
            License(AALicenseMode.Enterprise);
            thread = Create<StartScheduledDeployments>();
            Pass(thread);
            Pass(thread);
            Assert.Equal("1", Value("select count(*) from Deployments"));
        }

        // "Name Version S": released the approval delay and S seconds ago
        private void Serve(params string[] packages)
        {
            // "Editor 2 5" becomes a Package element named Editor, version 2, released 5 seconds
            // before the approval delay ends, in sortable format. A negative third field gives a
            // release still inside the delay.
            File.WriteAllText(Folder + "/catalog.xml", "<Library>" + string.Concat(packages.Select(item => item.Split(' ')).Select(item => "<Package Name='{0}' Version='{1}' Released='{2:s}' File='true' SuccessCodes='0,7'/>"
                .FormatWith(item[0], item[1], DateTime.Now - Settings.ApprovalDelay - TimeSpan.FromSeconds(int.Parse(item[2]))))) + "</Library>");
        }

        /// <summary>
        /// Puts the packages into the library. It then adds schedule 1 with a trigger that repeats
        /// every second, for localhost and the library name 'Editor', so approval decides which
        /// version deploys.
        /// </summary>
        private void AddSchedule(params string[] packages)
        {
            Serve(packages);
            Pass(Create<UpdatePackageLibrary>());
            Sql(@"insert into Schedules (ScheduleId) values (1);
            insert into ScheduleTriggers (ScheduleId, Kind, StartTime, Interval) values (1, 'Repeat', '2020-01-01', '00:00:01');
            insert into ScheduleComputers (ScheduleId, Name) values (1, 'localhost');
            insert into SchedulePackages (ScheduleId, LibraryName) values (1, 'Editor')");
        }

        private static void PassDue(StartScheduledDeployments thread)
        {
            // 1100 ms is longer than the one-second interval, so a new run is due when the pass
            // starts.
            System.Threading.Thread.Sleep(1100);
            Pass(thread);
        }
    }
}
