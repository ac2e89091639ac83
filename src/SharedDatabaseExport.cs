/*
 * Three background service threads keep shared data in step: one exports the local database, one
 * imports shared data, and one tests the sharing setup. Export and import both listen for any
 * SharingSettings property change and hold off their work until 30 seconds have passed since the
 * latest one, so a burst of edits triggers no work halfway through. Import also does a full
 * refresh every 24 hours or on request, and treats SQLite busy errors as handled. The test thread
 * tests on each pass while testing is in progress, every five minutes otherwise, and at once when
 * the license changes.
 */
namespace QuabeNix.ZALVOTODeploy
{
    using System;
    using System.ComponentModel;
    using QuabeNix.ZALVOTODeploy.Sharing;
    using QuabeNix.Sharing;


    internal class SharedDatabaseExport : QuabeNix.Service.ServiceThread
    {
        private static readonly int IntervalSeconds;
        /// <summary>
        /// Fixed once at type initialization: 30 seconds, or 5 when CanShareWithSelf is set then.
        /// Later changes to that setting do not alter the interval.
        /// </summary>
        static SharedDatabaseExport( )
        {
            IntervalSeconds=30;
            if(SharingSettings.Current.CanShareWithSelf)
            {
                IntervalSeconds=5;
            }
        }

        private DateTime _lastPathChanged=DateTime.MinValue;
        private object _lockLastPathChanged=new object();


        public SharedDatabaseExport()
            : base(TimeSpan.FromSeconds(IntervalSeconds))
        {
            SharingSettings.Current.PropertyChanged.Published+=this.PropertyChanged_Published;
        }


        protected override void Execute()
        {
            lock(this._lockLastPathChanged)
            {
                // Compares against UTC, which the handler below also uses. While _lastPathChanged
                // is still MinValue the difference is huge, so export runs from the first pass.
                if(DateTime.UtcNow-this._lastPathChanged>TimeSpan.FromSeconds(30) )
                {
                    new SharedDatabaseExporter().Export();
                }
            }
        }


        private void PropertyChanged_Published(object sender, PropertyChangedEventArgs e)
        {
            lock(this._lockLastPathChanged )
            {
                this._lastPathChanged=DateTime.UtcNow;
            }
        }
    }


    internal class SharedDatabaseImport : QuabeNix.Service.ServiceThread
    {
        private static readonly int IntervalSeconds;
        private static readonly TimeSpan PathChangeWait;
        static SharedDatabaseImport( )
        {
            IntervalSeconds=30;
            PathChangeWait=TimeSpan.FromSeconds(30);
            if(SharingSettings.Current.CanShareWithSelf)
            {
                IntervalSeconds=5;
            }
        }

        private DateTime _lastFullRefresh;
        private DateTime _lastPathChanged=DateTime.MinValue;
        private object _lockLastPathChanged=new object();


        public SharedDatabaseImport()
            : base(TimeSpan.FromSeconds(IntervalSeconds))
        {
            SharingSettings.Current.PropertyChanged.Published+=this.PropertyChanged_Published;
        }


        protected override void Execute()
        {
            lock(this._lockLastPathChanged)
            {
                // A pending RequestFullRefresh skips the 30-second wait, so a requested refresh is
                // not held back by a recent settings change.
                if(this._lastPathChanged.Elapsed( )>PathChangeWait ||
                    SharingSettings.Current.RequestFullRefresh )
                {
                    // _lastFullRefresh starts at its default value, so the first import is full;
                    // after that a full import happens every 24 hours or on request.
                    var fullRefresh=this._lastFullRefresh.Elapsed( ).TotalHours>=24 ||
                        SharingSettings.Current.RequestFullRefresh;
                    if(fullRefresh)
                    {
                        // The flag is cleared and the time stamped before Import runs, so the next
                        // scheduled full refresh waits 24 hours even if this import throws.
                        SharingSettings.Current.RequestFullRefresh=false;
                        this._lastFullRefresh=DateTime.Now;
                    }
                    new SharedDatabaseImporter().Import(fullRefresh);
                }
            }
        }


        protected override bool HandleException(Exception ex)
        {
            // Returning true reports a busy SQLite database as handled; every other exception goes
            // to the base handling.
            if(ex is QuabeNix.Data.SQLite.SqliteBusyException )
            {
                return true;
            }
            return base.HandleException(ex);
        }


        private void PropertyChanged_Published(object sender, PropertyChangedEventArgs e)
        {
            lock(this._lockLastPathChanged )
            {
                // The first change is backdated by PathChangeWait so it does not delay the next
                // import. For example, a first event at 10:00:00 stores 09:59:30, and the next
                // pass already sees the wait as elapsed. Every later event restarts the full
                // 30-second wait.
                if(this._lastPathChanged==DateTime.MinValue )
                {
                    this._lastPathChanged=DateTime.Now-PathChangeWait;
                }
                else
                {
                    this._lastPathChanged=DateTime.Now;
                }
            }

            // Only a change that sets RequestFullRefresh to true wakes the thread early; Execute
            // then bypasses the wait because the flag is set.
            if(e.PropertyName.Equals("RequestFullRefresh") &&
                SharingSettings.Current.RequestFullRefresh )
            {
                this.RunImmediately( );
            }
        }
    }


    internal sealed class SharingTestThread : QuabeNix.Service.ServiceThread
    {
        private DateTime _lastRun=DateTime.Now;

        private SharingTestThread( )
            : base(TimeSpan.FromSeconds(1.5))
        {
            // Testing starts at construction, so the 1.5-second passes keep calling Test while
            // IsTesting stays true.
            SharingSettings.Current.StartTesting(true);
            QuabeNix.License.ProductLicense.Current.LicenseChanged.Published+=this.LicenseChanged_Published;
        }

        private void LicenseChanged_Published()
        {
            this.RunImmediately( );
        }

        protected override void Execute()
        {
            // When not testing, _lastRun limits tests to one every five minutes. A license change
            // forces a pass, but that pass still tests only if one of these conditions holds.
            if(SharingSettings.Current.IsTesting ||
                this._lastRun.Elapsed( ).TotalMinutes>=5 )
            {
                this._lastRun=DateTime.Now;
                SharingSettings.Current.Test( );
            }
        }
    }
}
