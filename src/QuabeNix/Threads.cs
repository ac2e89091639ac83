/*
 * Builds threads with IsBackground set, so a running one does not keep the process from exiting,
 * and gives each a name; the two start helpers return the thread already running.
 */
using System.Threading;

namespace QuabeNix
{
    /// <summary>
    /// Creates named background threads.
    /// </summary>
    public static class Threads
    {
        public static Thread CreateBackgroundThread(ThreadStart start, string name)
        {
            // Not started yet; the caller must call Start on it or use StartBackgroundThread
            // instead.
            return new Thread(start) { IsBackground = true, Name = name };
        }

        public static Thread StartBackgroundThread(ThreadStart start, string name)
        {
            var thread = CreateBackgroundThread(start, name);
            thread.Start();
            return thread;
        }

        public static Thread StartBackgroundThread(ParameterizedThreadStart start, object parameter, string name)
        {
            // Built the same way as CreateBackgroundThread, but with the parameterized delegate so
            // that Start can hand over the parameter.
            var thread = new Thread(start) { IsBackground = true, Name = name };
            thread.Start(parameter);
            return thread;
        }
    }
}
