/*
 * Every 15 minutes, the interval given to the base ServiceThread, this runs the database cleanup,
 * cleans the step output folder and tries to restore a backed-up Pro license. Only the database
 * cleanup is guarded. Its exception is logged as a warning and the later steps still run, while an
 * exception from the later two calls leaves Execute.
 */
using System;
using QuabeNix.Data;
using QuabeNix.Diagnostics;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy.Library;
using QuabeNix.Service;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Removes orphaned data
    /// </summary>
    internal class DatabaseCleanupThread : ServiceThread
    {
        public DatabaseCleanupThread()
            : base(TimeSpan.FromMinutes(15))
        {
        }

        protected override void Execute()
        {
            try
            {
                DatabaseManager.Current.Cleanup();
            }
            catch (Exception error)
            {
                Log.Current.Warning(error);
            }
            DeploymentComputerStepDataManager.Current.CleanupOutputFolder();
            RestoreProLicense();
        }

        private void RestoreProLicense()
        {
            var license = ProductLicense.Current;
            // A restore is tried only for an expired trial in backup mode whose license Id differs
            // from a non-empty CustomerId.
            if (license.IsTrial && license.Mode == AALicenseMode.Backup && license.IsExpired && license.License.Id != license.License.CustomerId && license.License.CustomerId != Guid.Empty)
            {
                var license2 = license.GetBackedUpLicense();
                if (license2.IsValid && license2.IsPro && license2.Email == license.Email)
                {
                    license.RestoreLicense();
                    PackageLibraryServer.Current.Update();
                }
            }
        }
    }
}
