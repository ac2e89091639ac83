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
        /// Replaces the characters a Windows path can't hold with "_"; its separators stay, a
        /// backslash as this platform's separator (Notification builds its paths with backslashes).
        /// </summary>
        public static string MakeSafeFileName(string fileName, bool replaceSeparators)
        {
            var safe = Regex.Replace(fileName, @"[\x00-\x1f""*:<>?|]", "_");
            return safe.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static bool IsUncSharePath(string path)
        {
            return GetServerShare(path) != null;
        }

        /// <summary>
        /// "\\server\share" of a path that starts so; null for any other path.
        /// </summary>
        public static string GetServerShare(string path)
        {
            var parts = path.Split('\\');
            return parts.Length > 3 && parts[0].IsEmpty() && parts[1].IsEmpty() && parts[2].IsNotEmpty() && parts[3].IsNotEmpty() ? string.Join("\\", parts, 0, 4) : null;
        }

        public static bool SafeDirectoryExists(string path)
        {
            return Directory.Exists(path);
        }
    }
}
