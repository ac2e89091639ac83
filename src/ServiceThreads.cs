/*
 * Runs background service threads that keep file records, deployment notifications, registry
 * settings, repository tests and retried deployments current. FileDetailsRefresh fills two queues
 * from data events, from a watcher on the repository folder and from a periodic refill, then
 * drains them with existence checks first. NotifyRefreshDeploymentsThread gathers computer names
 * from finished deployment records and passes them in batches to the inventory database.
 * RetryQueue starts at most one waiting package per computer while running deployments stay under
 * a thread limit, and parks the rest until one finishes. Collections shared with event handlers
 * are guarded by locking the collections themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using QuabeNix;
using QuabeNix.Data;
using QuabeNix.Diagnostics;
using QuabeNix.Integration;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy.Integration;
using QuabeNix.ZALVOTODeploy.Packages;
using QuabeNix.Service;
using QuabeNix.Variables;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Refreshes the existence and detail state of file records, one record per loop step, until
    /// both pending queues are empty.
    /// </summary>
    internal class FileDetailsRefresh : ServiceThread
    {
        /// <summary>
        /// Records whose details need refreshing; every access outside GetNextDetails' count check
        /// locks the queue itself.
        /// </summary>
        private readonly Queue<FileDetail> PendingDetails = new Queue<FileDetail>();
        /// <summary>
        /// Records whose existence needs rechecking; Execute always drains this queue before
        /// PendingDetails.
        /// </summary>
        private readonly Queue<FileDetail> PendingExists = new Queue<FileDetail>();
        private readonly FileSystemWatcher RepositoryWatcher = new FileSystemWatcher();
        /// <summary>
        /// Maps each UNC server share to its last known existence; keys ignore case, so one share
        /// written in two casings is tracked once.
        /// </summary>
        private readonly Dictionary<String, Boolean> ShareDictionary = new Dictionary<String, Boolean>(StringComparer.OrdinalIgnoreCase);
        private DateTime LastQueueRefill;
        private DateTime LastShareCheck;
        /// <summary>
        /// Last seen existence of the repository folder; a flip in either direction triggers one
        /// full exists refresh.
        /// </summary>
        private Boolean RepositoryExists;

        public FileDetailsRefresh() : base(TimeSpan.FromSeconds(1))
        {
            // Seeds the share map from every record so the five-minute share check has a baseline
            // to compare against.
            FileDetail.OpenAll().Where(item => item != null).ForEach(item => AddSharePath(item.ExpandedFilePath));

            FileDetailDataManager.Current.RequestRefreshAllExists();

            FileDetail.Inserted.Published += FileDetailInserted;
            SystemVariable.Inserted.Published += SystemVariableChanged;
            SystemVariable.Updated.Published += SystemVariableChanged;
            CustomVariable.Inserted.Published += CustomVariableChanged;
            CustomVariable.Updated.Published += CustomVariableChanged;
            PerformanceSettings.Current.PropertyChanged.Published += CopyModeChanged;
            RepositorySettings.Current.PropertyChanged.Published += RepositorySettingsChanged;
            RepositoryWatcher.IncludeSubdirectories = true;
            // Watches the whole repository tree for writes, new, deleted and renamed files and
            // folders.
            RepositoryWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName;
            RepositoryWatcher.Created += RepositoryFileChanged;
            RepositoryWatcher.Changed += RepositoryFileChanged;
            RepositoryWatcher.Deleted += RepositoryFileChanged;
            // A rename queues the files beneath both the new and the old path.
            RepositoryWatcher.Renamed += RepositoryFileChanged;
            // RenamedEventArgs.FullPath holds the new name, so the old path is rebuilt into a
            // plain event to queue records still stored under it.
            RepositoryWatcher.Renamed += (sender, e) => RepositoryFileChanged(sender, new FileSystemEventArgs(WatcherChangeTypes.Renamed, Path.GetDirectoryName(e.OldFullPath), Path.GetFileName(e.OldFullPath)));
            // The watcher stays off if the repository folder is missing; it is only restarted when
            // the repository path setting changes.
            StartRepositoryWatcher();
            RepositoryExists = Directory.Exists(RepositorySettings.Current.ExpandedPath);
        }

        private void AddSharePath(String expandedFilePath)
        {
            // Only UNC paths are tracked; local paths never enter the share map.
            if (FileSystem.IsUncSharePath(expandedFilePath))
            {
                var serverShare = FileSystem.GetServerShare(expandedFilePath);

                // Locked, as FileDetailInserted may run on another thread than the share check.
                lock (ShareDictionary)
                {
                    // Only a share's first sighting is stored; later changes to its value come
                    // solely from the periodic check in Execute.
                    if (!String.IsNullOrEmpty(serverShare) && !ShareDictionary.ContainsKey(serverShare))
                    {
                        ShareDictionary[serverShare] = FileSystem.SafeDirectoryExists(serverShare);
                    }
                }
            }
        }

        private void CopyModeChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the actual copy mode triggers the full exists refresh; other
            // performance settings are ignored.
            if (e.HasProperty(PerformanceSettings.ActualCopyModeProperty.Name))
            {
                FileDetailDataManager.Current.RequestRefreshAllExists();
            }
        }

        private void CustomVariableChanged(CustomVariableId id)
        {
            // An id that no longer opens to a variable is ignored.
            var item = CustomVariable.Open(id);

            if (item != null)
            {
                FileDetailDataManager.Current.RequestRefreshDetails(item);
            }
        }

        /// <summary>
        /// Each pass refills the queues at most every 10 seconds, rechecks shares at most every 5
        /// minutes, then handles one record and loops. An exception is logged and the loop goes on;
        /// the failed record is already dequeued, so it comes back only through a later refill or
        /// event.
        /// </summary>
        protected override void Execute()
        {
            while (true)
            {
                try
                {
                    Boolean exists;

                    if (LastQueueRefill.Elapsed().TotalSeconds > 10)
                    {
                        exists = Directory.Exists(RepositorySettings.Current.ExpandedPath);

                        // For example, if the folder was present and is now gone, false differs
                        // from true, so all exists flags are refreshed once and the new state is
                        // stored.
                        if (exists != RepositoryExists)
                        {
                            FileDetailDataManager.Current.RequestRefreshAllExists();
                            RepositoryExists = exists;
                        }

                        RefillQueue();
                    }

                    if (LastShareCheck.Elapsed().TotalMinutes > 5)
                    {
                        Log.Current.Debug("FileDetailsRefresh - Restarting check for shared files");

                        List<String> keys;

                        // Keys are copied under the lock so the slow share lookups below run
                        // without holding it.
                        lock (ShareDictionary)
                        {
                            keys = new List<String>(ShareDictionary.Keys);
                        }

                        foreach (var key in keys)
                        {
                            Log.Current.Debug("FileDetailsRefresh - checking existence of {0}", key);

                            var result = FileSystem.SafeDirectoryExists(key);

                            lock (ShareDictionary)
                            {
                                // Only a change is acted on: a share stored as true that now
                                // reports false is logged, its records are asked to refresh, and
                                // false is stored.
                                if (result != ShareDictionary[key])
                                {
                                    Log.Current.Debug("FileDetailsRefresh - Share {0} exists changed to {1}", key, result);
                                    FileDetailDataManager.RequestRefreshShareExists(key);
                                    ShareDictionary[key] = result;
                                }
                            }
                        }

                        // Set after every key is checked, so the next five-minute wait counts from
                        // the end of this check.
                        LastShareCheck = DateTime.Now;
                    }

                    var detail = GetNextExists();

                    if (detail == null)
                    {
                        detail = GetNextDetails();

                        if (detail == null)
                        {
                            // Both queues are empty, so Execute returns and waits for its next run
                            // from the base thread.
                            break;
                        }

                        detail.RefreshDetails();
                    }
                    else
                    {
                        detail.RefreshExists();
                    }
                }
                catch (Exception exception)
                {
                    Log.Current.Debug(exception);
                }
            }
        }

        [CanBeNull]
        private FileDetail GetNextDetails()
        {
            if (PendingDetails.Count > 0)
            {
                lock (PendingDetails)
                {
                    return PendingDetails.Dequeue();
                }
            }

            return null;
        }

        [CanBeNull]
        private FileDetail GetNextExists()
        {
            if (PendingExists.Count > 0)
            {
                lock (PendingExists)
                {
                    return PendingExists.Dequeue();
                }
            }

            return null;
        }

        /// <summary>
        /// A new record is queued for both an existence and a details refresh, and its share, if
        /// any, is registered.
        /// </summary>
        private void FileDetailInserted(FileDetailId id)
        {
            var detail = FileDetail.Open(id);

            if (detail != null)
            {
                lock (PendingExists)
                {
                    PendingExists.Enqueue(detail);
                }

                lock (PendingDetails)
                {
                    PendingDetails.Enqueue(detail);
                }

                AddSharePath(detail.ExpandedFilePath);
            }
        }

        /// <summary>
        /// Adds every record the data layer reports as needing a refresh, skipping ids already
        /// queued so repeated refills do not pile up duplicates. Both locks are taken in the same
        /// order as FileDetailInserted and RepositoryFileChanged take them one at a time.
        /// </summary>
        private void RefillQueue()
        {
            LastQueueRefill = DateTime.Now;

            lock (PendingExists)
            {
                lock (PendingDetails)
                {
                    var skipIds = PendingExists.Select(item => item.Id).ToHashSet();

                    FileDetail.OpenAllNeedingExistsRefresh()
                        .Where(item => !skipIds.Contains(item.Id))
                        .ForEach(item => PendingExists.Enqueue(item));

                    // The same set is reused, now holding the ids already in the details queue.
                    skipIds.ResetWith(PendingDetails.Select(item => item.Id));

                    FileDetail.OpenAllNeedingDetailsRefresh()
                        .Where(item => !skipIds.Contains(item.Id))
                        .ForEach(item => PendingDetails.Enqueue(item));
                }
            }
        }

        private void RepositoryFileChanged(object sender, FileSystemEventArgs e)
        {

            // A change to a folder queues every record whose path starts with that folder's path,
            // compared without case; items are added without checking for ones already queued.
            foreach (var detail in FileDetail.OpenAll().Where(item => item != null))
            {
                if (detail.ExpandedFilePath.StartsWithIgnoreCase(e.FullPath))
                {
                    lock (PendingExists)
                    {
                        PendingExists.Enqueue(detail);
                    }

                    lock (PendingDetails)
                    {
                        PendingDetails.Enqueue(detail);
                    }
                }
            }
        }

        private void RepositorySettingsChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.HasProperty(RepositorySettings.ExpandedPathProperty.Name))
            {
                FileDetailDataManager.Current.RequestRefreshAllExists();
                // The watcher is pointed at the new path, or left off if that folder does not
                // exist.
                StartRepositoryWatcher();
            }
        }

        private void StartRepositoryWatcher()
        {
            try
            {
                // Events are turned off before the path changes, so no event is raised for the old
                // path once the new one is set.
                RepositoryWatcher.EnableRaisingEvents = false;

                var expandedPath = RepositorySettings.Current.ExpandedPath;

                if (Directory.Exists(expandedPath))
                {
                    RepositoryWatcher.Path = expandedPath;
                    RepositoryWatcher.EnableRaisingEvents = true;
                }
            }
            catch (Exception exception)
            {
                // A failure leaves the watcher off and is logged as a warning rather than stopping
                // the thread.
                Log.Current.Warning(exception);
            }
        }

        private void SystemVariableChanged(SystemVariableId id)
        {
            var item = SystemVariable.Open(id);

            if (item != null)
            {
                FileDetailDataManager.Current.RequestRefreshDetails(item);
            }
        }
    }

    /// <summary>
    /// Sends batches of finished deployment computers to the inventory database so it can refresh
    /// their deployments.
    /// </summary>
    internal class NotifyRefreshDeploymentsThread : ServiceThread
    {
        /// <summary>
        /// Lowest inventory installation version this thread will run against.
        /// </summary>
        private static readonly Version _RequiredDeployVersion = new Version(7, 0, 0, 0);
        /// <summary>
        /// Static so Enqueue can be called without an instance; names may repeat here and are
        /// merged in GetQueued.
        /// </summary>
        private static readonly List<String> PendingComputers = new List<String>();
        /// <summary>
        /// Set when the license switches to enterprise mode, asking the next pass to request a
        /// refresh of every deployment.
        /// </summary>
        private Boolean _refreshAll;

        public NotifyRefreshDeploymentsThread() : base(TimeSpan.FromSeconds(2))
        {
            DeploymentComputer.Inserted.Published += InsertedOnPublished;
            DeploymentComputer.Updated.Published += InsertedOnPublished;
            ProductLicense.Current.PropertyChanged.Published += PropertyChangedOnPublished;
        }

        protected override Boolean CanExecute()
        {
            // All four must hold; otherwise Execute is not meant to run.
            return ProductLicense.Current.IsEnterpriseMode &&
                ZALVOTOInventoryInstallation.Current.IsInstalled &&
                ZALVOTOInventoryInstallation.Current.IsEnterpriseMode &&
                ZALVOTOInventoryInstallation.Current.Version >= _RequiredDeployVersion;
        }

        public static void Enqueue(String computer)
        {
            lock (PendingComputers)
            {
                PendingComputers.Add(computer);
            }
        }

        protected override void Execute()
        {
            var computers = GetQueued();
            var refreshAll = _refreshAll;

            // With no computers and no full refresh pending, the database is not called at all.
            if (computers.IsEmpty() && !refreshAll)
            {
                return;
            }

            // The flag is cleared before the notify call, so a full refresh requested while it runs
            // is kept; if it throws, the computers and the full refresh are tried again on the next
            // pass.
            _refreshAll = false;

            try
            {
                ZALVOTOInventoryDatabase.Current.NotifyRefreshDeployments(computers, refreshAll);
            }
            catch
            {
                // On failure the taken names are queued again and the full refresh flag is
                // restored, then the exception is passed on.
                computers.ForEach(Enqueue);
                _refreshAll |= refreshAll;
                throw;
            }
        }

        private static List<String> GetQueued()
        {
            lock (PendingComputers)
            {
                // Duplicates are dropped ignoring case: PC1, pc1, PC2 becomes PC1, PC2, keeping
                // the first spelling.
                var result = PendingComputers.Distinct(StringComparer.OrdinalIgnoreCase).ToList();

                PendingComputers.Clear();

                return result;
            }
        }

        private void InsertedOnPublished(DeploymentComputerId id)
        {
            // Only finished deployment records with a non-empty computer name are queued.
            if (DeploymentComputer.GetIsFinished(id))
            {
                var computerName = DeploymentComputer.GetComputerName(id);

                if (!String.IsNullOrEmpty(computerName))
                {
                    Enqueue(computerName);
                }
            }
        }

        private void PropertyChangedOnPublished(Object sender, PropertyChangedEventArgs e)
        {
            // Acts only when the changed property is enterprise mode and the license is now in
            // that mode, so leaving it does nothing.
            if (ProductLicense.Current.IsEnterpriseMode && e.HasProperty(AAProductLicense.IsEnterpriseModeProperty.Name))
            {
                _refreshAll = true;
            }
        }
    }

    /// <summary>
    /// Passes the current inventory installation to the base thread and adds nothing else.
    /// </summary>
    internal class ZALVOTOSiblingThread : ZALVOTOSiblingThreadBase
    {
        public ZALVOTOSiblingThread() : base(ZALVOTOInventoryInstallation.Current)
        {
        }
    }

    internal class RegistrySettingsLoad : ServiceThread
    {
        public RegistrySettingsLoad() : base(TimeSpan.FromSeconds(10))
        {
        }

        protected override void Execute()
        {
            // Each run reloads the database manager's settings from the registry.
            DatabaseManager.Current.LoadSettingsFromRegistry();
        }
    }

    internal sealed class RepositoryTestThread : ServiceThread
    {
        /// <summary>
        /// Set at construction, so without an active test the first timed test comes five minutes
        /// after start.
        /// </summary>
        private DateTime _lastRun = DateTime.Now;

        public RepositoryTestThread() : base(TimeSpan.FromSeconds(5))
        {
            RepositorySettings.Current.StartTesting(true);
            RepositorySettings.Current.PropertyChanged.Published += RepositorySettingsPropertyChanged;
        }

        protected override void Execute()
        {
            // Tests on every run while testing is flagged, otherwise at most once every five
            // minutes.
            if (RepositorySettings.Current.IsTesting || _lastRun.Elapsed().TotalMinutes >= 5)
            {
                _lastRun = DateTime.Now;
                RepositorySettings.Current.Test();
            }
        }

        private void RepositorySettingsPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // A change to the testing flag runs the thread at once instead of waiting out its
            // interval.
            if (e.HasProperty(RepositorySettings.IsTestingSetting.Property.Name))
            {
                RunImmediately();
            }
        }
    }

    /// <summary>
    /// Runs waiting retry packages for computers, limited by the deployment and server thread
    /// settings.
    /// </summary>
    internal class RetryQueue : ServiceThread
    {
        /// <summary>
        /// Retry deployments started by this thread; its lock also guards _queue.
        /// </summary>
        private readonly List<RetryQueueComputerDeployment> _deployments = new List<RetryQueueComputerDeployment>();
        /// <summary>
        /// Packages that found no free slot in the last pass, started one by one as deployments
        /// finish.
        /// </summary>
        private readonly Queue<RetryQueuePackage> _queue = new Queue<RetryQueuePackage>();
        /// <summary>
        /// Time of the last full pass, stored as LastTry on computers started then.
        /// </summary>
        private DateTime _lastExecute = DateTime.Now;

        public RetryQueue() : base(TimeSpan.FromMinutes(1))
        {
        }

        /// <summary>
        /// Called when a deployment finishes on a computer. An offline failure queues the package
        /// for retry; any other result deletes that package's retry entries for the computer and
        /// tries the computer's oldest remaining package, unless one is already running, then
        /// stamps LastTry.
        /// </summary>
        public static void ComputerFinished(RunningDeploymentComputer computer)
        {
            RetryQueuePackageDataManager.Current.UpdateIsRunning(computer.Deployment.Deployment.PackageId, computer.Target.Name);

            if (computer.Runner.IsOfflineException(computer.Exception))
            {
                RetryQueuePackage.Enqueue(computer.Deployment.Deployment, computer.Target.Name, computer.Deployment.Deployment.PackageId);
            }
            else
            {
                var packages = RetryQueuePackage.DataManager.Get(computer.Deployment.Deployment.PackageId, computer.Target.Name);

                if (packages != null)
                {
                    foreach (var package in packages)
                    {
                        package.Delete();
                    }
                }

                var retryComputer = RetryQueueComputer.DataManager.Open(computer.Target.Name);

                if (retryComputer != null && !retryComputer.IsAlreadyRunning)
                {
                    var queue = RetryQueuePackage.DataManager.OpenAll(retryComputer.Id).ToList();

                    if (queue.Any())
                    {
                        var package = queue.OrderBy(item => item.Created).First();

                        package.TryNow();
                    }

                    retryComputer.LastTry = DateTime.Now;
                    retryComputer.Save();
                }
            }
        }

        protected override void Execute()
        {
            // Expired packages are removed on every pass, even outside enterprise mode.
            RetryQueuePackageDataManager.Current.RemoveExpiredPackages();

            if (ProductLicense.Current.IsNotEnterpriseMode)
            {
                return;
            }

            _lastExecute = DateTime.Now;

            // Least recently tried computers come first, so they take the free slots before others
            // are parked.
            var computers = RetryQueueComputerDataManager.Current
                .GetRetryComputers()
                .OrderBy(item => item.LastTry);

            // For example, 10 deployment threads and 4 server threads give a limit of 4.
            var threads = Math.Min(PerformanceSettings.Current.MaxDeploymentThreads, PerformanceSettings.Current.MaxServerThreads);

            lock (_deployments)
            {
                // Ids of packages not tied to a deployment this thread started are passed to
                // UpdateIsRunning.
                var runningPackages = RetryQueuePackageDataManager.Current.GetAllIds()
                    .Except(_deployments.Select(item => item.RetryPackage.Id));

                RetryQueuePackageDataManager.Current.UpdateIsRunning(runningPackages);

                // The waiting queue is rebuilt from scratch on each pass.
                _queue.Clear();

                foreach (var computer in computers)
                {
                    if (!computer.IsAlreadyRunning)
                    {
                        // A computer that already has a deployment from this thread gets no second
                        // one.
                        if (!_deployments.Select(item => item.RetryPackage.RetryQueueComputerId).Contains(computer.Id))
                        {
                            var packages = RetryQueuePackage.OpenAll(computer.Id).OrderBy(item => item.Created);

                            if (packages.Any())
                            {
                                // Takes the oldest package that is not running and has
                                // deployments.
                                var package = packages.FirstOrDefault(item => !item.IsRunning && item.HasDeployments);

                                if (package != null)
                                {
                                    // For example, with a limit of 4 and 4 running, the package
                                    // waits in _queue.
                                    if (_deployments.Count < threads)
                                    {
                                        StartRetryDeployment(package, computer);
                                    }
                                    else
                                    {
                                        _queue.Enqueue(package);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offline failures re-queue the package, other results try it now; then the finished
        /// deployment frees its slot and the oldest waiting package takes it.
        /// </summary>
        private void RetryDeploymentFinished(Object sender, EventArgs eventArgs)
        {
            var deployment = sender as RetryQueueComputerDeployment;

            if (deployment != null)
            {
                if (deployment.Runner.IsOfflineException(deployment.Runner.Status.Error))
                {
                    deployment.RetryPackage.Enqueue();
                }
                else
                {
                    deployment.RetryPackage.TryNow();
                }

                lock (_deployments)
                {
                    _deployments.Remove(deployment);

                    if (_queue.Any())
                    {
                        var package = _queue.Dequeue();

                        var computer = RetryQueueComputer.Open(package.RetryQueueComputerId);

                        StartRetryDeployment(package, computer);
                    }
                }
            }
        }

        /// <summary>
        /// Callers hold the _deployments lock. The handler is subscribed before Start, and the
        /// deployment is counted only after Start succeeds; a failure is logged and uses no slot.
        /// </summary>
        private void StartRetryDeployment(RetryQueuePackage retryPackage, RetryQueueComputer retryComputer)
        {
            Log.Current.Debug("Starting retry queue deployment for ReteryQueueComputerId " + retryPackage.RetryQueueComputerId);

            try
            {
                var retryDeployment = new RetryQueueComputerDeployment(retryPackage);

                retryDeployment.Finished.Subscribe(RetryDeploymentFinished);
                retryDeployment.Start();
                _deployments.Add(retryDeployment);
                retryComputer.LastTry = _lastExecute;
                retryComputer.Save();
            }
            catch (Exception exception)
            {
                Log.Current.Error(exception, "Unable to start retry attempt");
            }
        }
    }
}
