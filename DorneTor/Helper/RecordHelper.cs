/*
 * Stores the client's local state as JSON files whose paths come from GloabInfo: saved login
 * accounts, the settings, and, for assessments, courses and rehabilitation items, their item lists
 * plus separate local-version and server-version lists. Every save serialises the whole object
 * with Json.NET and replaces the file's contents. Every reader returns an empty list when the file
 * is missing, blank or holds JSON null; the settings reader returns defaults instead.
 * Local-version saves read the current list, drop the entry with the same key and append the new
 * one. Thumbnail methods fill a cache directory for each kind of item, with files named by item ID
 * and source file name, and the getters read that cache or fetch the URL directly without caching
 * it.
 */
using DortaLia.Common;
using DortaLia.Common.Helper;
using DortaLia.Common.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Web;
using System.Windows.Media.Imaging;
namespace DorneTor.Helper
{
    /// <summary>
    /// All members are static and, apart from _CourseLock, the class holds no state; each call goes
    /// straight to the files, so nothing is kept in memory between calls and every reader sees the
    /// latest write.
    /// </summary>
    public static class RecordHelper
    {
        /// <summary>
        /// Moves the account to the front of the saved list: an equal entry is removed, then the
        /// account is inserted at index 0, so the file has no duplicates and the most recently
        /// saved account comes first. For example, a saved list [b, a] with a new save of a gives
        /// [a, b]. The result is true on every path, including when reading or writing throws,
        /// because all exceptions are swallowed.
        /// </summary>
        public static bool SaveAccount(LoginAccount account)
        {
            try
            {
                // An unreadable or malformed file reads back as an empty list, so the write below
                // then holds only this account.
                List<LoginAccount> accounts = GetAllLocalAccounts();
                // Contains and Remove use LoginAccount's Equals, which matches on LoginName.
                if (accounts.Contains(account))
                {
                    accounts.Remove(account);
                }
                accounts.Insert(0, account);
                if (!File.Exists(GloabInfo.UserFilePath))
                {
                    File.Create(GloabInfo.UserFilePath).Dispose();
                }
                // StreamWriter(path) truncates an existing file, so the serialised list replaces
                // the old contents entirely rather than being appended; the same holds for every
                // save in this class.
                using (StreamWriter sw = new StreamWriter(GloabInfo.UserFilePath))
                {
                    string text = JsonConvert.SerializeObject(accounts);
                    sw.Write(text);
                }
            }
            catch (Exception ex) {
            }
            return true;
        }

        /// <summary>
        /// Removes the account matched by LoginAccount equality and rewrites the file. The result
        /// is true on every path, whether or not anything was removed and whether or not the write
        /// succeeded.
        /// </summary>
        public static bool DelAccount(LoginAccount account)
        {
            try
            {
                List<LoginAccount> accounts = GetAllLocalAccounts();
                if (!accounts.Contains(account))
                {
                    // No saved account matches, so the file is left untouched; this includes the
                    // case where the file is unreadable and reads as empty.
                    return true;
                }
                accounts.Remove(account);
                if (!File.Exists(GloabInfo.UserFilePath))
                {
                    File.Create(GloabInfo.UserFilePath).Dispose();
                }
                using (StreamWriter sw = new StreamWriter(GloabInfo.UserFilePath))
                {
                    string text = JsonConvert.SerializeObject(accounts);
                    sw.Write(text);
                }
            }
            catch (Exception ex) {
            }
            return true;
        }

        /// <summary>
        /// 获取本地用户列表
        /// </summary>
        /// <returns></returns>
        public static List<LoginAccount> GetAllLocalAccounts()
        {
            // Four paths give an empty list: a missing file, blank text, JSON that deserialises to
            // null such as the literal null, and any exception while opening, reading or parsing.
            // Callers therefore never get null and cannot tell a missing file from a broken one.
            try
            {
                if (!File.Exists(GloabInfo.UserFilePath))
                {
                    return new List<LoginAccount>();
                }
                using (StreamReader sr = new StreamReader(GloabInfo.UserFilePath))
                {
                    string text = sr.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return new List<LoginAccount>();
                    }
                    var list = JsonConvert.DeserializeObject<List<LoginAccount>>(text);
                    return list ?? new List<LoginAccount>();
                }
            }
            catch (Exception ex) {
            }
            return new List<LoginAccount>();
        }

