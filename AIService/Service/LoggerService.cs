/*
 * Appends timestamped error lines to AIService.log. A static lock serializes writes within the
 * process, and any failure to write is swallowed, so logging never throws to callers. LogFileName
 * is recomputed on every call, so changing LogPath redirects the lines that follow.
 */
using System;
using System.IO;

namespace AIService.Service
{
    public static class LoggerService
    {
        private static readonly object LogLock = new object();

        /// <summary>
        /// The folder of the log file; the temp folder when not set.
        /// </summary>
        public static string LogPath { get; set; }

        public static string LogFileName => Path.Combine(string.IsNullOrEmpty(LogPath) ? Path.GetTempPath() : LogPath, "AIService.log");

        public static void LogError(string aMessage)
        {
            try
            {
                lock (LogLock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFileName));
                    File.AppendAllText(LogFileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [ERROR] " + aMessage + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
