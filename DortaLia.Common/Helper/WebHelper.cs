using System;
using System.Net;
using System.Text;

namespace DortaLia.Common.Helper
{
    public static class WebHelper
    {
        /// <summary>
        /// HTTP GET; returns the body as UTF-8 text, or null when the request fails (logged without the query, which may hold a password or token).
        /// </summary>
        public static string Get(string url)
        {
            try
            {
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    return client.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                LogHelper.SaveLog("Function:WebHelper.Get;Url:" + url.Split('?')[0] + ";Exception:" + ex.Message);
                return null;
            }
        }
    }
}
