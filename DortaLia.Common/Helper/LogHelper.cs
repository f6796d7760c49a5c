/*
 * Appends timestamped lines to a log file per day and deletes files older than a week. Any failure
 * in either method is swallowed, so logging never throws to its caller.
 */
using System;
using System.IO;

namespace DortaLia.Common.Helper
{
    /// <summary>
    /// Dated log files in a Log folder beside the program.
    /// </summary>
    public static class LogHelper
    {
        private static readonly string LogDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
        /// <summary>
        /// Serializes writers within this process so that lines from different threads do not
        /// collide on the file.
        /// </summary>
        private static readonly object _LogLock = new object();

        public static void SaveLog(string text)
        {
            try
            {
                lock (_LogLock)
                {
                    Directory.CreateDirectory(LogDirectory);
                    // One file per calendar day, named by date; each line starts with the time it
                    // was written.
                    File.AppendAllText(Path.Combine(LogDirectory, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 删除七天前的日志
        /// </summary>
        public static void DeleteLog()
        {
            try
            {
                if (!Directory.Exists(LogDirectory)) return;
                foreach (string file in Directory.GetFiles(LogDirectory, "*.log"))
                {
                    // Age is taken from the last write time, so a day's file that is still being
                    // written to survives.
                    if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-7))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
