/*
 * Static state of the running client, shared by every window: the logged-in account, its token,
 * its settings and its privileges. It also defines the fixed paths of the local JSON records, the
 * avatars and the thumbnails. All of these lie under a Data folder beside the program. The static
 * constructor creates the avatar and thumbnail folders, and Data along with them, before any
 * member is first used. The download folder is only named here and is not created.
 */
using System;
using System.IO;
using DortaLia.Common.Model;

namespace DortaLia.Common
{
    /// <summary>
    /// State of the running client and the paths of its local records. Every file and folder lies
    /// in one data folder beside the program; the folders are created on first use of this class.
    /// </summary>
    public static class GloabInfo
    {
        /// <summary>
        /// Set by other code; this property and the other state properties stay null until then.
        /// </summary>
        public static LoginAccount userInfo { get; set; }
        public static string Token { get; set; }
        public static Setting CurSetting { get; set; }
        public static SoftwarePrivilege CurAccountSoftwarePrivilege { get; set; }
        /// <summary>
        /// 正在下载的任务数
        /// </summary>
        public static int CurDownNumber { get; set; }

        /// <summary>
        /// Static field initializers run in declaration order, so this must stay above the paths
        /// built from it; below them it would still be null, and Path.Combine would throw.
        /// </summary>
        private static readonly string DataDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

        public static readonly string UserFilePath = Path.Combine(DataDirectory, "Users.json");
        public static readonly string SettingFilePath = Path.Combine(DataDirectory, "Setting.json");
        public static readonly string AssessmentItemsPath = Path.Combine(DataDirectory, "AssessmentItems.json");
        public static readonly string AssessmentLocalVersionPath = Path.Combine(DataDirectory, "AssessmentLocalVersion.json");
        public static readonly string AssessmentServerVersionPath = Path.Combine(DataDirectory, "AssessmentServerVersion.json");
        public static readonly string CourseClassPath = Path.Combine(DataDirectory, "CourseClass.json");
        public static readonly string CourseItemsPath = Path.Combine(DataDirectory, "CourseItems.json");
        public static readonly string CourseLocalVersionPath = Path.Combine(DataDirectory, "CourseLocalVersion.json");
        public static readonly string CourseServerVersionPath = Path.Combine(DataDirectory, "CourseServerVersion.json");
        public static readonly string RehabilitationItemsPath = Path.Combine(DataDirectory, "RehabilitationItems.json");
        public static readonly string RehabilitationLocalVersionPath = Path.Combine(DataDirectory, "RehabilitationLocalVersion.json");
        public static readonly string RehabilitationServerVersionPath = Path.Combine(DataDirectory, "RehabilitationServerVersion.json");

        /// <summary>
        /// Each thumbnail kind has its own folder under Data\Thumbnail.
        /// </summary>
        public static readonly string AvatarPath = Path.Combine(DataDirectory, "Avatar");
        public static readonly string AssessmentThumbnailDirectoryPath = Path.Combine(DataDirectory, "Thumbnail", "Assessment");
        public static readonly string CourseThumbnailDirectoryPath = Path.Combine(DataDirectory, "Thumbnail", "Course");
        public static readonly string RehabilitationThumbnailDirectoryPath = Path.Combine(DataDirectory, "Thumbnail", "Rehabilitation");

        /// <summary>
        /// 默认下载目录
        /// </summary>
        public static readonly string DefaultDownloadDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download");

        /// <summary>
        /// Creating an existing folder does nothing, so this is harmless when the folders are
        /// already there.
        /// </summary>
        static GloabInfo()
        {
            // RecordHelper creates files but never folders.
            Directory.CreateDirectory(AvatarPath);
            Directory.CreateDirectory(AssessmentThumbnailDirectoryPath);
            Directory.CreateDirectory(CourseThumbnailDirectoryPath);
            Directory.CreateDirectory(RehabilitationThumbnailDirectoryPath);
        }
    }
}
