using QuabeNix.Variables;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    public sealed class FileDetailDataManager
    {
        public static FileDetailDataManager Current { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public void RequestRefreshAllExists() { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public void RequestRefreshDetails(SystemVariable variable) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public void RequestRefreshDetails(CustomVariable variable) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static void RequestRefreshShareExists(string serverShare) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
    }
}
