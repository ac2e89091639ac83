using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy
{
    public sealed class SchedulePackageDataManager
    {
        public PackageVersionId GetCurrentVersionId(SchedulePackageId id) { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); }
        public ScheduleId GetScheduleId(SchedulePackageId id) { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); }
    }
}
