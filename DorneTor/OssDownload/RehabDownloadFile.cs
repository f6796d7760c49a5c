using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DorneTor.OssDownload
{
    /// <summary>
    /// The rehabilitation download: as CourseDownloadFile, reporting progress from 0 to 1 and the
    /// speed of the last file in bytes per second.
    /// </summary>
    public class RehabDownloadFile : CourseDownloadFile
    {
        private readonly Action<float, long> callback;
        // Runs from construction, which the view models do right before Start.
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public RehabDownloadFile(string name, string configPath, List<string> urls, Action<float, long> callback)
            : base(name, configPath, urls, null)
        {
            this.callback = callback;
        }

        protected override void Report(int finished, int total, long bytes)
        {
            double seconds = Math.Max(watch.Elapsed.TotalSeconds, 0.001);
            watch.Restart();
            callback(total == 0 ? 1f : (float)finished / total, (long)(bytes / seconds));
        }
    }
}
