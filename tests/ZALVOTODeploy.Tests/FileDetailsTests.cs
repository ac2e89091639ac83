/*
 * Tests for how FileDetailsRefresh keeps the FileDetails table in step with files under the
 * repository or behind variables, for how paths are expanded, for RepositoryTestThread, and for
 * flagging rows on a UNC share. Service threads are driven one pass at a time with Pass, and
 * WaitFor polls for results that depend on file system events. Results are read back from the
 * FileDetails table with SQL, so the assertions see the stored state and not the objects in
 * memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QuabeNix.Service;
using QuabeNix.Variables;
using QuabeNix.ZALVOTODeploy.Packages;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class FileDetailsTests : TestSupport
    {
        /// <summary>
        /// Renders the FileDetails row as existence and size, with the size empty when null; "1/4"
        /// means the file exists and holds 4 bytes, and "0/" means it is missing.
        /// </summary>
        private static string State()
        {
            return Value("select FileExists || '/' || ifnull(FileSize, '') from FileDetails");
        }

        [Fact]
        public void RepositoryFileCreatedChangedRenamedDeleted()
        {
            // The repository root is the parent of repo/sub, so '$(Repository)/sub/setup.sh'
            // resolves to the file below.
            RepositorySettings.Current.Path = Directory.CreateDirectory(Folder + "/repo/sub").Parent.FullName;
            var file = Folder + "/repo/sub/setup.sh";
            // No FileDetails row is inserted here; the checks rely on the package step's File
            // reference yielding one.
            Sql("insert into PackageSteps (PackageDefinitionId, Position, File) values (1, 1, '$(Repository)/sub/setup.sh')");
            var thread = Create<FileDetailsRefresh>();
            // Watcher events arrive asynchronously, so each poll runs another pass before it
            // compares the state.
            Action<string> seen = state => WaitFor(() => { Pass(thread); return State() == state; }, 5);
            seen("0/");
            File.WriteAllText(file, "echo");
            // "echo" is 4 bytes; appending " hi" below adds 3, giving "1/7".
            seen("1/4");
            File.Move(file, file + ".old");
            seen("0/");
            File.Move(file + ".old", file);
            seen("1/4");
            File.AppendAllText(file, " hi");
            seen("1/7");
            // Moving the parent directory away must also mark the file as missing, and moving it
            // back restores the size kept from before.
            Directory.Move(Folder + "/repo/sub", Folder + "/repo/gone");
            seen("0/");
            Directory.Move(Folder + "/repo/gone", Folder + "/repo/sub");
            seen("1/7");
            File.Delete(file);
            seen("0/");
        }

        [Fact]
        public void VariableAndRepositoryChanges()
        {
            var repo = Directory.CreateDirectory(Folder + "/repo").FullName;
            File.WriteAllText(repo + "/a", "abc");
            // The reference uses lowercase $(tools) while the variable is named 'Tools', so a
            // match needs the lookup to ignore case.
            Sql("insert into FileDetails (FilePath) values ('$(tools)/a')");
            var thread = Create<FileDetailsRefresh>();
            // This pass runs before the variable exists, so the path cannot resolve yet.
            Pass(thread);
            Sql("insert into CustomVariables (Name, Value) values ('Tools', @0)", repo);
            // Publishing the insert event and then calling RefillQueue through reflection makes
            // the next pass recheck the row; "abc" gives "1/3".
            CustomVariable.Inserted.Publish(1.AsRowId<CustomVariableId>());
            Invoke(thread, "RefillQueue");
            Pass(thread);
            Assert.Equal("1/3", State());

            // Changing the repository path must move the private RepositoryWatcher, which is read
            // through reflection below.
            RepositorySettings.Current.Path = repo;
            var watcher = thread.GetType().GetField("RepositoryWatcher", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(repo, ((FileSystemWatcher) watcher.GetValue(thread)).Path);
        }

        [Fact]
        public void RepositoryTest()
        {
            var settings = RepositorySettings.Current;
            settings.Path = Folder + "/repo";
            var thread = Create<RepositoryTestThread>();
            Pass(thread);
            // The path does not exist yet, so a single pass leaves an error and ends the test run.
            Assert.Contains("NotFound", settings.TestError.Text);
            Assert.False(settings.IsTesting);

            Directory.CreateDirectory(settings.Path);
            thread.StartThread();
            // With the directory present, a test started with StartTesting must end with the error
            // cleared.
            settings.StartTesting(true);
            WaitFor(() => settings.TestError.IsEmpty, 3);
            ServiceThread.StopAll();
        }

        [Fact]
        public void ExistsBeforeDetails()
        {
            // The file exists but the row claims it does not; one pass sets FileExists to 1 and
            // also flags NeedsDetailsRefresh, so an existence change requests new details.
            Sql("insert into FileDetails (FilePath, FileExists, NeedsDetailsRefresh) values (@0, 0, 0)", Folder + "/Database.db");
            Pass(Create<FileDetailsRefresh>());
            Assert.Equal("1/1", Value("select FileExists || '/' || NeedsDetailsRefresh from FileDetails"));
        }

        [Fact]
        public void VariableExpansion()
        {
            Sql("insert into SystemVariables (Name, Value) values ('Root', '/r'), ('Share', '/s')");
            Sql("insert into CustomVariables (Name, Value) values ('share', '/c')");
            // $(REPOSITORY) expands through the repository path, which itself holds $(Root);
            // $(Share) takes the custom '/c' over the system '/s' despite the different case; the
            // unknown $(X) stays literal.
            Sql("insert into FileDetails (FilePath) values ('$(REPOSITORY)$(Share)/$(X)')");
            var names = "";
            RepositorySettings.Current.PropertyChanged.Published += (sender, e) => names += e.PropertyName;
            RepositorySettings.Current.Path = "$(Root)/repo";
            Assert.Equal("/r/repo/c/$(X)", FileDetail.OpenAll().Single().ExpandedFilePath);
            // A change to a system variable in the database must show in ExpandedPath without
            // setting Path again.
            Sql("update SystemVariables set Value = '/n' where Name = 'Root'");
            Assert.Equal("/n/repo", RepositorySettings.Current.ExpandedPath);
            // Three notifications are expected, in the order Path, ExpandedPath, ExpandedPath.
            Assert.Equal("PathExpandedPathExpandedPath", names);
        }

        [Fact]
        public void ShareCheck()
        {
            Assert.Equal(@"\\server\share", FileSystem.GetServerShare(@"\\server\share\dir\a"));
            // A server with no share name is not a share path.
            Assert.False(FileSystem.IsUncSharePath(@"\\server\"));
            Sql(@"insert into FileDetails (FilePath, NeedsExistsRefresh) values ('\\SERVER\Share\a', 0), ('\\server\share2\b', 0)");
            FileDetailDataManager.RequestRefreshShareExists(@"\\server\share");
            // Only the row on \\server\share is flagged, matched regardless of case;
            // \\server\share2 shares the text prefix but is a different share.
            Assert.Equal(@"\\SERVER\Share\a", Value("select group_concat(FilePath) from FileDetails where NeedsExistsRefresh = 1"));
        }
    }
}
