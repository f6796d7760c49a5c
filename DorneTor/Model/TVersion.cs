/*
 * Carries a client version as one settable string, with no parsing or comparison.
 */
namespace DorneTor.Model
{
    /// <summary>
    /// 客户端版本
    /// </summary>
    public class TVersion
    {
        public string VersionNumber { get; set; }
    }
}
