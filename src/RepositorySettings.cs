using System;
using System.IO;
using System.Reflection;
using System.Threading;
using QuabeNix.Data;
using QuabeNix.Variables;

namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// The package repository folder and the result of its last test.
    /// </summary>
    public sealed class RepositorySettings : SettingsBase
    {
        public static readonly Setting<string> PathSetting = new Setting<string>(typeof(RepositorySettings), "Path", string.Empty);
        public static readonly Setting<bool> IsTestingSetting = new Setting<bool>(typeof(RepositorySettings), "IsTesting", false);
        public static readonly Setting<Error> TestErrorSetting = new Setting<Error>(typeof(RepositorySettings), "TestError", Error.Empty);

        private static readonly RepositorySettings _current = new RepositorySettings();

        private string _expandedPath = string.Empty;

        public static RepositorySettings Current
        {
            get { return _current; }
        }

        public static PropertyInfo ExpandedPathProperty
        {
            get { return typeof(RepositorySettings).GetProperty("ExpandedPath"); }
        }

        public string Path
        {
            get { return Get(PathSetting); }
            set { Set(PathSetting, value); ReadExpandedPath(); }
        }

        /// <summary>
        /// A change (of Path, a variable, the registry's value) is published when first read.
        /// </summary>
        public string ExpandedPath
        {
            get { return ReadExpandedPath(); }
        }

        /// <summary>
        /// True while a test is asked for; Test clears it.
        /// </summary>
        public bool IsTesting
        {
            get { return Get(IsTestingSetting); }
        }

        /// <summary>
        /// Why the last test failed; empty when it passed.
        /// </summary>
        public Error TestError
        {
            get { return Get(TestErrorSetting); }
        }

        public void StartTesting(bool isTesting)
        {
            Set(IsTestingSetting, isTesting);
        }

        public void Test()
        {
            var error = Error.Empty;
            try
            {
                Directory.GetFileSystemEntries(ExpandedPath);
            }
            catch (Exception ex)
            {
                error = Error.Create(ex);
            }
            Set(TestErrorSetting, error);
            StartTesting(false);
        }

        private string ReadExpandedPath()
        {
            var path = VariableExpander.Expand(Path, VariableExpander.Load());
            if (Interlocked.Exchange(ref _expandedPath, path) != path)
            {
                PropertyChanged.Publish(this, ExpandedPathProperty.Name);
            }
            return path;
        }
    }
}
