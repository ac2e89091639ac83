/*
 * Runs the server startup on a background thread. It prepares the database, waiting or upgrading
 * the schema as needed, and may reset the service account and restart the service. It then aborts
 * deployments left running and starts the DNS cache service and the service threads. Stop clears
 * the shared running flag, which ends the schema wait loop and skips the later startup steps, and
 * then stops the service threads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using QuabeNix.Data;
using QuabeNix.Data.SQLite;
using QuabeNix.Diagnostics;
using QuabeNix.Net;
using QuabeNix.Service;
using Microsoft.Win32;

namespace QuabeNix.ZALVOTODeploy {
    /// <summary>
    /// A mix of server settings and server methods
    /// </summary>
    internal static class Server {
        /// <summary>
        /// Set by Start and cleared by Stop. It is checked by the schema loop and before the
        /// post-database startup steps.
        /// </summary>
        private static bool _isRunning;

        public static bool IsAlive {
            get { return StartupThread.IsAlive || ServiceThread.IsAlive; }
        }
        private static Thread StartupThread {
            get;
            set;
        }

        private static void AbortPriorRunningDeployment(DeploymentId deploymentId) {
            Log.Current.Info("Aborting unfinished deployment " + deploymentId);
            var deployment = Deployment.Open(deploymentId);
            if (deployment != null) {
                deployment.Abort();
            }
        }

        /// <summary>
        /// Aborts deployments still recorded as Running, then marks their unfinished computer rows
        /// as Finished. Errors are logged rather than thrown, so startup continues.
        /// </summary>
        private static void AbortUnfinishedDeployments() {
            // Close all those step rows in case of crash
            try {
                Deployment.GetIdsByStatus(DeploymentStatus.Running)
                    .ForEach(AbortPriorRunningDeployment);
                using (var connection = DatabaseManager.Current.Connect()) {
                    // Closes computer rows left mid-stage by deployments that already have a
                    // finish time.
                    connection.Execute("update deploymentcomputers set stage = 'Finished' where stage != 'Finished' and deploymentid in (select deploymentid from deployments where finished is not null)");
                }
            } catch (Exception ex) {
                Log.Current.Error(ex);
            }
        }

        private static void BackgroundDatabaseBackupCompression() {
            // Do stuff like compress database backups
            try {
                DatabaseManager.Current.CompressBackupFiles(new Version(2, 3));
            } catch (Exception ex) {
                Log.Current.Error(ex);
            }
        }

        private static void InitializeDatabase() {
            // Any failure here, including missing write access, is logged and ends the process.
            // While the server runs and the database is not ready, it waits in 5 s steps, pausing
            // notifications and clearing connection pools, when the required version exceeds the
            // schema version; otherwise it updates the schema.
            try {
                DatabaseSettings.Initialize(string.Empty);
                VerifyWriteAccessToDatabaseDirectory();
                while (_isRunning && DatabaseManager.Current.IsNotReady) {
                    if (DatabaseManager.Current.RequiredVersion > DatabaseManager.Current.Schema.Version) {
                        SharedNotifyPublisherManager.Pause();
                        SqliteConnection.ClearAllPools();
                        Thread.Sleep(TimeSpan.FromSeconds(5));
                    } else {
                        DatabaseManager.Current.UpdateSchema();
                    }
                }
                SharedNotifyPublisherManager.Resume();
            } catch (Exception ex) {
                Log.Current.Error(ex);
                Process.GetCurrentProcess().Kill();
            }

            // Backup compression runs afterwards on a lowest-priority thread, so it does not delay
            // startup.
            var backgroundThread = Threads.CreateBackgroundThread(BackgroundDatabaseBackupCompression, "Compress Database Backups");
            backgroundThread.Priority = ThreadPriority.Lowest;
            backgroundThread.Start();
        }

        public static void Start() {
            _isRunning = true;
            StartupThread = Threads.StartBackgroundThread(Startup, "Server Startup Thread");
        }

        private static void Startup() {
            InitializeDatabase();
            // A false result means a service restart was launched, so the rest of startup is
            // skipped.
            if (!VerifyServiceCredentials()) {
                return;
            }
            if (_isRunning) {
                AbortUnfinishedDeployments();
                try {
                    Network.StartDnsCacheService();
                } catch (Exception ex) {
                    Log.Current.Error(ex);
                }
                ServiceThread.Start();
            }
        }

        private static bool VerifyServiceCredentials() {
            try {
                var registryValueName = "Service User Name Reset";
                // Resets the service account at most once per 10 minutes, tracked by a timestamp
                // in the registry. If the last reset was 15 minutes ago, it sets the user, records
                // the time, runs the restart and returns false. If it was 3 minutes ago, it
                // returns true. When no reset is needed, the timestamp is cleared.
                if (AppDomain.CurrentDomain.IsDefaultAppDomain() && ServerService.Current.IsUserNameDifferent(ServerService.Current.UserName)) {
                    var resetDateTime = Registry.GetValue(AppInfo.Executing.ProductRegistryPathLocalMachine, registryValueName, "").AsString().AsDateTime();
                    if (resetDateTime.Elapsed().TotalMinutes > 10) {
                        ServerService.Current.SetUserName(ServerService.Current.UserName);
                        Registry.SetValue(AppInfo.Executing.ProductRegistryPathLocalMachine, registryValueName, DateTime.Now.AsString());
                        var restartService = new ProcessStartInfo(AppDetails.Default.ServiceExecutable, "Restart") {UseShellExecute = false};
                        // Waits for the restart command to finish before returning.
                        var process = Assert.NotNull(Process.Start(restartService));
                        process.WaitForExit();
                        return false;
                    }
                } else {
                    Registry.SetValue(AppInfo.Executing.ProductRegistryPathLocalMachine, registryValueName, "");
                }
            } catch (Exception ex) {
                Log.Current.Error(ex);
            }
            return true;
        }

        public static void Stop() {
            _isRunning = false;
            ServiceThread.StopAll();
        }

        private static void VerifyWriteAccessToDatabaseDirectory() {
            // Writes and deletes a uniquely named file beside the database file. An exception
            // reaches InitializeDatabase, which kills the process.
            var tempFile = "{0}.{1}".FormatWith(DatabaseManager.Current.FileName, Guid.NewGuid());
            File.WriteAllText(tempFile, DatabaseManager.Current.FileName);
            File.Delete(tempFile);
        }
    }
}
