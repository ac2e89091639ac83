/*
 * Represents one computer in the retry queue. It is read from a RetryQueueComputers row together
 * with a computed flag that tells whether a retry deployment to it is still running. Reads go
 * through RetryQueueComputerDataManager, and Save writes back only LastTry.
 */
using System;
using System.Data;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RetryQueueComputerId : RowId
    {
    }

    public sealed class RetryQueueComputer
    {
        internal RetryQueueComputer(DataRow row)
        {
            Id = row.Get<RetryQueueComputerId>("RetryQueueComputerId");
            Name = row.Get<string>("Name");
            // A null LastTry becomes DateTime.MinValue, so a computer that was never tried
            // compares as the oldest.
            LastTry = row.Get<DateTime?>("LastTry") ?? DateTime.MinValue;
            IsAlreadyRunning = row.Get<bool>("IsAlreadyRunning");
        }

        public static RetryQueueComputerDataManager DataManager
        {
            get { return RetryQueueComputerDataManager.Current; }
        }

        public RetryQueueComputerId Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// A retry deployment to it was unfinished when read.
        /// </summary>
        public bool IsAlreadyRunning { get; private set; }

        public DateTime LastTry { get; set; }

        public static RetryQueueComputer Open(RetryQueueComputerId id)
        {
            // Returns null when no row matches the id.
            return DataManager.Select("RetryQueueComputerId = @1", id).FirstOrDefault();
        }

        public void Save()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // Only LastTry is written; Name and the running flag are not stored by this
                // method.
                connection.Execute("update RetryQueueComputers set LastTry = @1 where RetryQueueComputerId = @0", Id, LastTry);
            }
        }
    }
}
