namespace DortaLia.Common.Model
{
    /// <summary>
    /// 软件权限
    /// </summary>
    public class SoftwarePrivilege
    {
    }

    /// <summary>
    /// 登录返回，Msg为Token
    /// </summary>
    public class UserTokenResponse
    {
        public string Msg { get; set; }
    }

    /// <summary>
    /// 评估项目授权检查结果
    /// </summary>
    public class ModuleResult
    {
        public int RCode { get; set; }
    }
}
