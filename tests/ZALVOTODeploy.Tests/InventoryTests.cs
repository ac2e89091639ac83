/*
 * Tests for the link to an inventory installation found through a registry key under HKLM,
 * covering Wake-on-LAN waits and heartbeat-scheduled deployments that lead to scan and refresh
 * requests. The constructor loads stub inventory tables and sets an Enterprise license. Register
 * writes the key and runs one ZALVOTOSiblingThread pass so the installation is picked up. Dispose
 * deletes the key and refreshes the cached installation so that each test starts unregistered. The
 * version and mode in the test data decide which requests are expected.
 */
using System;
using System.IO;
using Microsoft.Win32;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy.Integration;
using Xunit;
using static QuabeNix.ZALVOTODeploy.Tests.DeploymentTests;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class InventoryTests : TestSupport
    {
        public InventoryTests()
        {
            // The path is relative to the test output folder, five levels up, to the stubs folder.
            Sql(File.ReadAllText("../../../../../stubs/Inventory.sql"));
            License(AALicenseMode.Enterprise);
        }

        public override void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ZALVOTOInventoryInstallation.KeyName);
            ZALVOTOInventoryInstallation.Current.Refresh();
            base.Dispose();
        }

        [Theory]
        [InlineData("3.1.0.2004", 3, "1 1 1")]
        [InlineData("3.1.0.2003", 3, "0 0 1")]
        [InlineData("3.1.0.2004", 300, "1 0 0")]
        public void WakeEndsOnTimeoutOrAbort(string version, int wait, string expected)
        {
            Register(version);
            WriteSetting(OfflineSettings.TryWolSetting, true);
            WriteSetting(DeploymentSettings.WaitForWakeOnlineSetting, TimeSpan.FromSeconds(wait));
            // The name under the reserved .invalid domain cannot resolve, so that target reaches
            // the Offline stage while localhost does not.
            Queue(Package("true"), "localhost", "no.invalid");
            var wol = Create<WolThread>();
            var waiting = false;
            // Once a computer is Offline, each later callback passes the wake thread; with wait
            // 300 it also finishes every computer, aborting the wait, while with wait 3 the update
            // matches nothing and the wait times out.
            RunAll(() =>
            {
                if (waiting)
                {
                    Pass(wol);
                    Sql("update DeploymentComputers set Stage = 'Finished' where @0 > 3", wait);
                }
                waiting |= Value("select max(Stage = 'Offline') from DeploymentComputers") == "1";
            });
            // An aborted wake is handed back here, so that no later test's deployment is written from it.
            WaitFor(() => { Pass(wol); Pass(DeploymentRun.Current); return WolThread.GetPendingAndRunning().Count == 0; });
            // For example "1 1 1" means one wake request, an end more than 3 seconds after the
            // start, and an error starting with "Off"; version 2003 sends no request, and the
            // aborted wait neither times out nor ends in error.
            Assert.Equal(expected, Value(@"select printf('%d %d %d', (select count(*) from WakeRequests), Ended > datetime(Started, '+3 seconds'),
                Error like 'Off%') from DeploymentComputers where Name like 'no%'"));
        }

        [Theory]
        [InlineData("7.0.0.0", "Enterprise", "127.0.0.1,localhost")]
        [InlineData("6.9.9.9", "Enterprise", null)]
        [InlineData("7.0.0.0", "Pro", null)]
        public void TargetsComingOnlineAreDeployedScannedAndRefreshed(string version, string mode, string sent)
        {
            Register(version, mode);
            var refresh = Create<NotifyRefreshDeploymentsThread>();
            Invoke(refresh, "GetQueued");
            Package("true");
            Sql(@"update PackageDefinitions set ScanAfterDeployment = 1, InventoryScanProfileId = 4; insert into Schedules default values;
                insert into ScheduleTriggers values (1, 1, 'Heartbeat', null, null); insert into SchedulePackages (ScheduleId, PackageId) values (1, 1);
                insert into ScheduleComputers (ScheduleId, Name) values (1, 'localhost'), (1, '127.0.0.1')");
            Online("127.0.0.1");
            var heartbeat = Create<StartHeartbeatScheduledDeployments>();
            Online("localhost");
            Pass(heartbeat);
            // Refreshing LastOnline for every computer must not start a second deployment.
            Sql("update Computers set LastOnline = @0", DateTime.Now);
            Pass(heartbeat);
            Assert.Equal("localhost", Value("select group_concat(Name) from DeploymentComputers"));
            Online("127.0.0.1");
            Online("localhost");
            // With the Computers table renamed, this pass cannot read it; once restored, the next
            // pass deploys both targets that came online.
            Sql("alter table Computers rename to Gone");
            Pass(heartbeat);
            Sql("alter table Gone rename to Computers");
            Pass(heartbeat);
            RunAll();
            Pass(Create<DeploymentScan>());
            Pass(refresh);
            Assert.Equal("127.0.0.1 4,localhost 4,localhost 4", Value("select group_concat(HostName || ' ' || ScanProfileId) from (select * from ScanRequests order by 2)"));
            Assert.Equal(sent, Value("select group_concat(HostName) from (select * from RefreshRequests order by 2)"));
        }

        private void Register(string version, string mode = "Pro")
        {
            var key = Registry.LocalMachine.CreateSubKey(ZALVOTOInventoryInstallation.KeyName);
            key.SetValue("Database", Path.Combine(Folder, "Database.db"));
            key.SetValue("Version", version);
            key.SetValue("Mode", mode);
            key.Close();
            Pass(Create<ZALVOTOSiblingThread>());
        }

        private void Online(string name)
        {
            // Both remaining columns of Computers get the current time.
            Sql("insert or replace into Computers values (@0, @1, @1)", name, DateTime.Now);
        }
    }
}
