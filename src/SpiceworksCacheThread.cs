/*
 * Polls once a second and, when allowed, downloads Spiceworks groups and their computers into a
 * local cache, recording progress, counts, last success and last error in SpiceworksSettings.
 * CanExecute makes the decision. It skips while a sync is running or when Spiceworks is not
 * configured. A manual, restart or single-group request runs even when disabled. Otherwise a sync
 * waits 30 seconds after the last connection-setting change and until SyncInterval has passed
 * since the later of the last success and the last error. Execute consumes the request flags,
 * syncs one group or all, and always resets the running state and counters and logs stats
 * afterwards.
 */
namespace QuabeNix.ZALVOTODeploy
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using QuabeNix;
    using QuabeNix.Diagnostics;
    using QuabeNix.ZALVOTODeploy.Integration;
    using QuabeNix.Service;


    internal class SpiceworksCacheThread : ServiceThread
    {
        private static readonly TimeSpan ChangeWait=TimeSpan.FromSeconds(30);
        private DateTime _lastChange=DateTime.MinValue;
        private readonly object _lockLastChange=new object( );

        public SpiceworksCacheThread( )
            : base(TimeSpan.FromSeconds(1))
        {
            // These flags are cleared at startup so a leftover IsRunning value cannot block
            // CanExecute, and no stale request starts a sync at once.
            SpiceworksSettings.Current.IsRunning=false;
            SpiceworksSettings.Current.DoManualSync=false;
            SpiceworksSettings.Current.RestartSync=false;
            // Unsaved setting changes at startup count as a fresh change, so the first scheduled
            // sync waits 30 seconds.
            if(SpiceworksSettings.Current.IsChanged)
            {
                lock(this._lockLastChange )
                {
                    this._lastChange=DateTime.Now;
                }
            }
            SpiceworksSettings.Current.PropertyChanged.Published+=this.OnPropertyChanged;
            this.LogStats( );
        }

        protected override bool CanExecute()
        {
            // IsRunning is set by Execute for the length of a sync and acts as the guard against
            // overlapping runs.
            if(SpiceworksSettings.Current.IsRunning)
            {
                return false;
            }
            if(!SpiceworksSettings.Current.IsConfigured)
            {
                return false;
            }
            // Explicit requests skip the IsEnabled check, the change wait and the interval.
            if(SpiceworksSettings.Current.DoManualSync||
                SpiceworksSettings.Current.RestartSync||
                SpiceworksSettings.Current.RequestGroupSync!=null )
            {
                return true;
            }
            if(!SpiceworksSettings.Current.IsEnabled)
            {
                return false;
            }
            lock(this._lockLastChange )
            {
                // A zero SyncInterval turns off scheduled syncs; only explicit requests above
                // still run.
                if(SpiceworksSettings.Current.SyncInterval==TimeSpan.Zero ||
                    this._lastChange.Elapsed( )<ChangeWait )
                {
                    return false;
                }
            }
            // With neither a success nor an error recorded, the first scheduled sync runs at once.
            var lastSync=SpiceworksSettings.Current.LastSync??SpiceworksSettings.Current.SyncErrorTime;
            if(lastSync==null)
            {
                return true;
            }
            // When both times exist the later one counts. For example, LastSync 09:00, an error at
            // 09:30 and a one-hour interval give a next sync after 10:30.
            if(SpiceworksSettings.Current.LastSync!=null&&
                SpiceworksSettings.Current.SyncErrorTime!=null )
            {
                lastSync=(SpiceworksSettings.Current.LastSync.Value>SpiceworksSettings.Current.SyncErrorTime.Value)
                    ?SpiceworksSettings.Current.LastSync
                    :SpiceworksSettings.Current.SyncErrorTime;
            }
            return (lastSync.Elapsed( )>SpiceworksSettings.Current.SyncInterval);
        }

        protected override void Execute()
        {
            SpiceworksSettings.Current.IsRunning=true;
            try
            {
                try
                {
                    // Each request is read and cleared before the work starts, so a new request
                    // made during this sync survives for the next pass.
                    var requestGroup=SpiceworksSettings.Current.RequestGroupSync;
                    SpiceworksSettings.Current.RequestGroupSync=null;
                    SpiceworksSettings.Current.CurrentSyncTotalGroups=0;
                    SpiceworksSettings.Current.CurrentSyncedGroups=0;
                    SpiceworksSettings.Current.DoManualSync=false;

                    var restartSync=SpiceworksSettings.Current.RestartSync;
                    SpiceworksSettings.Current.RestartSync=false;
                    if(restartSync)
                    {
                        SpiceworksSettings.Current.Reconnect( );
                    }

                    var currentCache=new Spiceworks.SpiceworksCache( );
                    // A single-group sync happens only for a group already in the local cache; a
                    // requested group that is not cached falls through to a full sync.
                    if(requestGroup!=null&&currentCache.Groups.ContainsKey(requestGroup) )
                    {
                        var group=currentCache.Groups[requestGroup];
                        // A cached group with an empty name is fetched again from the server by
                        // CollectionId before its computers are loaded.
                        if(group.Name.IsEmpty( ) )
                        {
                            group=SpiceworksSettings.Current.Server.GetGroup(group.CollectionId, null);
                        }
                        var computers=SpiceworksSettings.Current.Server.GetGroupComputers(group).ToList( );
                        Spiceworks.SpiceworksGroup.RefreshGroup(group, computers);
                    }
                    else
                    {
                        var fullCache=SpiceworksSettings.Current.Server.GetAllGroups( ).ToList( );
                        var downloadedCache=new System.Collections.Generic.Dictionary<int, System.Collections.Generic.IEnumerable<Spiceworks.SpiceworksComputer>>( );

                        SpiceworksSettings.Current.CurrentSyncTotalGroups=fullCache.Count;
                        foreach(var item in fullCache)
                        {
                            // A restart request made during the loop ends this sync early. The
                            // finally block still runs, but LastSync and the error fields stay
                            // unchanged, and the next pass sees RestartSync and reconnects.
                            if(SpiceworksSettings.Current.RestartSync)
                            {
                                return;
                            }
                            // A failure for one group is logged with the group's name and skipped.
                            // That group then has no entry in downloadedCache, while the other
                            // groups still sync.
                            try
                            {
                                downloadedCache[item.CollectionId]=
                                    SpiceworksSettings.Current.Server.GetGroupComputers(item.CollectionId, fullCache);
                                SpiceworksSettings.Current.CurrentSyncedGroups++;
                            }
                            catch(Exception ex)
                            {
                                ex.Data["Group"]=item.FriendlyName;
                                Log.Current.Debug(ex);
                            }
                        }
                        Spiceworks.SpiceworksGroup.Refresh(fullCache, downloadedCache);
                    }

                    // Counts are read back from the local cache after the refresh, and a success
                    // clears any earlier error.
                    SpiceworksSettings.Current.SyncedGroups=Spiceworks.SpiceworksGroup.Count( );
                    SpiceworksSettings.Current.SyncedComputers=Spiceworks.SpiceworksComputer.Count( );
                    SpiceworksSettings.Current.LastSync=DateTime.Now;
                    SpiceworksSettings.Current.SyncErrorTime=null;
                    SpiceworksSettings.Current.SyncError=Error.Empty;
                }
                catch(Exception ex)
                {
                    // On failure the error time is recorded, so the next scheduled attempt waits
                    // SyncInterval from it. RestartSync is also cleared so a failing reconnect
                    // does not repeat on every pass.
                    SpiceworksSettings.Current.RestartSync=false;
                    SpiceworksSettings.Current.SyncErrorTime=DateTime.Now;
                    SpiceworksSettings.Current.SyncError=Error.Create(ex);
                }
            }
            finally
            {
                // Runs on success, on failure and on an early return, so IsRunning never stays
                // true after a pass.
                SpiceworksSettings.Current.CurrentSyncTotalGroups=0;
                SpiceworksSettings.Current.CurrentSyncedGroups=0;
                SpiceworksSettings.Current.IsRunning=false;
                this.LogStats( );
            }
        }


        private void LogStats( )
        {
            Stats.StatsDataManager.Current.Save(
                "SC", DateTime.Now,
                SpiceworksSettings.Current.IsEnabled,
                SpiceworksSettings.Current.IsConfigured,
                Spiceworks.SpiceworksGroupDataManager.Current.GetCount( ),
                Spiceworks.SpiceworksComputerDataManager.Current.GetCount( )
                );
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these connection settings restart the 30-second wait; other property changes do
            // not delay the sync.
            if(e.HasProperty(SpiceworksSettings.UserNameSetting.Property.Name)||
                e.HasProperty(SpiceworksSettings.PortSetting.Property.Name)||
                e.HasProperty(SpiceworksSettings.HostNameSetting.Property.Name)||
                e.HasProperty(SpiceworksSettings.PasswordSetting.Property.Name)||
                e.HasProperty(SpiceworksSettings.UseSSLSetting.Property.Name) )
            {
                lock(this._lockLastChange )
                {
                    this._lastChange=DateTime.Now;
                }
            }
        }
    }
}
