using System;
using QuabeNix.Service;
using QuabeNix.ZALVOTODeploy.Integration;

namespace QuabeNix.Integration
{
    public abstract class ZALVOTOSiblingThreadBase : ServiceThread
    {
        protected ZALVOTOSiblingThreadBase(ZALVOTOInventoryInstallation installation) : base(TimeSpan.FromMinutes(1)) { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
        protected override void Execute() { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
    }
}
