/*
 * Wakes hourly but saves usage statistics at most once every seven days. It saves local, library
 * and auto-deploy package counts under "PT", and one "OS" record for each version, architecture
 * and type row of the deployment-computer OS statistics. LastRun starts at its default value, so
 * the first pass saves.
 */
namespace QuabeNix.ZALVOTODeploy
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using QuabeNix;
    using QuabeNix.ZALVOTODeploy.Packages;
    using QuabeNix.Service;
    using QuabeNix.Stats;

    internal class UpdateStats : ServiceThread
    {
        private DateTime LastRun;

        public UpdateStats()
            : base( TimeSpan.FromHours( 1 ) )
        {
        }

        protected override void Execute()
        {
            if(this.LastRun.Elapsed().TotalDays > 7)
            {
                // LastRun is stamped before saving, so a failure below still waits another seven
                // days before the next attempt.
                this.LastRun = DateTime.Now;

                StatsDataManager.Current.Save( "PT", DateTime.Now, PackageDataManager.Current.GetCountLocal(), PackageDataManager.Current.GetCountLibrary(), PackageDataManager.Current.GetCountAutoDeploy() );

                IEnumerable<DataRow> results = DeploymentComputerDataManager.Current.GetOsStats();
                foreach(DataRow row in results)
                {
                    int count = row[ "Count" ].Reflect().AsInt();
                    // Rows with a zero or negative count are not saved.
                    if(count > 0)
                    {
                        StatsDataManager.Current.Save( "OS", DateTime.Now, row[ "Version" ].AsString(), row[ "Architecture" ].Reflect().AsInt(), row[ "Type" ].Reflect().AsInt(), count );
                    }
                }
            }
        }
    }
}
