/*
 * Provides an IDevice implementation whose class body declares no members of its own.
 */
using CalveRen.Interface;

namespace CalveRen.Bussiness
{
    public class DeviceBussiness : IDevice
    {
    }
}
