using QuabeNix.Data;

namespace QuabeNix.Variables
{
    public sealed class SystemVariableId : RowId
    {
    }

    public sealed class SystemVariable
    {
        public static Publisher<SystemVariableId> Inserted { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public static Publisher<SystemVariableId> Updated { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public static SystemVariable Open(SystemVariableId id) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
    }
}
