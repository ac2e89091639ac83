using System;
using System.IO;

namespace QuabeNix.Data
{
    /// <summary>
    /// Where the database file is.
    /// </summary>
    public static class DatabaseSettings
    {
        private static string _fileName;

        public static string DefaultFileName
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuabeNix", "ZALVOTO Deploy", "Database.db"); }
        }

        public static string FileName
        {
            get { return _fileName ?? DefaultFileName; }
        }

        /// <summary>
        /// An empty name means the default file. The file's folder is created.
        /// </summary>
        public static void Initialize(string fileName)
        {
            _fileName = Path.GetFullPath(fileName.IfEmpty(DefaultFileName));
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
        }
    }
}
