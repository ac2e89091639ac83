/*
 * Keeps the local package tables in step with the library server's catalog and promotes approved
 * library versions to auto deploy packages. Update adds a version row, an empty definition, a
 * Library package and one step for each catalog entry not yet stored. AutoDeployApproval picks the
 * newest version past the approval delay for each schedule package, copies it into an AutoDeploy
 * package once, and points the schedule package at that copy. Each method runs in one transaction
 * and never throws; it stores Error.Empty or the caught exception in LibrarySettings.
 */
using System;
using System.Xml.Linq;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy.Library
{
    /// <summary>
    /// Client of the package library server's catalog.xml (form: stubs/PackageLibrary).
    /// </summary>
    public sealed class PackageLibraryServer
    {
        private static readonly PackageLibraryServer _current = new PackageLibraryServer();

        public static PackageLibraryServer Current
        {
            get { return _current; }
        }

        public void Update()
        {
            try
            {
                // Resolved relative to ServerAddress, so the address needs a trailing slash. A
                // base ending in .../lib/ gives .../lib/catalog.xml, while .../lib would give
                // .../catalog.xml.
                var catalog = XDocument.Load(new Uri(new Uri(LibrarySettings.Current.ServerAddress), "catalog.xml").AbsoluteUri);
                using (var connection = DatabaseManager.Current.Connect())
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var item in catalog.Root.Elements())
                    {
                        var name = (string) item.Attribute("Name");
                        var version = (string) item.Attribute("Version");
                        // Name and Version together identify a version. Entries already stored are
                        // skipped, so rerunning the update adds only new ones.
                        if (!connection.QueryBoolean("select 1 from PackageVersions where Name = @0 and Version = @1", name, version))
                        {
                            connection.Insert("PackageVersions", "Name, Version, Released", name, version, (DateTime) item.Attribute("Released"));
                            var versionId = connection.GetLastInsertLong();
                            // The new definition takes the table's column defaults. Its id is read
                            // right away, before the next insert replaces it.
                            connection.Execute("insert into PackageDefinitions default values");
                            var definitionId = connection.GetLastInsertLong();
                            // For example, Name Foo and Version 2.1 give the package name Foo 2.1
                            // and the path Library\Foo.
                            connection.Insert("Packages", "Name, Path, PackageDefinitionId, Kind, PackageVersionId", name + " " + version, @"Library\" + name, definitionId, "Library", versionId);
                            // A library package gets exactly one step, at position 1, built from
                            // the entry's File, Parameters and SuccessCodes attributes.
                            connection.Insert("PackageSteps", "PackageDefinitionId, Position, File, Parameters, SuccessCodes", definitionId, 1, (string) item.Attribute("File"), (string) item.Attribute("Parameters"), (string) item.Attribute("SuccessCodes"));
                        }
                    }
                    // Reached only when every entry was processed, so one bad entry leaves the
                    // whole update uncommitted.
                    transaction.Commit();
                }
                LibrarySettings.Current.UpdateError = Error.Empty;
            }
            catch (Exception ex)
            {
                // The failure is recorded rather than rethrown, so callers learn of it only
                // through UpdateError.
                LibrarySettings.Current.UpdateError = Error.Create(ex);
            }
        }

        /// <summary>
        /// Each auto deploy package gets a copy (Kind AutoDeploy) of the newest version released
        /// longer ago than the approval delay.
        /// </summary>
        public void AutoDeployApproval()
        {
            try
            {
                using (var connection = DatabaseManager.Current.Connect())
                using (var transaction = connection.BeginTransaction())
                {
                    // The subquery takes its first row, which is the newest release before now
                    // minus the delay. For example, with a seven-day delay and releases ten and
                    // three days old, the ten-day-old one is chosen. Schedule packages with no
                    // eligible version are dropped by the not-null test.
                    foreach (var row in connection.Query("select SchedulePackageId, (select PackageVersionId from PackageVersions where Name = LibraryName and Released < @0 order by Released desc) VersionId from SchedulePackages where VersionId is not null", DateTime.Now - LibrarySettings.Current.ApprovalDelay))
                    {
                        var versionId = row.Get<PackageVersionId>("VersionId");
                        // A version gets at most one AutoDeploy copy, and an existing copy is
                        // reused.
                        if (PackageDataManager.Current.OpenAutoDeploy(versionId) == null)
                        {
                            connection.Execute("insert into PackageDefinitions default values");
                            var definitionId = connection.GetLastInsertLong();
                            // Copies the steps of every package with this version into the new
                            // definition.
                            connection.Execute("insert into PackageSteps (PackageDefinitionId, Position, File, Parameters, SuccessCodes) select @1, Position, File, Parameters, SuccessCodes from PackageSteps join Packages using (PackageDefinitionId) where PackageVersionId = @0", versionId, definitionId);
                            // Duplicates the name and path of each package with this version, with
                            // the new definition and Kind AutoDeploy.
                            connection.Execute("insert into Packages (Name, Path, PackageDefinitionId, Kind, PackageVersionId) select Name, Path, @1, @2, @0 from Packages where PackageVersionId = @0", versionId, definitionId, "AutoDeploy");
                        }
                        // Runs for every row, whether or not a copy was just made. Each schedule
                        // package therefore ends on the chosen version and that version's
                        // AutoDeploy package.
                        connection.Execute("update SchedulePackages set CurrentVersionId = @1, PackageId = (select PackageId from Packages where Kind = @2 and PackageVersionId = @1) where SchedulePackageId = @0", row["SchedulePackageId"], versionId, "AutoDeploy");
                    }
                    transaction.Commit();
                }
                LibrarySettings.Current.AutoDeployApprovalError = Error.Empty;
            }
            catch (Exception ex)
            {
                // A failure anywhere means the transaction is never committed, and the error is
                // kept in AutoDeployApprovalError.
                LibrarySettings.Current.AutoDeployApprovalError = Error.Create(ex);
            }
        }
    }
}
