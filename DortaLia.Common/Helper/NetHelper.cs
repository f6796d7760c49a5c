using System.Net.NetworkInformation;

namespace DortaLia.Common.Helper
{
    public static class NetHelper
    {
        /// <summary>
        /// 网络是否连接正常: some network interface other than loopback is up.
        /// </summary>
        public static bool TestConnect()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
