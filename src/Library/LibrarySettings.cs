/*
 * Declares the package library settings, each scoped to this type, and exposes them on one shared
 * instance. The two Error settings hold the outcome of the last PackageLibraryServer runs, and the
 * two bool settings are stored flags with setters.
 */
using System;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Library
{
    /// <summary>
    /// ServerAddress: the package library server's, e.g. http://127.0.0.1:8089/.
    /// </summary>
    public sealed class LibrarySettings : SettingsBase
    {
        /// <summary>
        /// Empty by default. Update cannot turn an empty address into a Uri, so updates store an
        /// error until an address is set.
        /// </summary>
        public static readonly Setting<string> ServerAddressSetting = New("ServerAddress", string.Empty);
        /// <summary>
        /// Seven days by default. A library version becomes eligible for auto deploy only once it
        /// is older than this.
        /// </summary>
        public static readonly Setting<TimeSpan> ApprovalDelaySetting = New("ApprovalDelay", TimeSpan.FromDays(7));
        /// <summary>
        /// Error.Empty means the last update succeeded, or that no update has failed yet.
        /// </summary>
        public static readonly Setting<Error> UpdateErrorSetting = New("UpdateError", Error.Empty);
        public static readonly Setting<bool> ConsolePerformUpdateSetting = New<bool>("ConsolePerformUpdate");
        public static readonly Setting<Error> AutoDeployApprovalErrorSetting = New("AutoDeployApprovalError", Error.Empty);
        public static readonly Setting<bool> ConsolePerformAutoDeployApprovalSetting = New<bool>("ConsolePerformAutoDeployApproval");

        private static readonly LibrarySettings _current = new LibrarySettings();

        public static LibrarySettings Current
        {
            get { return _current; }
        }

        public string ServerAddress { get { return Get(ServerAddressSetting); } set { Set(ServerAddressSetting, value); } }
        /// <summary>
        /// Read-only here, unlike the other settings.
        /// </summary>
        public TimeSpan ApprovalDelay { get { return Get(ApprovalDelaySetting); } }
        public Error UpdateError { get { return Get(UpdateErrorSetting); } set { Set(UpdateErrorSetting, value); } }
        public bool ConsolePerformUpdate { get { return Get(ConsolePerformUpdateSetting); } set { Set(ConsolePerformUpdateSetting, value); } }
        public Error AutoDeployApprovalError { get { return Get(AutoDeployApprovalErrorSetting); } set { Set(AutoDeployApprovalErrorSetting, value); } }
        public bool ConsolePerformAutoDeployApproval { get { return Get(ConsolePerformAutoDeployApprovalSetting); } set { Set(ConsolePerformAutoDeployApprovalSetting, value); } }

        /// <summary>
        /// Scopes every setting to this type, with the type's default value unless one is given.
        /// </summary>
        private static Setting<T> New<T>(string name, T defaultValue = default(T))
        {
            return new Setting<T>(typeof(LibrarySettings), name, defaultValue);
        }
    }
}
