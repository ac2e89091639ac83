using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy.Library
{
    public sealed class AutoDeploySchedulePackage : SchedulePackage
    {
        public PackageVersionId CurrentVersionId { get { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); } }
    }
}
