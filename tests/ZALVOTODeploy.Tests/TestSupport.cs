/*
 * Gives each test a fresh database in its own folder under the temp directory, keeps registry
 * writes inside that temp tree, and resets the license to free mode when a test is disposed. Its
 * helpers run SQL through short-lived connections. They reach a service thread's non-public
 * members by reflection, so tests can create a thread and run single CanExecute and Execute passes
 * without starting its loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using QuabeNix.Data;
using QuabeNix.License;
using QuabeNix.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuabeNix.ZALVOTODeploy.Tests
{
    /// <summary>
    /// A new database file for each test, a registry of the tests' own, and free mode after each test.
    /// </summary>
    public abstract class TestSupport : IDisposable
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "ZALVOTODeploy.Tests");

        static TestSupport()
        {
            // This runs once, before any test. Pointing MONO_REGISTRY_PATH at this folder sends
            // Mono's registry reads and writes there.
            Directory.CreateDirectory(Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        protected TestSupport()
        {
            // The GUID in 'N' form is 32 hex digits without hyphens, so every test gets a distinct
            // folder and database file; UpdateSchema then creates the tables the tests query.
            Folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            DatabaseSettings.Initialize(Path.Combine(Folder, "Database.db"));
            DatabaseManager.Current.UpdateSchema();
        }

        public string Folder { get; private set; }

        public virtual void Dispose()
        {
            // Without this, a license mode set by one test would carry into the next.
            License(AALicenseMode.Free);
        }

        public static void License(AALicenseMode mode)
        {
            ProductLicense.Current.SetModeForTests(mode);
        }

        public static void Sql(string sql, params object[] args)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                connection.Execute(sql, args);
            }
        }

        /// <summary>
        /// Writes a setting's row, as the console does.
        /// </summary>
        public static void WriteSetting<T>(Setting<T> setting, T value)
        {
            // Insert or replace keys on Name, so writing a setting again overwrites its row.
            Sql("insert or replace into Settings (Name, Value) values (@0, @1)", setting.Key, value);
        }

        public static List<DataRow> Rows(string sql, params object[] args)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query(sql, args);
            }
        }

        public static string Value(string sql, params object[] args)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.QueryString(sql, args);
            }
        }

        /// <summary>
        /// One pass of a thread, as its loop runs it: Execute when CanExecute allows.
        /// </summary>
        public static void Pass(ServiceThread thread)
        {
            if ((bool) Invoke(thread, "CanExecute"))
            {
                Invoke(thread, "Execute");
            }
        }

        public static T Create<T>() where T : ServiceThread
        {
            // The true argument allows a non-public parameterless constructor.
            return (T) Activator.CreateInstance(typeof(T), true);
        }

        public static object Invoke(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception so asserts and test output show it rather
                // than the reflection wrapper.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Waits until the condition holds, or fails after the timeout.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the deadline, so one that holds is accepted even
            // after the timeout; otherwise the loop polls every 100 ms.
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                System.Threading.Thread.Sleep(100);
            }
        }
    }
}
