/*
 * Holds the shared-folder settings. Test checks that the folder can be written by creating and
 * deleting a file named after this machine, and stores the outcome in TestError. IsTesting is a
 * flag kept only in memory; StartTesting sets it and Test clears it when done.
 */
using System;
using System.IO;
using QuabeNix.Data;

namespace QuabeNix.Sharing
{
    /// <summary>
    /// The folder consoles share packages in (none: no sharing) and its test's outcome.
    /// </summary>
    public sealed class SharingSettings : SettingsBase
    {
        /// <summary>
        /// Empty by default.
        /// </summary>
        public static readonly Setting<string> PathSetting = new Setting<string>(typeof(SharingSettings), "Path", "");
        public static readonly Setting<bool> CanShareWithSelfSetting = new Setting<bool>(typeof(SharingSettings), "CanShareWithSelf", false);
        public static readonly Setting<bool> RequestFullRefreshSetting = new Setting<bool>(typeof(SharingSettings), "RequestFullRefresh", false);
        /// <summary>
        /// Error.Empty means the last test passed.
        /// </summary>
        public static readonly Setting<Error> TestErrorSetting = new Setting<Error>(typeof(SharingSettings), "TestError", Error.Empty);

        private static readonly SharingSettings _current = new SharingSettings();

        public static SharingSettings Current
        {
            get { return _current; }
        }

        public string Path
        {
            get { return Get(PathSetting); }
            set { Set(PathSetting, value); }
        }

        public bool CanShareWithSelf
        {
            get { return Get(CanShareWithSelfSetting); }
        }

        public bool RequestFullRefresh
        {
            get { return Get(RequestFullRefreshSetting); }
            set { Set(RequestFullRefreshSetting, value); }
        }

        public Error TestError
        {
            get { return Get(TestErrorSetting); }
            private set { Set(TestErrorSetting, value); }
        }

        /// <summary>
        /// Kept in memory, not stored with the settings.
        /// </summary>
        public bool IsTesting { get; private set; }

        public void StartTesting(bool isTesting)
        {
            IsTesting = isTesting;
        }

        public void Test()
        {
            try
            {
                // Directory.Exists is false for an empty path too, so an empty Path ends as an
                // error.
                if (!Directory.Exists(Path))
                {
                    throw new DirectoryNotFoundException(Path);
                }
                // System.IO.Path is written in full because Path here is the property; the machine
                // name keeps consoles that test the same folder from using the same file.
                var file = System.IO.Path.Combine(Path, Environment.MachineName + ".test");
                File.WriteAllText(file, "");
                File.Delete(file);
                TestError = Error.Empty;
            }
            catch (Exception ex)
            {
                // Any exception is caught and stored, so Test never throws.
                TestError = Error.Create(ex);
            }
            // Runs after both success and failure.
            StartTesting(false);
        }
    }
}
