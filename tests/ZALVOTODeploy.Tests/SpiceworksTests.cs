/*
 * Tests the cache thread end to end against a Python script that serves group data from a JSON
 * file in the test's folder. Each test starts the script on a port the system picks and points the
 * shared static settings at it. It then drives the thread one pass at a time through
 * TestSupport.Pass, so CanExecute decides whether each Execute runs. Quiet backdates the thread's
 * private _lastChange field so the wait before a sync has passed without sleeping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using QuabeNix.ZALVOTODeploy.Integration;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    /// <summary>
    /// SpiceworksCacheThread against the stand-in server (stubs/SpiceworksServer.py) on a free port.
    /// </summary>
    public class SpiceworksTests : TestSupport
    {
        /// <summary>
        /// This field is static and shared by every test, and the assembly's disabled
        /// parallelization keeps the tests from interleaving; the constructor rewrites the
        /// connection fields for each test.
        /// </summary>
        private static readonly SpiceworksSettings Settings = SpiceworksSettings.Current;
        private readonly Process _server;
        private readonly SpiceworksCacheThread _thread;

        public SpiceworksTests()
        {
            _thread = Create<SpiceworksCacheThread>();
            Serve("{'id': 1, 'name': 'Servers', 'computers': ['SRV1', 'SRV2']}, {'id': 2, 'name': 'Desks', 'computers': ['PC1', 'PC2', 'PC3']}, {'id': 3, 'name': 'Empty', 'computers': []}");
            // The first of the six '..' steps drops the assembly file name itself, and the rest
            // climb to the folder that holds stubs.
            var stub = Path.GetFullPath(new Uri(GetType().Assembly.CodeBase).LocalPath + "/../../../../../../stubs/SpiceworksServer.py");
            _server = Process.Start(new ProcessStartInfo("python3", "{0} 0 {1}/data.json".FormatWith(stub, Folder)) { UseShellExecute = false, RedirectStandardOutput = true });
            Settings.HostName = "127.0.0.1";
            // Port 0 lets the script bind any free port, and the text after the first colon of its
            // first output line is parsed, so a line 'port:54321' gives 54321.
            Settings.Port = int.Parse(_server.StandardOutput.ReadLine().Split(':')[1]);
            Settings.UserName = "admin";
            Settings.Password = "secret";
            Settings.IsEnabled = true;
        }

        public override void Dispose()
        {
            _server.Kill();
            base.Dispose();
        }

        [Fact]
        public void SyncFillsTheCacheAfterTheQuietPeriod()
        {
            Pass(_thread);
            // The first pass must not sync yet, because the quiet period has not passed.
            Assert.Null(Settings.LastSync);
            Quiet(31);
            Pass(_thread);
            // The served data gives three groups and 2 + 3 + 0 computers.
            Assert.Equal(3, Settings.SyncedGroups);
            Assert.Equal(5, Settings.SyncedComputers);
            Assert.NotNull(Settings.LastSync);
            Assert.True(Settings.SyncError.IsEmpty);
            Assert.Equal("True,True,3,5", Value("select Data from Stats where Kind = 'SC' order by StatsId desc"));
        }

        [Fact]
        public void AWrongPasswordIsRecordedAndAManualSyncRunsWhileDisabled()
        {
            Settings.Password = "wrong";
            Quiet(31);
            Pass(_thread);
            Assert.Contains("(401) Unauthorized", Settings.SyncError.Text);
            Assert.NotNull(Settings.SyncErrorTime);
            // Right after the failure CanExecute is false, because the interval now counts from
            // SyncErrorTime.
            Assert.False(CanExecute());

            Settings.Password = "secret";
            Settings.IsEnabled = false;
            // A manual request runs even with IsEnabled false, and a successful sync clears the
            // recorded error time.
            Settings.DoManualSync = true;
            Pass(_thread);
            Assert.Equal(5, Settings.SyncedComputers);
            Assert.Null(Settings.SyncErrorTime);
        }

        [Fact]
        public void AGroupRequestRefreshesOnlyThatGroup()
        {
            Settings.DoManualSync = true;
            Pass(_thread);
            // Group 1 now lists SRV3 in place of SRV2, and groups 2 and 3 are gone from the file.
            Serve("{'id': 1, 'name': 'Servers', 'computers': ['SRV1', 'SRV3']}");
            Settings.RequestGroupSync = "1";
            Pass(_thread);
            var computers = Rows("select CollectionId, Name from SpiceworksComputers order by Name").Select(row => row[0] + " " + row[1]);
            // Group 2's computers remain although the file no longer lists them, so only group 1
            // was replaced.
            Assert.Equal(new[] { "2 PC1", "2 PC2", "2 PC3", "1 SRV1", "1 SRV3" }, computers);
        }

        [Fact]
        public void TheIntervalCountsFromTheLaterOfSuccessAndError()
        {
            Quiet(31);
            Settings.LastSync = DateTime.Now.AddHours(-2);
            Settings.SyncErrorTime = DateTime.Now.AddMinutes(-10);
            // The last success was two hours ago, but an error ten minutes ago blocks the sync
            // while one 90 minutes ago allows it. So the interval runs from the error and lies
            // between those two spans.
            Assert.False(CanExecute());
            Settings.SyncErrorTime = DateTime.Now.AddMinutes(-90);
            Assert.True(CanExecute());
            // A zero interval blocks the scheduled sync entirely.
            Settings.SyncInterval = TimeSpan.Zero;
            Assert.False(CanExecute());
        }

        private bool CanExecute()
        {
            return (bool) Invoke(_thread, "CanExecute");
        }

        private void Serve(string groups)
        {
            // The data is written with single quotes and converted to the double quotes JSON
            // needs. The user and password must match the settings, which is how the
            // wrong-password test gets a 401.
            File.WriteAllText(Folder + "/data.json", ("{'user': 'admin', 'password': 'secret', 'groups': [" + groups + "]}").Replace('\'', '"'));
        }

        private void Quiet(int seconds)
        {
            // The field is private, so reflection sets it directly.
            typeof(SpiceworksCacheThread).GetField("_lastChange", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_thread, DateTime.Now.AddSeconds(-seconds));
        }
    }
}
