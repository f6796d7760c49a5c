using System.Linq;
using System.Net.NetworkInformation;

namespace DortaLia.Common.Helper
{
    public static class NetHelper
    {
        /// <summary>
        /// 网络是否连接正常: some network interface other than loopback (or a tunnel) is up.
        /// </summary>
        public static bool TestConnect()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }
    }
}
