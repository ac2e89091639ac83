/*
 * Tests the retry queue. Computers that miss a deployment are queued with its package. The
 * RetryQueue thread starts retry deployments for computers that answer, and entries are dropped on
 * success, on expiry or on a second failure. Deploy inserts deployment rows directly and Queue
 * enqueues through RetryQueuePackage.Enqueue. RunDeployments drives DeploymentStart and
 * DeploymentRun until every deployment is Finished. The name "off.invalid" never resolves, so it
 * stays unreachable.
 */
using System;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy.Packages;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class RetryQueueTests : TestSupport
    {
        [Fact]
        public void AnOfflineTargetIsQueuedUntilThePackageWorks()
        {
            Deploy(5, "localhost", "off.invalid");
            RunDeployments();
            // Only the unreachable computer is queued, with package 5.
            Assert.Equal("off.invalid5", Queued());

            // The computer answers again, under a name that differs only in case.
            Sql("update RetryQueueComputers set Name = 'LOCALHOST'");
            Deploy(5, "localhost");
            RunDeployments();
            // A successful deployment of the same package clears the queued computer, and the name
            // match ignores case.
            Assert.Null(Queued());
        }

        [Fact]
        public void TheThreadRetriesReachableComputersOneAtATime()
        {
            License(AALicenseMode.Enterprise);
            Queue("localhost", 5);
            Queue("localhost", 6);
            Queue("off.invalid", 5);
            var queue = Create<RetryQueue>();
            Pass(queue);
            // One pass starts a single retry, although localhost has two packages queued. The
            // unreachable computer still gets a LastTry time.
            WaitFor(() => Retries() == "1");
            Assert.NotNull(LastTry("off.invalid"));
            var lastTry = LastTry("localhost");
            Pass(queue);
            // A second pass leaves localhost alone while its retry is in progress.
            Assert.Equal(lastTry, LastTry("localhost"));

            RunDeployments();
            // Finishing the deployments adds a second retry for localhost's other package without
            // another RetryQueue pass. Only the unreachable entry remains.
            Assert.Equal("2", Retries());
            Assert.Equal("off.invalid5", Queued());
        }

        [Fact]
        public void TheSmallerThreadLimitQueuesTheRest()
        {
            License(AALicenseMode.Enterprise);
            // With a limit of one thread, one pass tries only one of the two queued computers.
            WriteSetting(PerformanceSettings.MaxDeploymentThreadsSetting, 1);
            Queue("localhost", 5);
            Queue("127.0.0.1", 5);
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                // The first try can't finish while this holds the database.
                Pass(Create<RetryQueue>());
                Assert.Equal("1", Value("select count(*) from RetryQueueComputers where LastTry is not null"));
                transaction.Commit();
            }
            WaitFor(() => Retries() == "2");
        }

        [Fact]
        public void AnExpiredPackageIsRemoved()
        {
            Queue("a", 5);
            Queue("a", 6);
            // Package 5 was queued eight days ago, so the pass drops it and keeps package 6.
            Sql("update RetryQueuePackages set Created = @0 where PackageId = 5", DateTime.Now.AddDays(-8));
            Pass(Create<RetryQueue>());
            Assert.Equal("a6", Queued());
        }

        [Fact]
        public void AnotherFailureDropsThePackageAndTriesTheNextOne()
        {
            Queue("localhost", 5);
            Queue("localhost", 6);
            // Every package here uses definition 1, so this failing step makes each deployment
            // fail.
            Sql("insert into PackageSteps (PackageDefinitionId, Position, File) values (1, 1, '/bin/false')");
            Deploy(5, "localhost");
            RunDeployments();
            Assert.Null(Queued());
            // Package 5 fails again, so it is dropped and package 6 is tried, which fails and is
            // dropped too. The queue ends empty with one retry deployment.
            Assert.Equal("6", Value("select group_concat(PackageId) from Deployments where IsRetryDeployment = 1"));
            Assert.NotNull(LastTry("localhost"));
        }

        private static void Deploy(int package, params string[] names)
        {
            Sql("insert or ignore into PackageDefinitions (PackageDefinitionId) values (1)");
            // With no computers the row is inserted as Finished, which Queue uses as the
            // deployment it enqueues.
            Sql("insert into Deployments (PackageId, PackageDefinitionId, Status) values (@0, 1, @1)", package, names.Any() ? "Pending" : "Finished");
            names.ForEach(name => Sql("insert into DeploymentComputers (DeploymentId, Name) values ((select max(DeploymentId) from Deployments), @0)", name));
        }

        private static void Queue(string name, int package)
        {
            var id = package.AsRowId<PackageId>();
            Deploy(package);
            RetryQueuePackage.Enqueue(Deployment.OpenAllForPackage(id).Last(), name, id);
        }

        private static void RunDeployments()
        {
            var start = Create<DeploymentStart>();
            // Alternates a start pass and a run pass until no deployment is unfinished, with 60
            // passed to WaitFor as its limit.
            WaitFor(() => { Pass(start); Pass(DeploymentRun.Current); return Value("select 1 from Deployments where Status != 'Finished'") == null; }, 60);
        }

        private static string Queued()
        {
            // Gives, for example, "off.invalid5" for one queued entry. It is null when the queue
            // is empty.
            return Value("select group_concat(Name || PackageId) from RetryQueuePackages join RetryQueueComputers using (RetryQueueComputerId)");
        }

        private static string Retries()
        {
            return Value("select count(*) from Deployments where IsRetryDeployment = 1");
        }

        private static string LastTry(string name)
        {
            return Value("select LastTry || '' from RetryQueueComputers where Name = @0", name);
        }
    }
}
