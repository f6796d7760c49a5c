using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using DortaLia.Common.Helper;

namespace DorneTor.OssDownload
{
    /// <summary>
    /// Downloads a list of URLs into the folder of the config file, each to its URL's path below
    /// that folder. The config file lists the URLs already finished, so a stopped download resumes
    /// without fetching them again.
    /// </summary>
    public class CourseDownloadFile
    {
        private readonly string configPath;
        private readonly List<string> urls;
        private readonly Action<int, int> callback;
        private volatile bool stopped;

        public string Name { get; }

        /// <param name="callback">finished and total count of URLs, after each file</param>
        public CourseDownloadFile(string name, string configPath, List<string> urls, Action<int, int> callback)
        {
            Name = name;
            this.configPath = configPath;
            this.urls = urls;
            this.callback = callback;
        }

        /// <summary>
        /// Begins the download on a background thread of its own and returns true; false when Stop was
        /// called before (a stopped download resumes with a new instance). The last report has
        /// finished == total, also when nothing was left to fetch; a file that cannot be fetched is
        /// logged and ends the download, with no last report.
        /// </summary>
        public bool Start()
        {
            if (stopped) return false;
            new Thread(Download) { IsBackground = true }.Start();
            return true;
        }

        private void Download()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(configPath));
            Directory.CreateDirectory(folder);
            List<string> done = File.Exists(configPath) ? File.ReadAllLines(configPath).ToList() : new List<string>();
            List<string> missing = urls.Where(u => !done.Contains(u)).ToList();
            int finished = urls.Count - missing.Count;
            foreach (string url in missing)
            {
                if (stopped) return;
                string path = Path.Combine(folder, new Uri(url).LocalPath.TrimStart('/'));
                try
                {
                    DownloadHelper.DownloadFromAliYunOss(url, path);
                }
                catch (Exception ex) when (ex is WebException || ex is IOException)
                {
                    // A throw on this thread would end the client.
                    LogHelper.SaveLog("Function:CourseDownloadFile.Start;Url:" + url + ";Exception:" + ex.ToString());
                    return;
                }
                File.AppendAllText(configPath, url + Environment.NewLine);
                if (stopped) return;
                Report(++finished, urls.Count, new FileInfo(path).Length);
            }
            if (missing.Count == 0)
            {
                Report(finished, urls.Count, 0);
            }
            // Done: the next update of the same URLs fetches them again.
            File.Delete(configPath);
        }

        public void Stop()
        {
            stopped = true;
        }

        /// <param name="bytes">size of the file just fetched</param>
        protected virtual void Report(int finished, int total, long bytes)
        {
            callback(finished, total);
        }
    }
}
