using System;
using QuabeNix.Diagnostics;
using QuabeNix.Service;
using QuabeNix.ZALVOTODeploy.Integration;

namespace QuabeNix.Integration
{
    /// <summary>
    /// Keeps the installation's facts current while the service runs (the sibling installed,
    /// removed or upgraded), and logs them when they change.
    /// </summary>
    public abstract class ZALVOTOSiblingThreadBase : ServiceThread
    {
        private readonly ZALVOTOInventoryInstallation _installation;

        protected ZALVOTOSiblingThreadBase(ZALVOTOInventoryInstallation installation) : base(TimeSpan.FromSeconds(10))
        {
            _installation = installation;
            Log.Current.Info("ZALVOTO Inventory: " + installation);
        }

        protected override void Execute()
        {
            var before = _installation.ToString();
            _installation.Refresh();
            if (_installation.ToString() != before)
            {
                Log.Current.Info("ZALVOTO Inventory: " + _installation);
            }
        }
    }
}
