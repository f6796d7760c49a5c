using System;
using CalveRen.Container;
using CalveRen.Interface;

namespace CalveRen.Example
{
    /// <summary>
    /// Resolves the business parts through the container that Configs\Unity.config describes.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            IBasic basic = IOCUnityContainer.ResolveContainer<IBasic>("CalveRenContainer");
            Console.WriteLine("Network status: " + basic.NetWorkSatatus());
            IDevice device = IOCUnityContainer.ResolveContainer<IDevice>("CalveRenContainer");
            Console.WriteLine("Device: " + device.GetType().FullName);
        }
    }
}
