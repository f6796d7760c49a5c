namespace CalveRen.Interface
{
    /// <summary>
    /// 基础业务
    /// </summary>
    public interface IBasic
    {
        /// <summary>
        /// 网络是否连接正常
        /// </summary>
        bool NetWorkSatatus();
    }
}
