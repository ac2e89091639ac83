/*
 * Owns the process-wide publisher for updated deployment computers. It also keeps a table of each
 * computer's last reported operating system and counts computers per system from it. UpdateOsStats
 * writes rows keyed by lower-cased computer name, and GetOsStats groups those rows.
 */
using System.Collections.Generic;
using System.Data;
using QuabeNix.Data;
using QuabeNix.Remote.Agent;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class DeploymentComputerDataManager
    {
        private static readonly DeploymentComputerDataManager _current = new DeploymentComputerDataManager();
        private readonly Publisher<DeploymentComputerId> _updated = new Publisher<DeploymentComputerId>();

        public static DeploymentComputerDataManager Current
        {
            get { return _current; }
        }

        public Publisher<DeploymentComputerId> Updated
        {
            get { return _updated; }
        }

        /// <summary>
        /// Remembers the operating system a computer was last seen with.
        /// </summary>
        public void UpdateOsStats(RunnerTarget target)
        {
            if (target == null)
            {
                // A null target is ignored rather than written.
                return;
            }
            using (var connection = DatabaseManager.Current.Connect())
            {
                // lower(@0) stores names in lower case, so MyPC and mypc give the same name. If a
                // row conflicts on a unique key, insert or replace overwrites it instead of
                // failing.
                connection.Execute("insert or replace into ComputerOperatingSystems (Name, Version, Architecture, Type) values (lower(@0), @1, @2, @3)", target.Name, target.Version, target.Architecture, target.Type);
            }
        }

        /// <summary>
        /// The number of computers per operating system: Version, Architecture, Type and Count.
        /// </summary>
        public IEnumerable<DataRow> GetOsStats()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Count is the number of stored rows sharing one Version, Architecture and Type.
                // For example, three rows with the same three values give a single row with Count
                // 3.
                return connection.Query("select Version, Architecture, Type, count(*) as Count from ComputerOperatingSystems group by Version, Architecture, Type");
            }
        }
    }
}
