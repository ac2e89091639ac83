namespace QuabeNix
{
    public static class FileSystem
    {
        public static void CreateFullPath(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public static string GetDriveLetter(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public static string MakeSafeFileName(string fileName, bool flag) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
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
            return System.IO.Directory.Exists(path);
        }
    }
}
