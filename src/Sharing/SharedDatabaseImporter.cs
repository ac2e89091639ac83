/*
 * Loads the XML files in the shared folder into SharedPackages in one transaction, using the file
 * name as Source and the write time as Modified. Sources whose files are gone are deleted, and a
 * file whose write time differs from the stored one replaces all of that source's rows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Sharing;

namespace QuabeNix.ZALVOTODeploy.Sharing
{
    /// <summary>
    /// Reads the folder's files into SharedPackages; unless full, only those whose time changed.
    /// </summary>
    public sealed class SharedDatabaseImporter
    {
        public void Import(bool fullRefresh)
        {
            var folder = SharingSettings.Current.Path;
            if (!Directory.Exists(folder))
            {
                return;
            }
            // Keyed by file name without the extension; that key becomes Source.
            var files = Directory.GetFiles(folder, "*.xml").ToDictionary(Path.GetFileNameWithoutExtension);
            if (!SharingSettings.Current.CanShareWithSelf)
            {
                // Drops this computer's own export unless sharing with self is turned on.
                files.Remove(Environment.MachineName);
            }
            using (var connection = DatabaseManager.Current.Connect())
            using (var transaction = connection.BeginTransaction())
            {
                if (fullRefresh)
                {
                    // A full refresh empties the table, so every file below counts as new and is
                    // read again.
                    connection.Execute("delete from SharedPackages");
                }
                // Gives one Modified per Source, because all rows of a file are inserted with the
                // same ticks.
                var imported = connection.Query("select distinct Source, Modified from SharedPackages").ToDictionary(row => (string) row[0], row => (long) row[1]);
                // Removes sources that no longer have a file, including this machine's own when it
                // was just excluded.
                imported.Keys.Except(files.Keys).ForEach(source => connection.Execute("delete from SharedPackages where Source = @0", source));
                foreach (var file in files)
                {
                    var modified = File.GetLastWriteTimeUtc(file.Value).Ticks;
                    // Any difference in UTC ticks, newer or older, causes a reimport.
                    if (imported.GetValue(file.Key) != modified)
                    {
                        connection.Execute("delete from SharedPackages where Source = @0", file.Key);
                        var data = new DataSet();
                        data.ReadXml(file.Value);
                        // Only the first table, the Package rows, is read; Definition is stored as
                        // the nested XML text the exporter wrote.
                        data.Tables[0].Rows.Cast<DataRow>().ForEach(row => connection.Insert("SharedPackages", "Source, Modified, Name, Definition", file.Key, modified, row["Name"], row["Definition"]));
                    }
                }
                transaction.Commit();
            }
        }
    }
}
