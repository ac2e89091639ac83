using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuabeNix.License;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class DeploymentTests : TestSupport
    {
        private static readonly string Host = Environment.MachineName;

        /// <summary>
        /// A package whose install steps run /bin/sh with the given scripts; returns its definition id.
        /// </summary>
        internal static int Package(params string[] scripts)
        {
            Sql("insert into PackageDefinitions default values");
            var definition = int.Parse(Value("select max(PackageDefinitionId) from PackageDefinitions"));
            for (var index = 0; index < scripts.Length; index++)
            {
                Sql("insert into PackageSteps (PackageDefinitionId, Position, Title, File, Parameters) values (@0, @1, @2, '/bin/sh', @3)", definition, index, "Step " + index, "-c \"" + scripts[index] + "\"");
            }
            Sql("insert into Packages (Name, Path, PackageDefinitionId) values ('Test', 'Tests\\Test', @0)", definition);
            return definition;
        }

        /// <summary>
        /// A pending deployment of the definition to the computers, as the console writes it.
        /// </summary>
        internal static int Queue(int definition, params string[] computers)
        {
            Sql("insert into Deployments (PackageId, PackageDefinitionId, PackageName, PackagePath, Created) select PackageId, @0, Name, Path, @1 from Packages where PackageDefinitionId = @0", definition, DateTime.Now);
            var deployment = int.Parse(Value("select max(DeploymentId) from Deployments"));
            computers.ToList().ForEach(name => Sql("insert into DeploymentComputers (DeploymentId, Name) values (@0, @1)", deployment, name));
            return deployment;
        }

        /// <summary>
        /// DeploymentStart's pass, then DeploymentRun's until no deployment is pending or running.
        /// </summary>
        internal static void RunAll(Action eachPass = null)
        {
            Pass(Create<DeploymentStart>());
            WaitFor(() =>
            {
                Pass(DeploymentRun.Current);
                (eachPass ?? (() => { }))();
                return Value("select count(*) from Deployments where Status in ('Pending', 'Running')") == "0";
            }, 60);
        }

        private static string Computer(int deployment, string name, string column)
        {
            return Value("select " + column + " from DeploymentComputers where DeploymentId = @0 and Name = @1", deployment, name);
        }

        [Fact]
        public void PendingDeploymentRunsToFinished()
        {
            var good = Queue(Package("echo hello"), "localhost", Host, "no-such-host.invalid");
            var bad = Queue(Package("exit 3"), "localhost");
            RunAll();
            Assert.NotNull(Value("select Finished from Deployments where DeploymentId = @0", good));
            Assert.Equal("Finished", Value("select Status from Deployments where DeploymentId = @0", good));
            foreach (var name in new[] { "localhost", Host })
            {
                Assert.Equal("Finished", Computer(good, name, "Stage"));
                Assert.Null(Computer(good, name, "Error"));
            }
            var step = Rows("select s.* from DeploymentComputerSteps s join DeploymentComputers c using (DeploymentComputerId) where c.DeploymentId = @0 and c.Name = 'localhost'", good).Single();
            Assert.Equal(0L, step["ReturnCode"]);
            Assert.Equal("hello", step["Note"]);
            Assert.StartsWith("OfflinePolicyException", Computer(good, "no-such-host.invalid", "Error"));
            Assert.Contains("returned 3", Computer(bad, "localhost", "Error"));
            Assert.Equal("3", Value("select ReturnCode from DeploymentComputerSteps"+ " where IsFailed = 1"));
        }

        [Fact]
        public void LongOutputGoesToAFileThatCleanupRemovesWithItsRow()
        {
            WriteSetting(DeploymentSettings.CleanupDaysSetting, 1);
            var deployment = Queue(Package("echo one; echo two"), "localhost");
            RunAll();
            var file = Path.Combine(DeploymentComputerStepDataManager.Current.OutputFolder, Value("select OutputFile from DeploymentComputerSteps"));
            Assert.Equal("one\ntwo\n", File.ReadAllText(file));
            Sql("update Deployments set Finished = @1 where DeploymentId = @0", deployment, DateTime.Now.AddDays(-2));
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(-2));
            Pass(Create<DeploymentCleanup>());
            Assert.False(File.Exists(file));
            Assert.Equal("0", Value("select count(*) from DeploymentComputerSteps"));
        }

        [Fact]
        public void MissingDefinitionAbortsAndDeletedRowAbortsItsComputers()
        {
            var missing = Queue(Package("echo hello"), "localhost");
            Sql("delete from PackageDefinitions");
            Pass(Create<DeploymentStart>());
            Assert.Equal("Finished", Value("select Status from Deployments where DeploymentId = @0", missing));
            Assert.StartsWith("AbortedException", Computer(missing, "localhost", "Error"));

            var deleted = Queue(Package("sleep 30"), "localhost");
            Pass(Create<DeploymentStart>());
            Pass(DeploymentRun.Current);
            Sql("delete from Deployments where DeploymentId = @0", deleted);
            WaitFor(() =>
            {
                Pass(DeploymentRun.Current);
                return Field("_runningComputers") == 0;
            });
        }

        [Fact]
        public void StartAbortsDeploymentsLeftRunning()
        {
            var deployment = Queue(Package("echo hello"), "localhost", Host);
            Sql("update Deployments set Status = 'Running', Started = @0", DateTime.Now);
            Sql("update DeploymentComputers set Stage = 'Running' where Name = 'localhost'");
            typeof(Server).GetMethod("AbortUnfinishedDeployments", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Assert.Equal("Finished", Value("select Status from Deployments where DeploymentId = @0", deployment));
            Assert.Equal("0", Value("select count(*) from DeploymentComputers where Stage != 'Finished'"));
        }

        [Fact]
        public void CleanupThreadsAndStats()
        {
            Sql("insert into DeploymentComputers (DeploymentId, Name) values (99, 'orphan')");
            Pass(Create<DatabaseCleanupThread>());
            Assert.Equal("0", Value("select count(*) from DeploymentComputers"));

            RunAll();
            Queue(Package("echo hello"), "localhost");
            RunAll();
            Pass(Create<UpdateStats>());
            Assert.Equal("1,0,0", Value("select Data from Stats where Kind = 'PT'"));
            Assert.EndsWith(",1", Value("select Data from Stats where Kind = 'OS'"));
        }

        [Fact]
        public void ThreadLimitsAndOneComputerPerTarget()
        {
            License(AALicenseMode.Pro);
            WriteSetting(PerformanceSettings.MaxServerThreadsSetting, 2);
            WriteSetting(PerformanceSettings.MaxDeploymentThreadsSetting, 1);
            var definition = Package("sleep 1");
            Queue(definition, "localhost", Host);
            Queue(definition, "localhost", "127.0.0.1");
            var most = 0;
            RunAll(() => most = Math.Max(most, Field("_runningComputers")));
            Assert.Equal(2, most);
            var localhost = Rows("select s.Started, s.Finished from DeploymentComputerSteps s join DeploymentComputers c using (DeploymentComputerId) where c.Name = 'localhost' order by s.Started");
            Assert.True((DateTime) localhost[1]["Started"] >= (DateTime) localhost[0]["Finished"]);
        }

        [Fact]
        public void TargetFiltersIncludeAndExclude()
        {
            License(AALicenseMode.Pro);
            Sql("insert into TargetFilters (IsInclude, Pattern) values (1, 'LOCAL*'), (1, @0), (0, '127.0.0.*')", Host);
            var deployment = Queue(Package("echo hello"), "localhost", Host, "127.0.0.1");
            RunAll();
            Assert.Null(Computer(deployment, Host, "Error"));
            Assert.StartsWith("TargetExcludedException", Computer(deployment, "localhost", "Error"));
            Assert.StartsWith("TargetExcludedException", Computer(deployment, "127.0.0.1", "Error"));
        }

        [Fact]
        public void ComputerPastTwiceTheTimeoutIsHardAborted()
        {
            var deployment = Queue(Package("sleep 5"), "localhost");
            Sql("update PackageDefinitions set Timeout = 0");
            RunAll();
            Assert.Contains("locked up", Computer(deployment, "localhost", "Error"));
        }

        [Fact]
        public void FinishedWrittenFromOutsideAbortsTheComputers()
        {
            var marker = Path.Combine(Folder, "ran");
            var deployment = Queue(Package("sleep 30"), "localhost");
            Queue(Package("touch " + marker), "localhost");
            Pass(Create<DeploymentStart>());
            Pass(DeploymentRun.Current);
            Sql("update Deployments set Status = 'Finished'");
            WaitFor(() =>
            {
                Pass(DeploymentRun.Current);
                return Field("_runningComputers") == 0 && Field("_deployments") == 0;
            });
            Assert.Null(Computer(deployment, "localhost", "Ended"));
            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void AWakeEndedBeforeDeploymentRunSawItDoesNotHoldTheTarget()
        {
            License(AALicenseMode.Pro);
            WriteSetting(OfflineSettings.TryWolSetting, true);
            var name = Guid.NewGuid() + ".invalid";
            var deployment = Queue(Package("echo hello"), name);
            Pass(Create<DeploymentStart>());
            Pass(DeploymentRun.Current);
            WaitFor(() => WolThread.GetPendingAndRunning().ContainsKey(new TargetComputer(name)));
            Pass(Create<WolThread>());
            RunAll();
            Assert.StartsWith("OfflinePolicyException", Computer(deployment, name, "Error"));
        }

        [Fact]
        public void FreeModeRunsOnlyTheFirstInstallStep()
        {
            var definition = Package("echo one", "echo two");
            Queue(definition, "localhost");
            RunAll();
            Assert.Equal("1", Value("select count(*) from DeploymentComputerSteps"));
            License(AALicenseMode.Pro);
            Queue(definition, "localhost");
            RunAll();
            Assert.Equal("3", Value("select count(*) from DeploymentComputerSteps"));
        }

        private static int Field(string name)
        {
            var value = typeof(DeploymentRun).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(DeploymentRun.Current);
            return (int) value.GetType().GetProperty("Count").GetValue(value);
        }
    }
}
