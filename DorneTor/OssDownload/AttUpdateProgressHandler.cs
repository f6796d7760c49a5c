namespace DorneTor.OssDownload
{
    /// <summary>
    /// 附件更新进度通知
    /// </summary>
    /// <param name="progress">0-100</param>
    public delegate void AttUpdateProgressHandler(float progress);
}
