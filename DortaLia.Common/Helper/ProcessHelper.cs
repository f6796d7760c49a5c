/*
 * Process queries: the instances of this program, and whether any process runs an executable from
 * the rehabilitation download folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DortaLia.Common.Helper
{
    public static class ProcessHelper
    {
        /// <summary>
        /// 与本进程同名的进程（包括本进程）
        /// </summary>
        public static Process[] GetProcessesByMyself()
        {
            // Includes the calling process, so a length above 1 means another instance is running.
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
        }

        /// <summary>
        /// 是否有从康复下载目录启动的程序正在运行
        /// </summary>
        public static bool HasRehabExeRunning()
        {
            // CurSetting must already be set.
            string folder = Path.GetFullPath(GloabInfo.CurSetting.RehabilitationDownloadPath);
            return Process.GetProcesses().Any(p =>
            {
                try
                {
                    // Matches by path prefix, case-insensitively, and compares against the full
                    // executable path.
                    return p.MainModule.FileName.StartsWith(folder, StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    // Processes of other users or of the system cannot be read.
                    return false;
                }
            });
        }
    }
}
