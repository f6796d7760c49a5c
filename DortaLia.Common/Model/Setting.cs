using System.IO;

namespace DortaLia.Common.Model
{
    /// <summary>
    /// 设置信息; the course and rehabilitation downloads go to folders under DownloadFilePath.
    /// </summary>
    public class Setting
    {
        public int OpMode { get; set; }
        public string DownloadFilePath { get; set; }
        public string CourseDownloadPath => Path.Combine(DownloadFilePath, "Course");
        public string RehabilitationDownloadPath => Path.Combine(DownloadFilePath, "Rehabilitation");
    }
}
