/*
 * Tests package sharing through a shared folder. SharedDatabaseExport writes this machine's shared
 * packages to <MachineName>.xml in that folder. SharedDatabaseImport loads the other files into
 * SharedPackages, with the file name as Source. ShareWithOther builds a second database, exports
 * it, renames the export to OTHER.xml and switches back, so both sides exist. The SharingSettings
 * used here are static and shared by the threads.
 */
using System;
using System.IO;
using QuabeNix.Data;
using QuabeNix.Data.SQLite;
using QuabeNix.ZALVOTODeploy.Sharing;
using Xunit;
using static QuabeNix.Sharing.SharingSettings;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class SharingTests : TestSupport
    {
        [Fact]
        public void ExportsOwnPackagesAndImportsTheOthers()
        {
            var other = ShareWithOther();
            var import = Create<SharedDatabaseImport>();
            Pass(Create<SharedDatabaseExport>());
            Pass(import);
            Assert.Contains("Mine.cmd", File.ReadAllText(Own));
            // Only the other file is imported, not the machine's own export.
            Assert.Equal("OTHER Other", Shared);
            Assert.Contains("Other.exe", Value("select Definition from SharedPackages"));

            File.WriteAllText(other, File.ReadAllText(other).Replace(">Other<", ">Renamed<"));
            // Sets the file's write time a minute ahead, so the import sees it as newer than what
            // it read last.
            File.SetLastWriteTimeUtc(other, DateTime.UtcNow.AddMinutes(1));
            Pass(import);
            Assert.Equal("OTHER Renamed", Shared);
            File.Delete(other);
            // When the file disappears, its packages disappear too.
            Pass(import);
            Assert.Null(Shared);
        }

        [Fact]
        public void SettingChangeHoldsExportBackAndFullRefreshRunsAtOnce()
        {
            ShareWithOther();
            var export = Create<SharedDatabaseExport>();
            var import = Create<SharedDatabaseImport>();
            Pass(import);
            Sql("update SharedPackages set Name = 'stale'");
            // Appending "/" and then "." points at the same folder with a new string, which counts
            // as a setting change. Export then writes nothing and import keeps the stale row.
            Current.Path += "/";
            Current.Path += ".";
            Pass(export);
            Pass(import);
            Assert.False(File.Exists(Own));
            Assert.Equal("OTHER stale", Shared);

            // A full refresh re-reads the file at once and replaces the stale name.
            Current.RequestFullRefresh = true;
            Pass(import);
            Assert.Equal("OTHER Other", Shared);
            // Invokes HandleException through the Invoke helper; the thread returns true for a
            // busy database.
            Assert.True((bool) Invoke(import, "HandleException", new SqliteBusyException(new Exception())));
        }

        [Fact]
        public void TestRecordsAMissingFolderUntilItExists()
        {
            Current.Path = Folder + "/shared";
            var thread = Create<SharingTestThread>();
            Pass(thread);
            Assert.True(Current.TestError.IsNotEmpty);
            Directory.CreateDirectory(Current.Path);
            // After the folder exists, requesting a new test lets the next pass clear the error.
            Current.StartTesting(true);
            Pass(thread);
            Assert.True(Current.TestError.IsEmpty);
        }

        private static string Own
        {
            get { return Path.Combine(Current.Path, Environment.MachineName + ".xml"); }
        }

        private static string Shared
        {
            get { return Value("select group_concat(Source || ' ' || Name) from SharedPackages"); }
        }

        private string ShareWithOther()
        {
            var database = DatabaseSettings.FileName;
            // Switches to a separate database file for the other machine's packages, then returns
            // to the saved one.
            DatabaseSettings.Initialize(Folder + "/Other.db");
            DatabaseManager.Current.UpdateSchema();
            Share("Other");
            new SharedDatabaseExporter().Export();
            File.Move(Own, Folder + "/shared/OTHER.xml");
            DatabaseSettings.Initialize(database);
            Share("Mine");
            return Folder + "/shared/OTHER.xml";
        }

        private void Share(string name)
        {
            Current.Path = Directory.CreateDirectory(Folder + "/shared").FullName;
            // Creates a definition with timeout 5, step 1 "<name>.exe" and step 2 "<name>.cmd" in
            // that definition, and a shared package called name on the newest definition.
            Sql("insert into PackageDefinitions (Timeout) values (5); insert into PackageSteps (PackageDefinitionId, Position, File) values (last_insert_rowid(), 1, @0 || '.exe');"
                + "insert into PackageSteps (PackageDefinitionId, Position, File) select PackageDefinitionId, 2, @0 || '.cmd' from PackageSteps where PackageStepId = last_insert_rowid();"
                + "insert into Packages (Name, PackageDefinitionId, IsShared) select @0, max(PackageDefinitionId), 1 from PackageDefinitions", name);
        }
    }
}
