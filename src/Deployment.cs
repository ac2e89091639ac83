/*
 * Loads, creates and stores deployments and their computers in the application database. Create
 * builds a deployment in memory from a schedule, a package and a list of computers, and Save
 * writes it once. Save also clones the package definition and its steps, so later edits to the
 * source rows do not change the copy. Loading goes through OpenAll, which maps each Deployments
 * row through the private row constructor. Abort and GetIdsByStatus work on stored rows by id
 * only, and OpenComputers hands the per-computer rows over to DeploymentComputer. Every method
 * opens its own connection from DatabaseManager.Current and closes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuabeNix.Authentication;
using QuabeNix.Data;
using QuabeNix.Remote;
using QuabeNix.Remote.Agent;
using QuabeNix.ZALVOTODeploy.Packages;
using QuabeNix.ZALVOTODeploy.Reports;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Typed id for a Deployments row. It adds nothing to RowId, but as a separate type it keeps
    /// deployment ids apart from other row ids.
    /// </summary>
    public sealed class DeploymentId : RowId
    {
    }

    /// <summary>
    /// Values written to Deployments.Status. Save writes Pending, Abort writes Finished, and
    /// GetIdsByStatus filters on them.
    /// </summary>
    public enum DeploymentStatus
    {
        Pending,
        Running,
        Aborting,
        Finished
    }

    /// <summary>
    /// A stored deployment: a row of Deployments with its computers. It keeps its own copy of the
    /// package's definition (PackageDefinitionId), taken when it was created.
    /// </summary>
    public sealed class Deployment
    {
        /// <summary>
        /// Create fills this list and Save writes it. A deployment loaded through the row
        /// constructor starts with an empty list, because that constructor reads no
        /// DeploymentComputers.
        /// </summary>
        private readonly List<TargetComputer> _targets = new List<TargetComputer>();

        private Deployment(DataRow row)
        {
            Id = row.Get<DeploymentId>("DeploymentId");
            PackageId = row.Get<PackageId>("PackageId");
            PackageDefinitionId = row.Get<PackageDefinitionId>("PackageDefinitionId");
            PackageName = row.Get<string>("PackageName");
            PackagePath = row.Get<string>("PackagePath");
            ScheduleId = row.Get<ScheduleId>("ScheduleId");
            UserId = row.Get<UserId>("UserId");
            RunAs = row.Get<RunAsMode?>("RunAs");
            SendNotify = row.Get<DetailReportDefinitionId>("SendNotify");
            IsRetryDeployment = row.Get<bool>("IsRetryDeployment");
            // A null Created column becomes DateTime.MinValue, so callers never see a null
            // creation time.
            Created = row.Get<DateTime?>("Created") ?? DateTime.MinValue;
        }

        /// <summary>
        /// Used only by Create, which sets the package fields and ScheduleId. Id stays unset until
        /// Save.
        /// </summary>
        private Deployment()
        {
        }

        public DeploymentId Id { get; private set; }

        public PackageId PackageId { get; private set; }

        public PackageDefinitionId PackageDefinitionId { get; private set; }

        public string PackageName { get; private set; }

        public string PackagePath { get; private set; }

        public ScheduleId ScheduleId { get; private set; }

        public UserId UserId { get; private set; }

        public RunAsMode? RunAs { get; private set; }

        /// <summary>
        /// The notification report to send when the deployment finishes; null for none.
        /// </summary>
        public DetailReportDefinitionId SendNotify { get; private set; }

        public bool IsRetryDeployment { get; private set; }

        public DateTime Created { get; private set; }

        /// <summary>
        /// Returns the live list, so computers added here before Save are written with the
        /// deployment.
        /// </summary>
        public List<TargetComputer> Targets
        {
            get { return _targets; }
        }

        /// <summary>
        /// The name of the deployment's credentials; null when it uses the default ones.
        /// </summary>
        public string UserName
        {
            get
            {
                // Looks the credentials up on every read, so the name follows later changes to the
                // stored credentials.
                var credentials = Credentials.Open(UserId);
                return credentials == null ? null : credentials.UserName;
            }
        }

        public static IEnumerable<DeploymentId> GetIdsByStatus(DeploymentStatus status)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Ids come back in ascending order. The list is materialized with ToList before
                // the connection is disposed.
                return connection.Query("select DeploymentId from Deployments where Status = @0 order by DeploymentId", status).Select(row => row.Get<DeploymentId>("DeploymentId")).ToList();
            }
        }

        /// <summary>
        /// Null when there is no such deployment.
        /// </summary>
        public static Deployment Open(DeploymentId id)
        {
            // For an unknown id OpenAll returns an empty list, so FirstOrDefault gives null.
            return OpenAll("select * from Deployments where DeploymentId = @0", id).FirstOrDefault();
        }

        public static IEnumerable<Deployment> OpenAllForPackage(PackageId packageId)
        {
            return OpenAll("select * from Deployments where PackageId = @0", packageId);
        }

        /// <summary>
        /// The schedule's computers; when computers are given, only those that are among them.
        /// </summary>
        public static IEnumerable<TargetComputer> GetDeploymentComputers(Schedule schedule, IEnumerable<TargetComputer> computers)
        {
            // Each key of the schedule's computer map becomes a TargetComputer.
            var targets = ScheduleComputer.OpenAll(schedule.Id, null).Keys.Select(item => new TargetComputer(item));
            // Intersect keeps the schedule's order, drops duplicates and compares through
            // TargetComputer's equality. For example, schedule computers A, B, C with given
            // computers C, A, D give A, C.
            return (computers == null ? targets : targets.Intersect(computers)).ToList();
        }

        public static Deployment Create(Schedule schedule, PackageId packageId, IEnumerable<TargetComputer> computers)
        {
            var package = Package.Open(packageId);
            // Takes the package's current definition id, name and path now. Save later replaces
            // PackageDefinitionId with the id of a cloned definition.
            var deployment = new Deployment { PackageId = packageId, PackageDefinitionId = package.PackageDefinitionId, PackageName = package.Name, PackagePath = package.Path, ScheduleId = schedule.Id };
            // AddRange copies the sequence at once, so a lazy query is evaluated here. A null
            // sequence is rejected by AddRange.
            deployment._targets.AddRange(computers);
            return deployment;
        }

        /// <summary>
        /// Stores a new deployment as pending, with its own copy of the package's definition.
        /// </summary>
        public void Save()
        {
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                // First step of the clone: a new PackageDefinitions row copied from the current
                // one. It must come first because the step copy needs the new row's generated id.
                connection.Execute("insert into PackageDefinitions (Timeout, CopyMode, ScanAfterDeployment, InventoryScanProfileId) select Timeout, CopyMode, ScanAfterDeployment, InventoryScanProfileId from PackageDefinitions where PackageDefinitionId = @0", PackageDefinitionId);
                // GetLastInsertLong is read straight after each insert, before another insert on
                // this connection replaces the value.
                var definitionId = ((int) connection.GetLastInsertLong()).AsRowId<PackageDefinitionId>();
                // Copies every step of the old definition onto the new one, keeping their
                // positions. @0 is the old definition id and @1 the new one.
                connection.Execute("insert into PackageSteps (PackageDefinitionId, Position, Type, Title, IsEnabled, File, Parameters, SuccessCodes, NestedPackageId) select @1, Position, Type, Title, IsEnabled, File, Parameters, SuccessCodes, NestedPackageId from PackageSteps where PackageDefinitionId = @0", PackageDefinitionId, definitionId);
                // Switched only after both copies, because the two queries above still needed the
                // old id.
                PackageDefinitionId = definitionId;
                Created = DateTime.Now;
                // Every new deployment starts as Pending and points at the cloned definition.
                connection.Insert("Deployments", "PackageId, PackageDefinitionId, PackageName, PackagePath, ScheduleId, Status, Created", PackageId, PackageDefinitionId, PackageName, PackagePath, ScheduleId, DeploymentStatus.Pending, Created);
                Id = ((int) connection.GetLastInsertLong()).AsRowId<DeploymentId>();
                foreach (var target in _targets)
                {
                    connection.Insert("DeploymentComputers", "DeploymentId, Name", Id, target.Name);
                    // Each computer row's id is published as soon as it is inserted, inside the
                    // open transaction.
                    DeploymentComputer.Inserted.Publish(((int) connection.GetLastInsertLong()).AsRowId<DeploymentComputerId>());
                }
                // Without this commit, the cloned definition, the deployment and its computers are
                // all discarded together.
                transaction.Commit();
            }
        }

        /// <summary>
        /// Ends a stored deployment that no RunningDeployment runs: it is Finished now, and its
        /// unfinished computers are finished with an abort error.
        /// </summary>
        public void Abort()
        {
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                // coalesce keeps a Finished time that is already set, while Modified always
                // becomes now. For example, a row already finished yesterday keeps yesterday as
                // its Finished time.
                connection.Execute("update Deployments set Status = @1, Finished = coalesce(Finished, @2), Modified = @2 where DeploymentId = @0", Id, DeploymentStatus.Finished, DateTime.Now);
                // Only computers not yet at Finished get the stage and the abort error. Computers
                // that already finished keep their own Error, so earlier successes stay successes.
                connection.Execute("update DeploymentComputers set Stage = @1, Error = @2 where DeploymentId = @0 and Stage != @1", Id, RunnerStage.Finished, Error.Create(new AbortedException(string.Empty)));
                transaction.Commit();
            }
        }

        public IEnumerable<string> GetComputerNames()
        {
            // The names follow DeploymentComputer.OpenAll's order, by DeploymentComputerId, and
            // are materialized into a list.
            return OpenComputers().Select(item => item.Name).ToList();
        }

        public IEnumerable<DeploymentComputer> OpenComputers()
        {
            return DeploymentComputer.OpenAll(Id);
        }

        private static List<Deployment> OpenAll(string sql, params object[] args)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query(sql, args).Select(row => new Deployment(row)).ToList();
            }
        }
    }
}
