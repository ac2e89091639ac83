using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy.Library
{
    /// <summary>
    /// A SchedulePackages row with a LibraryName (see PackageLibraryServer).
    /// </summary>
    public sealed class AutoDeploySchedulePackage : SchedulePackage
    {
        public PackageVersionId CurrentVersionId
        {
            get { return DataManager.GetCurrentVersionId(Id); }
        }
    }
}
