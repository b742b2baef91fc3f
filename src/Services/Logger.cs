/*
 * Info and Error both go through Write, which formats one line as date, time, [LEVEL] and message;
 * Error adds the exception's full ToString, stack trace included.
 */
using System;
using System.IO;

namespace NativeFlashLauncher.Services
{
    /// <summary>
    /// Appends timestamped lines to launcher.log in the user's data folder. Logging never throws.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// One lock shared by all threads, so appends from the UI and pool threads never interleave
        /// within this process.
        /// </summary>
        private static readonly object sync = new object();

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", $"{message}: {ex}");
        }

        private static void Write(string level, string message)
        {
            try
            {
                lock (sync)
                {
                    Directory.CreateDirectory(ConfigService.DataFolder);
                    File.AppendAllText(Path.Combine(ConfigService.DataFolder, "launcher.log"),
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}");
                }
            }
            catch { }
        }
    }
}
