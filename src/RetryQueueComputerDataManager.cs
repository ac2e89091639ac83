/*
 * A single shared reader of retry-queue computers. Every lookup goes through Select, which appends
 * a where clause to one query that also computes IsAlreadyRunning for each row.
 */
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueueComputerDataManager
    {
        private static readonly RetryQueueComputerDataManager _current = new RetryQueueComputerDataManager();

        public static RetryQueueComputerDataManager Current
        {
            get { return _current; }
        }

        public RetryQueueComputer Open(string computerName)
        {
            // The clause uses @1 because @0 in Select is already taken by the finished stage.
            return Select("Name = @1", computerName).FirstOrDefault();
        }

        public IEnumerable<RetryQueueComputer> GetRetryComputers()
        {
            // Returns only computers that have at least one queued package; the clause needs no
            // argument, so null is passed.
            return Select("RetryQueueComputerId in (select RetryQueueComputerId from RetryQueuePackages)", null);
        }

        internal List<RetryQueueComputer> Select(string where, object arg)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // IsAlreadyRunning is true when any retry deployment has a computer of the same
                // name whose stage is not Finished. The where text is concatenated into the SQL,
                // so callers pass fixed clauses and give their values through arg.
                return connection.Query(@"select *, exists (select 1 from Deployments join DeploymentComputers dc using (DeploymentId)
                    where IsRetryDeployment = 1 and c.Name = dc.Name and Stage != @0) as IsAlreadyRunning from RetryQueueComputers c where " + where,
                    RunnerStage.Finished, arg).Select(row => new RetryQueueComputer(row)).ToList();
            }
        }
    }
}
