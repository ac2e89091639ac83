using System;
using System.Collections.Generic;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    public sealed class OnlineComputer
    {
        public string HostName { get { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); } }
    }

    public sealed class ZALVOTOInventoryDatabase
    {
        public static ZALVOTOInventoryDatabase Current { get { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); } }
        public void ScanComputer(ScanProfileId profileId, string computerName) { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
        public bool WakeComputer(string computerName) { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
        public IEnumerable<OnlineComputer> GetOnlineComputers(DateTime since) { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
        public void NotifyRefreshDeployments(IEnumerable<string> computerNames, bool refreshAll) { throw new System.NotImplementedException("Inventory integration: scan after deployment, wake offline targets, heartbeat schedules, refresh notices, sibling thread"); }
    }
}
