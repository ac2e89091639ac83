/*
 * Works with a separate SQLite database file named by ZALVOTOInventoryInstallation.Current. It
 * reads which computers came online and queues scan, wake and refresh requests as rows. Every
 * method opens a fresh connection to that file and closes it before returning, and nothing is
 * cached between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Data.SQLite;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    public sealed class OnlineComputer
    {
        /// <summary>
        /// Internal, so only code in this assembly, such as GetOnlineComputers, creates these.
        /// </summary>
        internal OnlineComputer(string hostName)
        {
            HostName = hostName;
        }

        public string HostName { get; private set; }
    }

    /// <summary>
    /// The sibling's database, the file its installation names (schema: stubs/Inventory.sql): the
    /// computers it saw online, and the requests it carries out.
    /// </summary>
    public sealed class ZALVOTOInventoryDatabase
    {
        private static readonly ZALVOTOInventoryDatabase _current = new ZALVOTOInventoryDatabase();

        public static ZALVOTOInventoryDatabase Current
        {
            get { return _current; }
        }

        public void ScanComputer(ScanProfileId profileId, string computerName)
        {
            using (var connection = Connect())
            {
                // Only records the request with the current time; the scan itself is not started
                // here.
                connection.Insert("ScanRequests", "HostName, ScanProfileId, Requested", computerName, profileId, DateTime.Now);
            }
        }

        public bool WakeComputer(string computerName)
        {
            using (var connection = Connect())
            {
                connection.Insert("WakeRequests", "HostName, Requested", computerName, DateTime.Now);
                // Returns true once the row is written. A failed insert throws instead of
                // returning false.
                return true;
            }
        }

        /// <summary>
        /// Those that came online at or after the time.
        /// </summary>
        public IEnumerable<OnlineComputer> GetOnlineComputers(DateTime since)
        {
            using (var connection = Connect())
            {
                // The bound is inclusive, so a computer that came online exactly at since is
                // included.
                return connection.Query("select HostName from Computers where CameOnline >= @0", since).Select(row => new OnlineComputer(row.Get<string>("HostName"))).ToList();
            }
        }

        public void NotifyRefreshDeployments(IEnumerable<string> computerNames, bool refreshAll)
        {
            using (var connection = Connect())
            using (var transaction = connection.BeginTransaction())
            {
                // When refreshAll is set, the list is replaced by one row whose HostName is null,
                // and computerNames is not read. Otherwise there is one row per name, and none for
                // an empty list.
                foreach (var name in refreshAll ? new string[] { null } : computerNames)
                {
                    connection.Insert("RefreshRequests", "HostName, Requested", name, DateTime.Now);
                }
                // All rows are committed together or none are.
                transaction.Commit();
            }
        }

        private static SqliteConnection Connect()
        {
            // Opened per call from the path the installation reports at that moment.
            return SqliteConnection.Open(ZALVOTOInventoryInstallation.Current.DatabaseFile);
        }
    }
}
