using System.IO;
using System.Text.RegularExpressions;

namespace QuabeNix
{
    public static class FileSystem
    {
        /// <summary>
        /// Creates the folder and every missing parent.
        /// </summary>
        public static void CreateFullPath(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The letter of "C:..." without the colon; empty when the path has no drive.
        /// </summary>
        public static string GetDriveLetter(string path)
        {
            return Regex.Match(path, "^([A-Za-z]):").Groups[1].Value;
        }

        /// <summary>
        /// Replaces the characters a Windows file name can't hold with "_". With replaceSeparators
        /// false the name is a path: its separators stay, a backslash as this platform's separator
        /// (Notification builds its paths with backslashes).
        /// </summary>
        public static string MakeSafeFileName(string fileName, bool replaceSeparators)
        {
            var safe = Regex.Replace(fileName, replaceSeparators ? @"[\x00-\x1f""*:<>?|\\/]" : @"[\x00-\x1f""*:<>?|]", "_");
            return safe.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static bool IsUncSharePath(string path) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static string GetServerShare(string path) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static bool SafeDirectoryExists(string path) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
    }
}
