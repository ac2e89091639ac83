using System;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    public sealed class ZALVOTOInventoryInstallation
    {
        public static ZALVOTOInventoryInstallation Current { get { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); } }
        public bool IsInstalled { get { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); } }
        public Version Version { get { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); } }
        public bool IsEnterpriseMode { get { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); } }
    }
}
