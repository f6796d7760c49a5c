using System.IO;
using System.Net;

namespace DortaLia.Common.Helper
{
    public static class DownloadHelper
    {
        /// <summary>
        /// Downloads the object at url to path over HTTP (the download hosts serve their objects at
        /// plain URLs), creating the folder; throws on failure.
        /// </summary>
        public static void DownloadFromAliYunOss(string url, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(url, path);
            }
        }
    }
}
