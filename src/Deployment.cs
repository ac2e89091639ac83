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
    public sealed class DeploymentId : RowId
    {
    }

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
            Created = row.Get<DateTime?>("Created") ?? DateTime.MinValue;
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
                var credentials = Credentials.Open(UserId);
                return credentials == null ? null : credentials.UserName;
            }
        }

        public static IEnumerable<DeploymentId> GetIdsByStatus(DeploymentStatus status)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query("select DeploymentId from Deployments where Status = @0 order by DeploymentId", status).Select(row => row.Get<DeploymentId>("DeploymentId")).ToList();
            }
        }

        /// <summary>
        /// Null when there is no such deployment.
        /// </summary>
        public static Deployment Open(DeploymentId id)
        {
            return OpenAll("select * from Deployments where DeploymentId = @0", id).FirstOrDefault();
        }

        public static IEnumerable<Deployment> OpenAllForPackage(PackageId packageId)
        {
            return OpenAll("select * from Deployments where PackageId = @0", packageId);
        }

        public static IEnumerable<TargetComputer> GetDeploymentComputers(Schedule schedule, IEnumerable<TargetComputer> computers)
        {
            throw new NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command");
        }

        public static Deployment Create(Schedule schedule, PackageId packageId, IEnumerable<TargetComputer> computers)
        {
            throw new NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command");
        }

        public void Save()
        {
            throw new NotImplementedException("Schedules: start scheduled deployments when a trigger is due, and the StartSchedule command");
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
                connection.Execute("update Deployments set Status = @1, Finished = coalesce(Finished, @2), Modified = @2 where DeploymentId = @0", Id, DeploymentStatus.Finished, DateTime.Now);
                connection.Execute("update DeploymentComputers set Stage = @1, Error = @2 where DeploymentId = @0 and Stage != @1", Id, RunnerStage.Finished, Error.Create(new AbortedException(string.Empty)));
                transaction.Commit();
            }
        }

        public IEnumerable<string> GetComputerNames()
        {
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
