/*
 * Stores the connection settings and sync state for the group server, each as a setting scoped to
 * this type, and builds the SpiceworksServer client from them. The client is kept together with a
 * fingerprint of the settings it was made from. On every access, Server compares that fingerprint
 * with the current one and rebuilds the client if the SSL flag, host, port, user or password
 * changed. The progress and error properties are plain stored values with getters and setters.
 * Code that writes them and code that reads them share state only through the settings store.
 */
using System;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    /// <summary>
    /// The Spiceworks server to sync with, and the state of the sync that SpiceworksCacheThread
    /// writes for the console to show.
    /// </summary>
    public sealed class SpiceworksSettings : SettingsBase
    {
        /// <summary>
        /// The connection settings are public, so other code can reach the Setting objects
        /// themselves. The sync state settings below are reachable only through the properties.
        /// </summary>
        public static readonly Setting<string> HostNameSetting = New<string>("HostName");
        /// <summary>
        /// Port defaults to 80 whether or not UseSSL is on, so an HTTPS server needs Port set.
        /// </summary>
        public static readonly Setting<int> PortSetting = New("Port", 80);
        public static readonly Setting<bool> UseSSLSetting = New<bool>("UseSSL");
        public static readonly Setting<string> UserNameSetting = New<string>("UserName");
        public static readonly Setting<string> PasswordSetting = New<string>("Password");
        private static readonly Setting<bool> IsEnabledSetting = New<bool>("IsEnabled");
        /// <summary>
        /// Defaults to one hour.
        /// </summary>
        private static readonly Setting<TimeSpan> SyncIntervalSetting = New("SyncInterval", TimeSpan.FromHours(1));
        private static readonly Setting<DateTime?> LastSyncSetting = New<DateTime?>("LastSync");
        private static readonly Setting<DateTime?> SyncErrorTimeSetting = New<DateTime?>("SyncErrorTime");
        /// <summary>
        /// Starts as Error.Empty rather than null.
        /// </summary>
        private static readonly Setting<Error> SyncErrorSetting = New("SyncError", Error.Empty);
        private static readonly Setting<bool> IsRunningSetting = New<bool>("IsRunning");
        private static readonly Setting<bool> DoManualSyncSetting = New<bool>("DoManualSync");
        private static readonly Setting<bool> RestartSyncSetting = New<bool>("RestartSync");
        private static readonly Setting<string> RequestGroupSyncSetting = New<string>("RequestGroupSync");
        private static readonly Setting<int> CurrentSyncTotalGroupsSetting = New<int>("CurrentSyncTotalGroups");
        private static readonly Setting<int> CurrentSyncedGroupsSetting = New<int>("CurrentSyncedGroups");
        private static readonly Setting<int> SyncedGroupsSetting = New<int>("SyncedGroups");
        private static readonly Setting<int> SyncedComputersSetting = New<int>("SyncedComputers");

        private static readonly SpiceworksSettings _current = new SpiceworksSettings();

        /// <summary>
        /// The client and the fingerprint it was built from. Reconnect always replaces both
        /// together.
        /// </summary>
        private SpiceworksServer _server;
        private string _serverConnection;

        public static SpiceworksSettings Current
        {
            get { return _current; }
        }

        public string HostName { get { return Get(HostNameSetting); } set { Set(HostNameSetting, value); } }
        public int Port { get { return Get(PortSetting); } set { Set(PortSetting, value); } }
        /// <summary>
        /// Read-only here, unlike the other connection settings.
        /// </summary>
        public bool UseSSL { get { return Get(UseSSLSetting); } }
        public string UserName { get { return Get(UserNameSetting); } set { Set(UserNameSetting, value); } }
        public string Password { get { return Get(PasswordSetting); } set { Set(PasswordSetting, value); } }
        public bool IsEnabled { get { return Get(IsEnabledSetting); } set { Set(IsEnabledSetting, value); } }
        public TimeSpan SyncInterval { get { return Get(SyncIntervalSetting); } set { Set(SyncIntervalSetting, value); } }
        public DateTime? LastSync { get { return Get(LastSyncSetting); } set { Set(LastSyncSetting, value); } }
        public DateTime? SyncErrorTime { get { return Get(SyncErrorTimeSetting); } set { Set(SyncErrorTimeSetting, value); } }
        public Error SyncError { get { return Get(SyncErrorSetting); } set { Set(SyncErrorSetting, value); } }
        public bool IsRunning { get { return Get(IsRunningSetting); } set { Set(IsRunningSetting, value); } }
        public bool DoManualSync { get { return Get(DoManualSyncSetting); } set { Set(DoManualSyncSetting, value); } }
        public bool RestartSync { get { return Get(RestartSyncSetting); } set { Set(RestartSyncSetting, value); } }

        /// <summary>
        /// The CollectionId of a cached group to sync alone, or null.
        /// </summary>
        public string RequestGroupSync { get { return Get(RequestGroupSyncSetting); } set { Set(RequestGroupSyncSetting, value); } }

        public int CurrentSyncTotalGroups { get { return Get(CurrentSyncTotalGroupsSetting); } set { Set(CurrentSyncTotalGroupsSetting, value); } }
        public int CurrentSyncedGroups { get { return Get(CurrentSyncedGroupsSetting); } set { Set(CurrentSyncedGroupsSetting, value); } }
        public int SyncedGroups { get { return Get(SyncedGroupsSetting); } set { Set(SyncedGroupsSetting, value); } }
        public int SyncedComputers { get { return Get(SyncedComputersSetting); } set { Set(SyncedComputersSetting, value); } }

        public bool IsConfigured
        {
            // Host and user must be non-empty; the password may be empty.
            get { return HostName.IsNotEmpty() && UserName.IsNotEmpty(); }
        }

        /// <summary>
        /// True when the connection settings differ from those the current client was made with.
        /// </summary>
        public bool IsChanged
        {
            // False before any client exists, since _serverConnection stays null until the first
            // Reconnect.
            get { return _serverConnection != null && _serverConnection != Connection; }
        }

        public SpiceworksServer Server
        {
            get
            {
                // Connection is never null, so the first read always builds the client. Later
                // reads rebuild it only after a connection setting has changed.
                if (_serverConnection != Connection)
                {
                    Reconnect();
                }
                return _server;
            }
        }

        /// <summary>
        /// Scopes every setting to this type, with the type's default value unless one is given.
        /// </summary>
        private static Setting<T> New<T>(string name, T defaultValue = default(T))
        {
            return new Setting<T>(typeof(SpiceworksSettings), name, defaultValue);
        }

        private string Connection
        {
            // Produces one string per combination of settings, so any change gives a different
            // string. For example, UseSSL false, host inv, port 80, user admin and password pw
            // give False, inv, 80, admin and pw joined by newlines.
            get { return string.Join("\n", UseSSL, HostName, Port, UserName, Password); }
        }

        public void Reconnect()
        {
            // The fingerprint is taken first, from the same property reads that build the client
            // on the next line.
            _serverConnection = Connection;
            _server = new SpiceworksServer(new Uri("{0}://{1}:{2}/".FormatWith(UseSSL ? "https" : "http", HostName, Port)), UserName, Password);
        }
    }
}
