namespace DortaLia.Common
{
    /// <summary>
    /// Answers of the other running clients to the login window's "ask" message.
    /// </summary>
    public static class InterprocessCommunication
    {
        /// <summary>
        /// 已回复的客户端数
        /// </summary>
        public static int ResponseNum { get; set; }

        /// <summary>
        /// 当前帐号是否已在其他客户端登录
        /// </summary>
        public static bool HasCurAccountLogged { get; set; }
    }
}
