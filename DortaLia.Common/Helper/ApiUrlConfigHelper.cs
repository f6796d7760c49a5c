/*
 * Loads Configs\ApiUrl.config once, on first use of the class, and looks up appSettings entries by
 * key.
 */
using System;
using System.Configuration;
using System.IO;

namespace DortaLia.Common.Helper
{
    /// <summary>
    /// Reads the service addresses from Configs\ApiUrl.config beside the program.
    /// </summary>
    public static class ApiUrlConfigHelper
    {
        /// <summary>
        /// Opened a single time; later edits to the file while the client runs are not seen.
        /// </summary>
        private static readonly Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
        {
            ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs", "ApiUrl.config")
        }, ConfigurationUserLevel.None);

        /// <summary>
        /// 客户端类型，传给启动的程序
        /// </summary>
        public static int clientType => int.Parse(GetApiUrlValue("clientType"));

        public static string GetApiUrlValue(string key)
        {
            // A missing key gives null.
            return config.AppSettings.Settings[key]?.Value;
        }
    }
}
