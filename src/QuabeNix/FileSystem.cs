namespace QuabeNix
{
    public static class FileSystem
    {
        public static void CreateFullPath(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public static string GetDriveLetter(string path) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public static string MakeSafeFileName(string fileName, bool flag) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
        public static bool IsUncSharePath(string path) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static string GetServerShare(string path) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static bool SafeDirectoryExists(string path) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
    }
}
