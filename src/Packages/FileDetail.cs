/*
 * Keeps the FileDetails table in step with the files that package steps name, using two flags that
 * say whether a file's existence or its details must be read again. OpenAllNeedingExistsRefresh
 * first adds a row for each step file not yet tracked and publishes each new id through Inserted,
 * then returns the rows flagged for an existence check. RefreshExists raises the details flag when
 * existence changed, and RefreshDetails reads size, write time and version and clears that flag.
 * The table keeps the raw path; every load expands it with the current variables plus Repository,
 * so ExpandedFilePath follows later variable changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Variables;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    public sealed class FileDetailId : RowId
    {
    }

    /// <summary>
    /// A file that package steps name, what was last seen of it and whether that needs reading again.
    /// </summary>
    public sealed class FileDetail
    {
        /// <summary>
        /// One static publisher shared by every caller; handlers get the id of each row added for a
        /// new step file.
        /// </summary>
        private static readonly Publisher<FileDetailId> _inserted = new Publisher<FileDetailId>();

        public static Publisher<FileDetailId> Inserted
        {
            get { return _inserted; }
        }

        public FileDetailId Id { get; private set; }

        public string ExpandedFilePath { get; private set; }

        public static IEnumerable<FileDetail> OpenAll()
        {
            // An empty where clause selects every row.
            return OpenAll(string.Empty);
        }

        public static FileDetail Open(FileDetailId id)
        {
            // FirstOrDefault gives null when no row has this id.
            return OpenAll("where FileDetailId = @0", id).FirstOrDefault();
        }

        /// <summary>
        /// Adds the step files that have no detail first.
        /// </summary>
        public static IEnumerable<FileDetail> OpenAllNeedingExistsRefresh()
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // The highest id before the insert; rows above it afterwards are exactly the ones
                // this insert added.
                var last = connection.QueryInt("select max(FileDetailId) from FileDetails");
                // Distinct collapses a file named by several steps into one row, and empty File
                // values are never tracked.
                connection.Execute("insert into FileDetails (FilePath) select distinct File from PackageSteps where File != '' and File not in (select FilePath from FileDetails)");
                // New ids are published before the flagged rows are queried.
                OpenAll("where FileDetailId > @0", last).ForEach(item => Inserted.Publish(item.Id));
            }
            return OpenAll("where NeedsExistsRefresh = 1");
        }

        public static IEnumerable<FileDetail> OpenAllNeedingDetailsRefresh()
        {
            return OpenAll("where NeedsDetailsRefresh = 1");
        }

        /// <summary>
        /// A file that came or went needs its details read again.
        /// </summary>
        public void RefreshExists()
        {
            // SET expressions see the old FileExists, and "is not" also compares NULL, so a row
            // never checked is flagged too; e.g. stored 1 and now false sets NeedsDetailsRefresh.
            FileDetailDataManager.Execute("update FileDetails set NeedsDetailsRefresh = NeedsDetailsRefresh or FileExists is not @1, FileExists = @1, NeedsExistsRefresh = 0 where FileDetailId = @0",
                Id, File.Exists(ExpandedFilePath));
        }

        public void RefreshDetails()
        {
            var file = new FileInfo(ExpandedFilePath);
            // Existence is read once, so all four columns describe the same moment.
            var exists = file.Exists;
            // A missing file stores NULL for size, modified time and version.
            FileDetailDataManager.Execute("update FileDetails set FileExists = @1, FileSize = @2, FileModified = @3, FileVersion = @4, NeedsDetailsRefresh = 0 where FileDetailId = @0",
                Id, exists, exists ? file.Length : (long?) null, exists ? file.LastWriteTime : (DateTime?) null, exists ? FileVersionInfo.GetVersionInfo(file.FullName).FileVersion : null);
        }

        private static List<FileDetail> OpenAll(string where, params object[] args)
        {
            // Variables are loaded anew on every call, with Repository set on top from the
            // repository path after that path is expanded.
            var variables = VariableExpander.Load();
            variables["Repository"] = VariableExpander.Expand(RepositorySettings.Current.Path, variables);
            using (var connection = DatabaseManager.Current.Connect())
            {
                // The where text is appended after the table name, so callers pass it with its
                // leading "where" and positional @n arguments.
                return connection.Query("select FileDetailId, FilePath from FileDetails " + where, args)
                    .Select(row => new FileDetail { Id = row.Get<FileDetailId>("FileDetailId"), ExpandedFilePath = VariableExpander.Expand(row.Get<string>("FilePath"), variables) })
                    .ToList();
            }
        }
    }
}
