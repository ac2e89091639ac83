/*
 * Runs each service worker on its own background thread, which loops: wait, check for a stop, then
 * run Execute if CanExecute allows. Start finds every concrete subclass by reflection and starts
 * each through StartThread. StartThread records the worker in a shared list, which StopAll empties
 * before signalling, joining and calling Stopping on each worker. Lifecycle order is Start, then
 * StopAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using QuabeNix.Diagnostics;

namespace QuabeNix.Service
{
    /// <summary>
    /// A worker with its own background thread: it waits its interval (or until RunImmediately),
    /// then runs Execute when CanExecute allows. An exception goes to HandleException and the
    /// thread goes on.
    /// </summary>
    public abstract class ServiceThread
    {
        /// <summary>
        /// Workers started through StartThread. Locked on itself, because StartThread, StopAll and
        /// IsAlive can run on different threads.
        /// </summary>
        private static readonly List<ServiceThread> _threads = new List<ServiceThread>();

        private readonly TimeSpan _interval;
        /// <summary>
        /// Set by RunImmediately or StopAll; it wakes one wait, then resets itself.
        /// </summary>
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        /// <summary>
        /// Volatile because StopAll writes it on another thread while Run reads it in its loop.
        /// </summary>
        private volatile bool _isStopping;
        private Thread _thread;

        protected ServiceThread(TimeSpan interval)
        {
            _interval = interval;
        }

        public static bool IsAlive
        {
            get
            {
                lock (_threads)
                {
                    // _thread is assigned before the worker is added, so it is never null here.
                    // After StopAll the list is empty, so this gives false.
                    return _threads.Any(item => item._thread.IsAlive);
                }
            }
        }

        protected virtual bool UseSTAThread
        {
            get { return false; }
        }

        /// <summary>
        /// Creates and starts one instance of every concrete ServiceThread of this assembly; a class
        /// with a static Current of its own type runs that instance.
        /// </summary>
        public static void Start()
        {
            var types = typeof(ServiceThread).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(ServiceThread)) && !type.IsAbstract);
            // Sorting by name gives a fixed start order.
            foreach (var type in types.OrderBy(type => type.Name))
            {
                try
                {
                    var current = type.GetProperty("Current", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    // Passing true lets a non-public parameterless constructor be used. A type
                    // without one throws; the catch logs it and the remaining types still start.
                    var thread = (ServiceThread) (current != null && current.PropertyType == type ? current.GetValue(null) : Activator.CreateInstance(type, true));
                    thread.StartThread();
                    Log.Current.Info("Started thread " + type.Name);
                }
                catch (Exception ex)
                {
                    Log.Current.Error(ex, "Unable to start thread " + type.Name);
                }
            }
        }

        /// <summary>
        /// Ends every thread, waits for each, and calls its Stopping.
        /// </summary>
        public static void StopAll()
        {
            List<ServiceThread> threads;
            lock (_threads)
            {
                // Copying and clearing under the lock lets the joins run outside it.
                threads = _threads.ToList();
                _threads.Clear();
            }
            // Every worker is signalled before any join, so they all wind down in parallel rather
            // than one after another.
            threads.ForEach(item =>
            {
                item._isStopping = true;
                item._wake.Set();
            });
            foreach (var item in threads)
            {
                // Waits at most 10 seconds per worker; Stopping runs even if the thread is still
                // busy after that.
                item._thread.Join(TimeSpan.FromSeconds(10));
                item.Stopping();
                Log.Current.Info("Stopped thread " + item.GetType().Name);
            }
        }

        protected virtual bool CanExecute()
        {
            return true;
        }

        protected abstract void Execute();

        /// <summary>
        /// Logs the exception; true lets the thread go on.
        /// </summary>
        protected virtual bool HandleException(Exception ex)
        {
            Log.Current.Error(ex, GetType().Name);
            return true;
        }

        protected void RunImmediately()
        {
            _wake.Set();
        }

        protected virtual void Stopping()
        {
        }

        private void Run()
        {
            while (true)
            {
                // Returns on timeout or on a signal. With a 10 s interval and RunImmediately at 3
                // s, Execute runs at 3 s and the next wait starts a new 10 s.
                _wake.WaitOne(_interval);
                // Checked only after waking, so a stop requested during Execute takes effect once
                // Execute returns.
                if (_isStopping)
                {
                    return;
                }
                try
                {
                    if (CanExecute())
                    {
                        Execute();
                    }
                }
                catch (Exception ex)
                {
                    // False ends this thread's loop; the worker stays in _threads.
                    if (!HandleException(ex))
                    {
                        return;
                    }
                }
            }
        }

        internal void StartThread()
        {
            _thread = Threads.CreateBackgroundThread(Run, GetType().Name);
            if (UseSTAThread)
            {
                // Apartment state has to be set before the thread is started.
                _thread.SetApartmentState(ApartmentState.STA);
            }
            lock (_threads)
            {
                _threads.Add(this);
            }
            _thread.Start();
        }
    }
}
