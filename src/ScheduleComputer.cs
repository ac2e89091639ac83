using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class ScheduleComputerId : RowId
    {
    }

    /// <summary>
    /// A target of a schedule, with the success and failure counts of its deployments.
    /// </summary>
    public sealed class ScheduleComputer
    {
        public ScheduleComputerId Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The schedule's computers by name, in any case; empty without a schedule.
        /// </summary>
        public static Dictionary<string, ScheduleComputer> OpenAll(ScheduleId scheduleId, PackageId packageId)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query("select ScheduleComputerId, Name from ScheduleComputers where ScheduleId = @0", scheduleId)
                    .Select(row => new ScheduleComputer { Id = row.Get<ScheduleComputerId>("ScheduleComputerId"), Name = row.Get<string>("Name") })
                    .GroupBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
