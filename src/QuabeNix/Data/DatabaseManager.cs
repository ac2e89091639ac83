using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Win32;
using QuabeNix.Data.SQLite;

namespace QuabeNix.Data
{
    /// <summary>
    /// Owns the SQLite database file. The file's version lives in PRAGMA user_version: 0 for a new
    /// file, which UpdateSchema fills from the schema script.
    /// </summary>
    public sealed class DatabaseManager
    {
        private static readonly DatabaseManager _current = new DatabaseManager();
        private readonly DatabaseSchema _schema = new DatabaseSchema();

        public static DatabaseManager Current
        {
            get { return _current; }
        }

        public string FileName
        {
            get { return DatabaseSettings.FileName; }
        }

        public bool IsNotReady
        {
            get { return RequiredVersion != Schema.Version; }
        }

        /// <summary>
        /// The schema version the file requires; a file newer than this program's schema waits
        /// for this program to be upgraded.
        /// </summary>
        public Version RequiredVersion
        {
            get
            {
                using (var connection = Connect())
                {
                    return new Version(connection.QueryInt("pragma user_version"), 0);
                }
            }
        }

        public DatabaseSchema Schema
        {
            get { return _schema; }
        }

        public SqliteConnection Connect()
        {
            return SqliteConnection.Open(FileName);
        }

        /// <summary>
        /// Creates the schema in a new file; a file that has one is left alone.
        /// </summary>
        public void UpdateSchema()
        {
            using (var connection = Connect())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    if (connection.QueryInt("pragma user_version") != 0)
                    {
                        return;
                    }
                    connection.Execute(Schema.Script);
                    connection.Execute("pragma user_version = " + Schema.Version.Major);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Removes rows whose parent row is gone.
        /// </summary>
        public void Cleanup()
        {
            using (var connection = Connect())
            {
                connection.Execute("delete from DeploymentComputers where DeploymentId not in (select DeploymentId from Deployments)");
                connection.Execute("delete from DeploymentComputerSteps where DeploymentComputerId not in (select DeploymentComputerId from DeploymentComputers)");
                connection.Execute("delete from DeploymentNestedPackages where DeploymentId not in (select DeploymentId from Deployments)");
            }
        }

        /// <summary>
        /// Gzips the backups "Database.db.VERSION.bak" beside the database that older schema
        /// versions than the given one left.
        /// </summary>
        public void CompressBackupFiles(Version version)
        {
            var prefix = Path.GetFileName(FileName) + ".";
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(FileName), prefix + "*.bak"))
            {
                Version backupVersion;
                var name = Path.GetFileName(file);
                if (!Version.TryParse(name.Substring(prefix.Length, name.Length - prefix.Length - 4), out backupVersion) || backupVersion >= version)
                {
                    continue;
                }
                using (var source = File.OpenRead(file))
                using (var target = new GZipStream(File.Create(file + ".gz"), CompressionMode.Compress))
                {
                    source.CopyTo(target);
                }
                File.Delete(file);
            }
        }

        /// <summary>
        /// Copies the values under the product's registry key "Settings" into the Settings table.
        /// </summary>
        public void LoadSettingsFromRegistry()
        {
            var keyName = AppInfo.Executing.ProductRegistryPathLocalMachine.Substring(Registry.LocalMachine.Name.Length + 1) + @"\Settings";
            using (var key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                if (key == null)
                {
                    return;
                }
                using (var connection = Connect())
                {
                    key.GetValueNames().ToList().ForEach(name => connection.Execute("insert or replace into Settings (Name, Value) values (@0, @1)", name, key.GetValue(name).AsString()));
                }
            }
        }
    }
}
