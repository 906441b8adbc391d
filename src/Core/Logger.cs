using System;
using System.Globalization;
using System.IO;

namespace EvroLin.Core
{
    /// <summary>
    /// Appends dated lines to one log file a day under Paths.LogsDir. Logging never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly object Sync = new object();

        public static void Debug(string message) { Write(LogLevel.Debug, message, null); }

        public static void Info(string message) { Write(LogLevel.Info, message, null); }

        public static void Warn(string message) { Write(LogLevel.Warning, message, null); }

        public static void Error(string message, Exception ex = null) { Write(LogLevel.Error, message, ex); }

        private static void Write(LogLevel level, string message, Exception ex)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                          + " [" + level.ToString().ToUpperInvariant() + "] " + message
                          + (ex != null ? Environment.NewLine + ex : string.Empty) + Environment.NewLine;
            try
            {
                lock (Sync)
                {
                    // One file a day, e.g. EvroLin_20261213.log.
                    string file = Path.Combine(Paths.EnsureDir(Paths.LogsDir), "EvroLin_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
                    File.AppendAllText(file, line);
                }
            }
            catch
            {
                // A log that cannot be written must not break the caller.
            }
        }
    }
}
