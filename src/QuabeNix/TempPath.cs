using System.IO;

namespace QuabeNix
{
    public sealed class TempPath
    {
        private static readonly TempPath _current = new TempPath();

        public static TempPath Current
        {
            get { return _current; }
        }

        /// <summary>
        /// The system's temporary folder, without a trailing separator.
        /// </summary>
        public string GetTempPath
        {
            get { return Path.GetTempPath().TrimEnd(Path.DirectorySeparatorChar); }
        }
    }
}
