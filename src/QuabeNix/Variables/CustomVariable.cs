using QuabeNix.Data;

namespace QuabeNix.Variables
{
    public sealed class CustomVariableId : RowId
    {
    }

    public sealed class CustomVariable
    {
        public static Publisher<CustomVariableId> Inserted { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public static Publisher<CustomVariableId> Updated { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public static CustomVariable Open(CustomVariableId id) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
    }
}