        /// <summary>
        /// 获取本地用户列表
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<LoginAccount> GetAllLocalAccountCollection()
        {
            // Reads the same file with the same empty fallbacks as GetAllLocalAccounts, but
            // Json.NET builds the ObservableCollection directly, so the items keep the order in
            // the file, which SaveAccount writes most recent first.
            try
            {
                if (!File.Exists(GloabInfo.UserFilePath))
                {
                    return new ObservableCollection<LoginAccount>();
                }
                using (StreamReader sr = new StreamReader(GloabInfo.UserFilePath))
                {
                    string text = sr.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return new ObservableCollection<LoginAccount>();
                    }
                    var list = JsonConvert.DeserializeObject<ObservableCollection<LoginAccount>>(text);
                    return list ?? new ObservableCollection<LoginAccount>();
                }
            }
            catch (Exception ex)
            {
            }
            return new ObservableCollection<LoginAccount>();
        }

        /// <summary>
        /// 保存头像文件，并返回保存地址（地址为临时文件路径，登陆成功后删除临时文件）
        /// </summary>
        /// <param name="localAccount"></param>
        /// <returns></returns>
        public static string SaveAvatar(LoginAccount localAccount)
        {
            // Returns a usable local path or string.Empty, choosing a branch by the prefix of
            // AvatarPath. The cache name joins LoginName with the extension of AvatarPath: login
            // amy with an AvatarPath ending in photo.jpg gives amy.jpg under GloabInfo.AvatarPath.
            // A null AvatarPath fails at the first StartsWith and ends in the outer catch, which
            // returns string.Empty without logging.
            try
            {
                string extension = Path.GetExtension(localAccount.AvatarPath);
                string tmpPath = Path.Combine(GloabInfo.AvatarPath, localAccount.LoginName + extension);
                // Hosts that serve through the OSS download helper. The temp path is returned only
                // when the file is there.
                if (localAccount.AvatarPath.StartsWith("http://download.rehabvendor.example/") || localAccount.AvatarPath.StartsWith("http://media.storage.example/"))
                {
                    try
                    {
                        DownloadHelper.DownloadFromAliYunOss(localAccount.AvatarPath, tmpPath);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.SaveLog(ex.ToString());
                    }
                    // A failed download is only logged, so a file left by an earlier save under
                    // the same name is still returned here; string.Empty comes back only when no
                    // file exists at all.
                    if (File.Exists(tmpPath)) return tmpPath;
                }
                else if (localAccount.AvatarPath.StartsWith("http://www.rehabvendor"))
                {
                    try
                    {
                        // Image.Save picks its format from the default encoder, not from the file
                        // extension, so the file may be PNG whatever tmpPath says.
                        using (WebResponse response = System.Net.WebRequest.Create(localAccount.AvatarPath).GetResponse())
                        using (Image avatar = Image.FromStream(response.GetResponseStream()))
                        {
                            // tmpPath is returned only after Save succeeds; an exception in the
                            // request, in decoding or in saving is logged and the method falls
                            // through to string.Empty.
                            avatar.Save(tmpPath);
                            return tmpPath;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.SaveLog(ex.ToString());
                    }
                }
                else
                {
                    // Anything else, including http URLs with other prefixes, is treated as a
                    // local file path; File.Exists gives false for a URL, so such a value ends in
                    // string.Empty. A local avatar is returned where it is, not copied into the
                    // avatar directory.
                    if (File.Exists(localAccount.AvatarPath))
                    {
                        return localAccount.AvatarPath;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// 保存设置信息
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        public static bool SaveSetting(Setting setting)
        {
            // Overwrites the settings file with the whole Setting object; the result is true on
            // every path, including a failed write.
            try
            {
                if (!File.Exists(GloabInfo.SettingFilePath))
                {
                    File.Create(GloabInfo.SettingFilePath).Dispose();
                }
                using (StreamWriter sw = new StreamWriter(GloabInfo.SettingFilePath))
                {
                    string text = JsonConvert.SerializeObject(setting);
                    sw.Write(text);
                }
            }
            catch (Exception ex)
            {
            }
            return true;
        }

        /// <summary>
        /// 获取设置信息
        /// </summary>
        /// <returns></returns>
        public static Setting GetSetting()
        {
            // Defaults used when no stored setting can be read: operation mode 0 and the default
            // download directory from GloabInfo.
            Setting setting = new Setting()
            {
                OpMode = 0,
                DownloadFilePath = GloabInfo.DefaultDownloadDir
            };
            try
            {
                // Three outcomes: a readable non-null setting is returned as stored; a file that
                // exists but is blank, malformed or JSON null gives the defaults without being
                // rewritten; a missing file gives the defaults and writes them, so the next call
                // finds a file.
                bool isExists = File.Exists(GloabInfo.SettingFilePath);
                if (isExists)//文件存在
                {
                    using (StreamReader sr = new StreamReader(GloabInfo.SettingFilePath))
                    {
                        try
                        {
                            string text = sr.ReadToEnd();
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                var tmp = JsonConvert.DeserializeObject<Setting>(text);
                                if (tmp != null)
                                    return tmp;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                if (!isExists)
                {
                    // Runs only for a missing file; a corrupt existing file is left in place and
                    // keeps yielding the defaults until something saves over it.
                    SaveSetting(setting);
                }
            }
            catch (Exception ex)
            {
            }
            return setting;
        }

        /// <summary>
        /// 硬盘根目录是否至少有5G的剩余空间
        /// </summary>
        /// <returns></returns>
        public static bool HasEnoughCapacity()
        {
            try
            {
                // Takes the first character of the in-memory download path as the drive letter:
                // D:\Downloads gives D, which matches the drive named D:\. An empty path throws on
                // the index, and a letter no drive name starts with leaves drive null; both
                // exceptions end in the catch and give false.
                string curdriver = GloabInfo.CurSetting.DownloadFilePath[0].ToString();
                var drive = DriveInfo.GetDrives().Where(m => m.Name.StartsWith(curdriver)).FirstOrDefault();
                // 5368709120 is 5 × 1024 × 1024 × 1024 bytes, so true needs strictly more than 5
                // GiB free and exactly 5 GiB gives false. TotalFreeSpace counts all free space on
                // the volume, not the amount left to the current user under disk quotas.
                return drive.TotalFreeSpace > 5368709120L;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// 诊疗项目列表保存至本地
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveAssessmentItems(List<DtoOutAssessment> list)
        {
            try
            {
                if (!File.Exists(GloabInfo.AssessmentItemsPath))
                {
                    File.Create(GloabInfo.AssessmentItemsPath).Dispose();
                }
                // return true sits inside the using block, so the writer is flushed and closed
                // before the method returns; if that close throws, the catch turns the result into
                // false.
                using (StreamWriter streamWriter = new StreamWriter(GloabInfo.AssessmentItemsPath))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(list));
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// 读取本地诊疗项目列表
        /// </summary>
        /// <returns></returns>
        public static List<DtoOutAssessment> GetAssessmentItems()
        {
            try
            {
                if (!File.Exists(GloabInfo.AssessmentItemsPath))
                {
                    return new List<DtoOutAssessment>();
                }
                using (StreamReader streamReader = new StreamReader(GloabInfo.AssessmentItemsPath))
                {
                    // There is no blank check here; an empty or malformed file still ends in an
                    // empty list, through either the null check or the catch.
                    string json = streamReader.ReadToEnd();
                    var list = JsonConvert.DeserializeObject<List<DtoOutAssessment>>(json);
                    return list != null ? list : new List<DtoOutAssessment>();
                }
            }
            catch (Exception ex)
            {
            }
            return new List<DtoOutAssessment>();
        }

        /// <summary>
        /// 更新物理治疗项目的本地版本
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static bool SaveAssessmentLocalVersion(AssessmentVersion v)
        {
            // Returns false when anything throws. An unreadable file reads as an empty list, so
            // the rewrite then keeps only v.
            try
            {
                if (!File.Exists(GloabInfo.AssessmentLocalVersionPath))
                {
                    File.Create(GloabInfo.AssessmentLocalVersionPath).Dispose();
                }
                var list = GetAssessmentLocalVersion();
                // Upsert keyed on UID: every entry with the same UID is removed and v is appended,
                // so a replaced entry moves to the end. A saved list [A(UID 1), B(UID 2)] with v
                // of UID 1 becomes [B, v]; a new UID is simply appended.
                list.RemoveAll(m => m.UID == v.UID);
                list.Add(v);
                using (StreamWriter streamWriter = new StreamWriter(GloabInfo.AssessmentLocalVersionPath))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(list));
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// 获取物理治疗项目的本地版本
        /// </summary>
        /// <returns></returns>
        public static List<AssessmentVersion> GetAssessmentLocalVersion()
        {
            try
            {
                // Missing, blank, null-JSON or unreadable files all give an empty list, so
                // SaveAssessmentLocalVersion can call RemoveAll and Add on the result without
                // checks.
                if (!File.Exists(GloabInfo.AssessmentLocalVersionPath))
                {
                    return new List<AssessmentVersion>();
                }
                using (StreamReader streamReader = new StreamReader(GloabInfo.AssessmentLocalVersionPath))
                {
                    string json = streamReader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return new List<AssessmentVersion>();
                    }
                    var list = JsonConvert.DeserializeObject<List<AssessmentVersion>>(json);
                    return list != null ? list : new List<AssessmentVersion>();
                }
            }
            catch (Exception ex)
            {
            }
            return new List<AssessmentVersion>();
        }

        /// <summary>
        /// 保存物理治疗服务端数据
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveAssessmentServerVersion(List<AssessmentVersion> list)
        {
            try
            {
                if (!File.Exists(GloabInfo.AssessmentServerVersionPath))
                {
                    File.Create(GloabInfo.AssessmentServerVersionPath).Dispose();
                }
                // Unlike the local version file, the server list is replaced whole rather than
                // merged entry by entry; false only when something throws.
                using (StreamWriter streamWriter = new StreamWriter(GloabInfo.AssessmentServerVersionPath))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(list));
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// 获取物理治疗服务端数据
        /// </summary>
        /// <returns></returns>
        public static List<AssessmentVersion> GetAssessmentServerVersion()
        {
            try
            {
                // Same empty-list fallbacks as GetAssessmentLocalVersion, applied to the server
                // list file.
                if (!File.Exists(GloabInfo.AssessmentServerVersionPath))
                {
                    return new List<AssessmentVersion>();
                }
                using (StreamReader streamReader = new StreamReader(GloabInfo.AssessmentServerVersionPath))
                {
                    string json = streamReader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return new List<AssessmentVersion>();
                    }
                    var list = JsonConvert.DeserializeObject<List<AssessmentVersion>>(json);
                    return list != null ? list : new List<AssessmentVersion>();
                }
            }
            catch (Exception ex)
            {
            }
            return new List<AssessmentVersion>();
        }

        /// <summary>
        /// 保存物理治疗项目缩略图
        /// </summary>
        /// <param name="assessments"></param>
        public static void SaveAssessmentThumbnails(List<DtoOutAssessment> assessments)
        {
            try
            {
                // A null list is skipped by the null-conditional call and the method just returns.
                // The cache name joins the item ID and the file name of its Thumbnail: ID 12 with
                // a Thumbnail ending in img/a.png gives 12_a.png in the assessment thumbnail
                // directory. An exception outside the inner try blocks, such as from a null
                // element, stops the remaining items and is swallowed without logging.
                assessments?.ForEach(m =>
                {
                    string tmppath = Path.Combine(GloabInfo.AssessmentThumbnailDirectoryPath, m.ID + "_" + Path.GetFileName(m.Thumbnail));
                    // Any existing file counts as cached, even a zero-length one, so it is never
                    // downloaded again; the BitmapImage and Image getters treat such a file as
                    // missing and go to the web instead.
                    if (!File.Exists(tmppath))
                    {
                        // A null Thumbnail takes the web branch, whose failure is logged; an OSS
                        // failure is logged too, and the loop goes on.
                        if (m.Thumbnail?.StartsWith("http://download.rehabvendor.example") == true)
                        {
                            try { DownloadHelper.DownloadFromAliYunOss(m.Thumbnail, tmppath); }
                            catch (Exception ex) { LogHelper.SaveLog("Function:SaveAssessmentThumbnails;Exception:" + ex.ToString()); }
                        }
                        else
                        {
                            try
                            {
                                // A synchronous download, so the files exist when the method
                                // returns.
                                using (WebClient client = new WebClient())
                                {
                                    client.DownloadFile(new Uri(m.Thumbnail), tmppath);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.SaveLog("Function:SaveAssessmentThumbnails;Exception:" + ex.ToString());
                            }
                        }
                    }
                });
            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// 获取物理治疗缩略图
        /// </summary>
        /// <param name="assessment"></param>
        /// <returns></returns>
        public static Image GetAssessmentThumbnail(DtoOutAssessment assessment)
        {
            Image thumbnail = null;
            try
            {
                // The null-conditional operators stop a null assessment from throwing here; the
                // name becomes just an underscore, and the failure comes later at
                // WebRequest.Create(null), ending in the catch with null.
                string tmppath = Path.Combine(GloabInfo.AssessmentThumbnailDirectoryPath, assessment?.ID + "_" + Path.GetFileName(assessment?.Thumbnail));
                FileInfo fileInfo = new FileInfo(tmppath);
                // The cached file is used only when it has content; otherwise the image is fetched
                // from the URL on every call and never written to the cache.
                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    // Image.FromFile keeps the file open for the life of the Image, so the caller
                    // owns the result and must dispose it before the cache file can be replaced or
                    // deleted.
                    thumbnail = Image.FromFile(tmppath);
                }
                else
                {
                    thumbnail = Image.FromStream(System.Net.WebRequest.Create(assessment?.Thumbnail).GetResponse().GetResponseStream());
                }
            }
            catch (Exception ex)
            {
            }
            // null is the only failure signal; any exception from the cache, the request or
            // decoding is swallowed.
            return thumbnail;
        }

        public static BitmapImage GetAssessmentThumbnailBitmapImage(DtoOutAssessment assessment)
        {
            BitmapImage thumbnail = null;
            try
            {
                // Same cache-or-web choice as GetAssessmentThumbnail, then the Image is converted
                // through BitmapHelper; any failure, including in the conversion, gives null.
                string tmppath = Path.Combine(GloabInfo.AssessmentThumbnailDirectoryPath, assessment?.ID + "_" + Path.GetFileName(assessment?.Thumbnail));
                FileInfo fileInfo = new FileInfo(tmppath);
                Image assessmentThumbnail = null;
                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    assessmentThumbnail = Image.FromFile(tmppath);
                    
                }
                else
                {
                    assessmentThumbnail = Image.FromStream(System.Net.WebRequest.Create(assessment?.Thumbnail).GetResponse().GetResponseStream());
                }
                // The intermediate Image is disposed, so the cache file is not left locked.
                using (assessmentThumbnail) thumbnail = BitmapHelper.ImageToBitmapImage(assessmentThumbnail);
            }
            catch (Exception ex)
            {
            }
            return thumbnail;
        }

        /// <summary>
        /// 课程章节列表保存至本地
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveCourseClass(List<DtoOutCourseClass> list)
        {
            try
            {
                // Same overwrite-and-return pattern as SaveAssessmentItems: false only when
                // something throws, including when the writer's close fails.
                if (!File.Exists(GloabInfo.CourseClassPath))
                {
                    File.Create(GloabInfo.CourseClassPath).Dispose();
                }
                using (StreamWriter streamWriter = new StreamWriter(GloabInfo.CourseClassPath))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(list));
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// 本地课程章节列表
        /// </summary>
        /// <returns></returns>
        public static List<DtoOutCourseClass> GetCourseClass()
        {
            // The existence check and the StreamReader constructor sit outside the try, so an
            // error opening an existing file, such as a sharing violation, reaches the caller;
            // only reading and parsing failures give the empty list.
            if (!File.Exists(GloabInfo.CourseClassPath))
            {
                return new List<DtoOutCourseClass>();
            }
            using (StreamReader streamReader = new StreamReader(GloabInfo.CourseClassPath))
            {
                try
                {
                    string json = streamReader.ReadToEnd();
                    var list = JsonConvert.DeserializeObject<List<DtoOutCourseClass>>(json);
                    return list != null ? list : new List<DtoOutCourseClass>();
                }
                catch { }
                return new List<DtoOutCourseClass>();
            }
        }

        /// <summary>
        /// 课程信息保存至本地
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveCourseItems(List<DtoOutCourse> list)
        {
            // There is no try here: any file error reaches the caller, so a returned true means
            // the list was written and the writer closed.
            if (!File.Exists(GloabInfo.CourseItemsPath))
            {
                File.Create(GloabInfo.CourseItemsPath).Dispose();
            }
            using (StreamWriter streamWriter = new StreamWriter(GloabInfo.CourseItemsPath))
            {
                streamWriter.Write(JsonConvert.SerializeObject(list));
                return true;
            }
        }

        /// <summary>
        /// 课程信息本地版
        /// </summary>
        /// <returns></returns>
        public static List<DtoOutCourse> GetCourseItems()
        {
            // As in GetCourseClass, opening errors reach the caller, while blank, malformed or
            // null JSON gives an empty list through the null check or the catch.
            if (!File.Exists(GloabInfo.CourseItemsPath))
            {
                return new List<DtoOutCourse>();
            }
            using (StreamReader streamReader = new StreamReader(GloabInfo.CourseItemsPath))
            {
                try
                {
                    string json = streamReader.ReadToEnd();
                    var list = JsonConvert.DeserializeObject<List<DtoOutCourse>>(json);
                    return list != null ? list : new List<DtoOutCourse>();
                }
                catch { }
                return new List<DtoOutCourse>();
            }
        }

        /// <summary>
        /// Serializes the read, change and write of the course local versions.
        /// </summary>
        private static object _CourseLock = new object();
        /// <summary>
        /// 更新课程的本地版本
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static bool SaveCourseLocalVersion(CourseVersion v)
        {
            // Upserts by ID; returns false on failure.
            try
            {
                // The lock spans the read, the change and the write, so two concurrent upserts in
                // this process cannot both read the old list and lose one of the entries. Callers
                // of GetCourseLocalVersion alone do not take it.
                lock (_CourseLock)
                {
                    if (!File.Exists(GloabInfo.CourseLocalVersionPath))
                    {
                        File.Create(GloabInfo.CourseLocalVersionPath).Dispose();
                    }
                    // An opening error from GetCourseLocalVersion is thrown out of that method, so
                    // it lands in the catch below and gives false.
                    var list = GetCourseLocalVersion();
                    // A saved list [A(ID 1), B(ID 2)] with v of ID 1 becomes [B, v]; the updated
                    // entry always ends up last.
                    list.RemoveAll(m=>m.ID == v.ID);
                    list.Add(v);
                    using (StreamWriter streamWriter = new StreamWriter(GloabInfo.CourseLocalVersionPath))
                    {
                        streamWriter.Write(JsonConvert.SerializeObject(list));
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取课程的本地版本
        /// </summary>
        /// <returns></returns>
        public static List<CourseVersion> GetCourseLocalVersion()
        {
            if (!File.Exists(GloabInfo.CourseLocalVersionPath))
            {
                return new List<CourseVersion>();
            }
            using (StreamReader streamReader = new StreamReader(GloabInfo.CourseLocalVersionPath))
            {
                try
                {
                    string json = streamReader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return new List<CourseVersion>();
                    }
                    var list = JsonConvert.DeserializeObject<List<CourseVersion>>(json);
                    return list != null ? list : new List<CourseVersion>();
                }
                catch
                {
                }
                return new List<CourseVersion>();
            }
        }

        /// <summary>
        /// 保存课程服务端数据
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveCourseServerVersion(List<CourseVersion> list)
        {
            // Replaces the server list whole; the result is true on every path, including a failed
            // write.
            try
            {
                if (!File.Exists(GloabInfo.CourseServerVersionPath))
                {
                    File.Create(GloabInfo.CourseServerVersionPath).Dispose();
                }
                using (StreamWriter streamWriter = new StreamWriter(GloabInfo.CourseServerVersionPath))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(list));
                }
            }
            catch (Exception ex)
            {
            }
            return true;
        }

        /// <summary>
        /// 获取课程服务端数据
        /// </summary>
        /// <returns></returns>
        public static List<CourseVersion> GetCourseServerVersion()
        {
            // A missing, blank, null or malformed file gives an empty list; an error opening an
            // existing file reaches the caller.
            if (!File.Exists(GloabInfo.CourseServerVersionPath))
            {
                return new List<CourseVersion>();
            }
            using (StreamReader streamReader = new StreamReader(GloabInfo.CourseServerVersionPath))
            {
                try
                {
                    string json = streamReader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return new List<CourseVersion>();
                    }
                    var list = JsonConvert.DeserializeObject<List<CourseVersion>>(json);
                    return list != null ? list : new List<CourseVersion>();
                }
                catch
                {
                }
                return new List<CourseVersion>();
            }
        }

        /// <summary>
        /// 保存课程缩略图
        /// </summary>
        /// <param name="courses"></param>
        public static void SaveCourseThumbnails(List<DtoOutCourse> courses, Action<int> UpdateProgress = null)
        {
            // UpdateProgress gets 1 per item, including cached ones and failed downloads, so the
            // sum matches the course count.
            try
            {
                // Items are handled one after another on the calling thread, each download
                // finishing before the next starts. A null courses list reports no progress. The
                // cache name is built as for assessments, from the ID and the thumbnail's file
                // name.
                courses?.ForEach(m =>
                {
                    string tmppath = Path.Combine(GloabInfo.CourseThumbnailDirectoryPath, m.ID + "_" + Path.GetFileName(m.Thumbnail));
                    if (!File.Exists(tmppath))
                    {
                        // A null Thumbnail takes the web branch, whose failure is logged; an OSS
                        // failure is logged too, and the loop goes on.
                        if (m.Thumbnail?.StartsWith("http://download.rehabvendor.example") == true)
                        {
                            try { DownloadHelper.DownloadFromAliYunOss(m.Thumbnail, tmppath); }
                            catch (Exception ex) { LogHelper.SaveLog("Function:SaveCourseThumbnails;Exception:" + ex.ToString()); }
                            if (UpdateProgress != null)
                            {
                                UpdateProgress(1);
                            }
                            // This return leaves the lambda for this item only, after its single
                            // progress report, so the shared report below is not reached and the
                            // item is not counted twice.
                            return;
                        }
                        else
                        {
                            try
                            {
                                WebClient client = new WebClient();
                                client.DownloadFile(new Uri(m.Thumbnail), tmppath);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.SaveLog("Function:SaveCourseThumbnails;Exception:" + ex.ToString());
                            }
                        }
                    }
                    // Reached for cached items and after the web branch, whether it succeeded or
                    // not. A throwing callback, or any exception outside the inner tries, ends the
                    // outer loop silently, so the reports can fall short of the course count.
                    if (UpdateProgress != null)
                    {
                        UpdateProgress(1);
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 获取课程缩略图
        /// </summary>
        /// <param name="course"></param>
        /// <returns></returns>
        public static Image GetCourseThumbnail(DtoOutCourse course)
        {
            Image thumbnail = null;
            try
            {
                // course is dereferenced without the null-conditional operator, so a null course
                // throws here and the method returns null; as with the assessment getter, the
                // caller must dispose the returned Image.
                string tmppath = Path.Combine(GloabInfo.CourseThumbnailDirectoryPath, course.ID + "_" + Path.GetFileName(course.Thumbnail));
                // A zero-length cached file, left by a failed download, falls back to the web.
                FileInfo fileInfo = new FileInfo(tmppath);
                if (fileInfo.Exists && fileInfo.Length > 0)
                {
                    thumbnail = Image.FromFile(tmppath);
                }
                else
                {
                    thumbnail = Image.FromStream(System.Net.WebRequest.Create(course.Thumbnail).GetResponse().GetResponseStream());
                }
            }
            catch
            {
            }
            return thumbnail;
        }

        public static BitmapImage GetCourseThumbnailBitmapImage(DtoOutCourse course)
        {
            BitmapImage thumbnail = null;
            try
            {
                // Same cache-or-web choice as GetCourseThumbnail; the null-conditional operators
                // let a null course reach WebRequest.Create(null), whose exception gives null.
                string tmppath = Path.Combine(GloabInfo.CourseThumbnailDirectoryPath, course?.ID + "_" + Path.GetFileName(course?.Thumbnail));
                FileInfo fileInfo = new FileInfo(tmppath);
                Image courseThumbnail = null;
                if (fileInfo.Exists && fileInfo.Length>0)
                {
                    courseThumbnail = Image.FromFile(tmppath);

                }
                else
                {
                    courseThumbnail = Image.FromStream(System.Net.WebRequest.Create(course?.Thumbnail).GetResponse().GetResponseStream());
                }
                // The using still disposes the source Image when the conversion throws, and the
                // catch then returns null.
                using (courseThumbnail) thumbnail = BitmapHelper.ImageToBitmapImage(courseThumbnail);
            }
            catch(Exception ex)
            {
            }
            return thumbnail;
        }

        /// <summary>
        /// 保存康复项目诊断列表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveRehabilitationItems(List<DtoRehabilitation> list)
        {
            // There is no try: file errors reach the caller, and true means the write and close
            // completed.
            if (!File.Exists(GloabInfo.RehabilitationItemsPath))
            {
                File.Create(GloabInfo.RehabilitationItemsPath).Dispose();
            }
            using (StreamWriter streamWriter = new StreamWriter(GloabInfo.RehabilitationItemsPath))
            {
                streamWriter.Write(JsonConvert.SerializeObject(list));
                return true;
            }
        }

        /// <summary>
        /// 获取康复项目诊断列表
        /// </summary>
        /// <returns></returns>
        public static List<DtoRehabilitation> GetRehabilitationItems()
        {
            // Opening errors reach the caller; blank, malformed or null JSON gives an empty list
            // through the null check or the catch.
            if (!File.Exists(GloabInfo.RehabilitationItemsPath))
            {
                return new List<DtoRehabilitation>();
            }
            using (StreamReader streamReader = new StreamReader(GloabInfo.RehabilitationItemsPath))
            {
                try {
                    string json = streamReader.ReadToEnd();
                    var list = JsonConvert.DeserializeObject<List<DtoRehabilitation>>(json);
                    return list != null ? list : new List<DtoRehabilitation>();
                }catch { }
                return new List<DtoRehabilitation>();
            }
        }

        /// <summary>
        /// 保存康复项目服务端数据
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool SaveRehabilitationServerVersion(List<RehabilitationVersion> list)
        {
            // Replaces the server list whole and, having no try, lets file errors reach the caller
            // instead of returning false.
            if (!File.Exists(GloabInfo.RehabilitationServerVersionPath))
            {
                File.Create(GloabInfo.RehabilitationServerVersionPath).Dispose();
            }
            using (StreamWriter streamWriter = new StreamWriter(GloabInfo.RehabilitationServerVersionPath))
            {
                streamWriter.Write(JsonConvert.SerializeObject(list));
                return true;
            }
        }

        /// <summary>
        /// 获取康复项目服务端数据
        /// </summary>
        /// <returns></returns>
        public static List<RehabilitationVersion> GetRehabilitationServerVersion()
        {
            // A missing, blank, null or malformed file gives an empty list; an error opening an
            // existing file reaches the caller.
            if (!File.Exists(GloabInfo.RehabilitationServerVersionPath))
            {
                return new List<RehabilitationVersion>();
            }
            using (StreamReader streamReader = new StreamReader(GloabInfo.RehabilitationServerVersionPath))
            {
                try
                {
                    string json = streamReader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return new List<RehabilitationVersion>();
                    }
                    var list = JsonConvert.DeserializeObject<List<RehabilitationVersion>>(json);
                    return list != null ? list : new List<RehabilitationVersion>();
                }catch { }
                return new List<RehabilitationVersion>();
            }
        }

        /// <summary>
        /// 更新康复项目的本地版本
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static bool SaveRehabilitationLocalVersion(RehabilitationVersion v)
        {
            // Upsert keyed on ID; _CourseLock guards only the course versions, so it is not taken
            // here. An opening error thrown by GetRehabilitationLocalVersion is caught below and
            // gives false.
            try
            {
                if (!File.Exists(GloabInfo.RehabilitationLocalVersionPath))
                {
                    File.Create(GloabInfo.RehabilitationLocalVersionPath).Dispose();
                }
                var list = GetRehabilitationLocalVersion();
                // A saved list [A(ID 1), B(ID 2)] with v of ID 2 becomes [A, v]; a new ID is
                // simply appended.
                list.RemoveAll(m => m.ID == v.ID);
                list.Add(v);
                using (StreamWriter streamWriter = new StreamWriter(GloabInfo.RehabilitationLocalVersionPath))
                {
                    streamWriter.Write(JsonConvert.SerializeObject(list));
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /// <summary>
        /// 获取康复项目的本地版本
        /// </summary>
        /// <returns></returns>
        public static List<RehabilitationVersion> GetRehabilitationLocalVersion()
        {
            // A missing, blank, null or malformed file gives an empty list, so the upsert above
            // can work on the result directly; opening errors reach the caller.
            if (!File.Exists(GloabInfo.RehabilitationLocalVersionPath))
            {
                return new List<RehabilitationVersion>();
            }
            using (StreamReader streamReader = new StreamReader(GloabInfo.RehabilitationLocalVersionPath))
            {
                try
                {
                    string json = streamReader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return new List<RehabilitationVersion>();
                    }
                    var list = JsonConvert.DeserializeObject<List<RehabilitationVersion>>(json);
                    return list != null ? list : new List<RehabilitationVersion>();
                }catch { }
                return new List<RehabilitationVersion>();
            }
        }

        /// <summary>
        /// 保存康复项目缩略图
        /// </summary>
        /// <param name="rehabs"></param>
        public static void SaveRehabilitationThumbnails(List<DtoRehabilitation> rehabs, Action<int> UpdateProgress = null)
        {
            // There is no null check and no outer try, so a null list throws to the caller. A null
            // Thumbnail or a failed download is logged and the loop goes on.
            rehabs.ForEach(m =>
            {
                // A null element throws here and, with no outer try, ends the loop and reaches the
                // caller. Progress works as in SaveCourseThumbnails: one report per item, with the
                // early return after the download helper branch keeping it to one.
                string tmppath = Path.Combine(GloabInfo.RehabilitationThumbnailDirectoryPath, m.ID + "_" + Path.GetFileName(m.Thumbnail));
                if (!File.Exists(tmppath))
                {
                    if (m.Thumbnail?.StartsWith("http://download.rehabvendor.example") == true)
                    {
                        try { DownloadHelper.DownloadFromAliYunOss(m.Thumbnail, tmppath); }
                        catch (Exception ex) { LogHelper.SaveLog("Function:SaveRehabilitationThumbnails;Exception:" + ex.ToString()); }
                        if (UpdateProgress != null)
                        {
                            UpdateProgress(1);
                        }
                        return;
                    }
                    else
                    {
                        try
                        {
                            WebClient client = new WebClient();
                            client.DownloadFile(new Uri(m.Thumbnail), tmppath);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.SaveLog("Function:SaveRehabilitationThumbnails;Exception:" + ex.ToString());
                        }
                    }
                }
                if (UpdateProgress != null)
                {
                    UpdateProgress(1);
                }
            });
        }

        /// <summary>
        /// 获取康复缩略图
        /// </summary>
        /// <param name="rehab"></param>
        /// <returns></returns>
        public static Image GetRehabilitationThumbnail(DtoRehabilitation rehab)
        {
            // Nothing here is caught: a null rehab, a failed request or an undecodable file
            // reaches the caller. Any existing cache file is opened, even a zero-length one, which
            // Image.FromFile cannot decode, so that case throws instead of falling back to the
            // web.
            string tmppath = Path.Combine(GloabInfo.RehabilitationThumbnailDirectoryPath, rehab.ID + "_" + Path.GetFileName(rehab.Thumbnail));
            if (File.Exists(tmppath))
            {
                // The returned Image holds the cache file open until the caller disposes it.
                return Image.FromFile(tmppath);
            }
            else return Image.FromStream(System.Net.WebRequest.Create(rehab.Thumbnail).GetResponse().GetResponseStream());
        }

        public static BitmapImage GetRehabilitationThumbnailBitmapImage(DtoRehabilitation rehab)
        {
            BitmapImage thumbnail = null;
            try
            {
                // rehab is dereferenced directly, so a null rehab throws here and the catch
                // returns null.
                string tmppath = Path.Combine(GloabInfo.RehabilitationThumbnailDirectoryPath, rehab.ID + "_" + Path.GetFileName(rehab.Thumbnail));
                FileInfo fileInfo = new FileInfo(tmppath);
                Image rehabThumbnail = null;
                // As in the course and assessment getters, a zero-length cache file counts as
                // missing and the image is fetched from the URL without being cached.
                if (fileInfo.Exists && fileInfo.Length>0)
                {
                    rehabThumbnail = Image.FromFile(tmppath);
                    
                }
                else
                {
                    rehabThumbnail = Image.FromStream(System.Net.WebRequest.Create(rehab.Thumbnail).GetResponse().GetResponseStream());
                }
                using (rehabThumbnail) thumbnail = BitmapHelper.ImageToBitmapImage(rehabThumbnail);
            }
            catch (Exception ex)
            {
            }
            return thumbnail;
        }
    }

}
