using System.Reflection;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class RepositorySettings : SettingsBase
    {
        public static PropertyInfo ExpandedPathProperty { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public static Setting<bool> IsTestingSetting { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public static RepositorySettings Current { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public string ExpandedPath { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public bool IsTesting { get { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); } }
        public void StartTesting(bool isTesting) { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
        public void Test() { throw new System.NotImplementedException("Package files and the repository: FileDetailsRefresh and RepositoryTestThread"); }
    }
}
