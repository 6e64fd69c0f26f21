/*
 * Write logs at INFO, even with an exception, and WriteE logs at ERROR. All of them go through
 * Append, which lets one writer at a time in this process touch the file. It opens, appends and
 * closes the file on each call.
 */
using System;
using System.IO;

namespace InstInterface
{
    /// <summary>
    /// Appends time-stamped lines to Installer.log in the temp folder.
    /// </summary>
    public static class Logger
    {
        private static readonly object sync = new object();

        private static readonly string logPath = Path.Combine(Path.GetTempPath(), "Installer.log");

        public static void Write(string message)
        {
            Append("INFO", message);
        }

        public static void Write(string message, Exception exception)
        {
            // The exception's ToString, with its stack trace, follows the message after one space.
            Append("INFO", exception == null ? message : message + " " + exception);
        }

        public static void WriteE(string message)
        {
            Append("ERROR", message);
        }

        private static void Append(string level, string message)
        {
            lock (sync)
            {
                // A failed write, such as one to a locked file, throws to the caller.
                File.AppendAllText(logPath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
