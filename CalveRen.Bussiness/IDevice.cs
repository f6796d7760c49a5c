namespace CalveRen.Interface
{
    /// <summary>
    /// 设备业务
    /// </summary>
    public interface IDevice
    {
    }
}
