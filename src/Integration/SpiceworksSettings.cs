using System;
using QuabeNix.Data;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    public sealed class SpiceworksSettings : SettingsBase
    {
        public static Setting<string> UserNameSetting { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public static Setting<int> PortSetting { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public static Setting<string> HostNameSetting { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public static Setting<string> PasswordSetting { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public static Setting<bool> UseSSLSetting { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public static SpiceworksSettings Current { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public bool IsRunning { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public bool DoManualSync { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public bool RestartSync { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public bool IsChanged { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public bool IsConfigured { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public string RequestGroupSync { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public bool IsEnabled { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public TimeSpan SyncInterval { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public DateTime? LastSync { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public DateTime? SyncErrorTime { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public int CurrentSyncTotalGroups { set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public int CurrentSyncedGroups { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public int SyncedGroups { set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public int SyncedComputers { set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public Error SyncError { set { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public SpiceworksServer Server { get { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); } }
        public void Reconnect() { throw new System.NotImplementedException("Spiceworks sync: SpiceworksCacheThread fills the local cache of Spiceworks groups and computers"); }
    }
}
