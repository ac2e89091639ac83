using System;
using Microsoft.Win32;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    /// <summary>
    /// The sibling ZALVOTO Inventory as its registry key tells: Database (its database file),
    /// Version and Mode. Read at first use and on each Refresh (ZALVOTOSiblingThread).
    /// </summary>
    public sealed class ZALVOTOInventoryInstallation
    {
        public const string KeyName = @"SOFTWARE\QuabeNix\ZALVOTO Inventory";

        private static readonly ZALVOTOInventoryInstallation _current = new ZALVOTOInventoryInstallation();

        private ZALVOTOInventoryInstallation()
        {
            Refresh();
        }

        public static ZALVOTOInventoryInstallation Current
        {
            get { return _current; }
        }

        public string DatabaseFile { get; private set; }

        public bool IsInstalled
        {
            get { return DatabaseFile.IsNotEmpty(); }
        }

        public Version Version { get; private set; }

        public bool IsEnterpriseMode { get; private set; }

        /// <summary>
        /// Opens the key anew: Mono's registry keeps the values of a key left open and would not see
        /// them change.
        /// </summary>
        internal void Refresh()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(KeyName))
            {
                Version version;
                Version = key != null && Version.TryParse(key.GetValue("Version").AsString(), out version) ? version : new Version();
                IsEnterpriseMode = key != null && key.GetValue("Mode").AsString().EqualsIgnoreCase("Enterprise");
                DatabaseFile = key == null ? string.Empty : key.GetValue("Database").AsString();
            }
        }

        public override string ToString()
        {
            return IsInstalled ? "version {0}{1}, database {2}".FormatWith(Version, IsEnterpriseMode ? " (enterprise mode)" : string.Empty, DatabaseFile) : "not installed";
        }
    }
}
