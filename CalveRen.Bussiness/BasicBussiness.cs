/*
 * Exposes network connectivity through IBasic, returning whatever NetHelper.TestConnect reports.
 */
using DortaLia.Common.Helper;
using CalveRen.Interface;
using System.Net.NetworkInformation;

namespace CalveRen.Bussiness
{
    public class BasicBussiness : IBasic
    {
        public bool NetWorkSatatus()
        {
            //判断网络是否连接正常
            if (NetHelper.TestConnect())
            {
                return true;
            }
            // Reached only when the connection test reports false.
            return false;
        }
    }
}
