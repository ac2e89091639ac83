/*
 * Keeps one shared log: each call formats a line with local time to milliseconds, level and
 * message, and appends it under a lock, opening the file anew every time. The file name is derived
 * from DatabaseSettings.FileName on each write.
 */
using System;
using System.IO;
using QuabeNix.Data;

namespace QuabeNix.Diagnostics
{
    /// <summary>
    /// The text log beside the database: one line per entry with time, level and message. When the
    /// file can't be written the line goes to standard error.
    /// </summary>
    public sealed class Log
    {
        private static readonly Log _current = new Log();

        public static Log Current
        {
            get { return _current; }
        }

        public string FileName
        {
            // Recomputed on every write, so the log follows the database's folder.
            get { return Path.Combine(Path.GetDirectoryName(DatabaseSettings.FileName), "ZALVOTODeploy.log"); }
        }

        public void Debug(string message)
        {
            Write("Debug", message);
        }

        public void Debug(string format, params object[] args)
        {
            Write("Debug", format.FormatWith(args));
        }

        public void Debug(Exception exception)
        {
            Write("Debug", exception.ToString());
        }

        public void Info(string message)
        {
            Write("Info", message);
        }

        public void Warning(Exception exception)
        {
            Write("Warning", exception.ToString());
        }

        public void Error(Exception exception)
        {
            Write("Error", exception.ToString());
        }

        public void Error(Exception exception, string message)
        {
            Write("Error", message + ": " + exception);
        }

        private void Write(string level, string message)
        {
            var line = "{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}".FormatWith(DateTime.Now, level, message, Environment.NewLine);
            // Locking the one instance serialises appends from several threads, so lines do not
            // interleave.
            lock (this)
            {
                try
                {
                    // AppendAllText creates the file when missing and closes it after each line.
                    File.AppendAllText(FileName, line);
                }
                catch (Exception)
                {
                    // Any failure, such as a missing folder or a locked file, sends the line to
                    // standard error, so logging never throws.
                    Console.Error.Write(line);
                }
            }
        }
    }
}
