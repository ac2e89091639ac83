using System.Collections.Generic;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    public sealed class FileDetailId : RowId
    {
    }

    public sealed class FileDetail
    {
        public static Publisher<FileDetailId> Inserted { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public FileDetailId Id { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public string ExpandedFilePath { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public static IEnumerable<FileDetail> OpenAll() { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static FileDetail Open(FileDetailId id) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static IEnumerable<FileDetail> OpenAllNeedingExistsRefresh() { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public static IEnumerable<FileDetail> OpenAllNeedingDetailsRefresh() { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public void RefreshExists() { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public void RefreshDetails() { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
    }
}
