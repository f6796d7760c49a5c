/*
 * Tests the download tool's persistence and download classes against real files, in the base
 * directory or in fresh temp folders, and against a loopback HTTP server that counts requests per
 * path. RecordHelper keeps accounts, settings and local version lists. VersionHelper keeps the
 * local version as byte-shifted JSON. CourseDownloadFile and RehabDownloadFile fetch URL lists in
 * the background and record progress in a config file, so the tests poll with WaitFor instead of
 * asserting right after Start.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using DorneTor.Helper;
using DorneTor.Model;
using DorneTor.OssDownload;
using DortaLia.Common;
using DortaLia.Common.Helper;
using DortaLia.Common.Model;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class RecordHelperTests
    {
        [Fact]
        public void Accounts_LatestFirstWithoutDuplicatesDeletableAndPasswordRecoverable()
        {
            // Deleting the user file first makes the test start from an empty account list.
            File.Delete(GloabInfo.UserFilePath);
            RecordHelper.SaveAccount(new LoginAccount { LoginName = "anna" });
            RecordHelper.SaveAccount(new LoginAccount { LoginName = "bert" });
            // Saving anna again replaces her earlier entry and moves her to the front, so the list
            // is newest first with no duplicate names, and the stored password must decrypt back.
            RecordHelper.SaveAccount(new LoginAccount { LoginName = "anna", Password = CryptHelper.DESEncrypt("pw 1", "<DESKEY>", "<DESKEY>"), RememberPassword = true });
            List<LoginAccount> accounts = RecordHelper.GetAllLocalAccounts();
            Assert.Equal(new[] { "anna", "bert" }, accounts.Select(a => a.LoginName));
            Assert.Equal("pw 1", CryptHelper.DESDecrypt(accounts[0].Password, "<DESKEY>", "<DESKEY>"));

            // Deletion matches on LoginName alone, since the passed account carries no password.
            RecordHelper.DelAccount(new LoginAccount { LoginName = "anna" });
            Assert.Equal(new[] { "bert" }, RecordHelper.GetAllLocalAccounts().Select(a => a.LoginName));
        }

        [Fact]
        public void GetSetting_WritesDefaultsWithWorkingPathsAndKeepsACorruptFile()
        {
            // With no settings file, GetSetting returns the defaults and writes them out, and the
            // derived folders are Course and Rehabilitation under the default download directory.
            File.Delete(GloabInfo.SettingFilePath);
            Setting setting = RecordHelper.GetSetting();
            Assert.Equal(GloabInfo.DefaultDownloadDir, setting.DownloadFilePath);
            Assert.Equal(Path.Combine(GloabInfo.DefaultDownloadDir, "Course"), setting.CourseDownloadPath);
            Assert.Equal(Path.Combine(GloabInfo.DefaultDownloadDir, "Rehabilitation"), setting.RehabilitationDownloadPath);
            Assert.Equal(GloabInfo.DefaultDownloadDir, JsonConvert.DeserializeObject<Setting>(File.ReadAllText(GloabInfo.SettingFilePath)).DownloadFilePath);

            // Content that is not JSON yields the defaults, but the file is left exactly as it
            // was.
            File.WriteAllText(GloabInfo.SettingFilePath, "{ not json");
            Assert.Equal(GloabInfo.DefaultDownloadDir, RecordHelper.GetSetting().DownloadFilePath);
            Assert.Equal("{ not json", File.ReadAllText(GloabInfo.SettingFilePath));
        }

        [Fact]
        public void LocalVersions_ReplaceTheEntryWithTheSameKey()
        {
            File.Delete(GloabInfo.CourseLocalVersionPath);
            // Saving an existing ID removes the old entry and appends the new one at the end, so
            // the list reads 2:1 then 1:2.
            RecordHelper.SaveCourseLocalVersion(new CourseVersion { ID = 1, VersionNumber = "1" });
            RecordHelper.SaveCourseLocalVersion(new CourseVersion { ID = 2, VersionNumber = "1" });
            RecordHelper.SaveCourseLocalVersion(new CourseVersion { ID = 1, VersionNumber = "2" });
            Assert.Equal(new[] { "2:1", "1:2" }, RecordHelper.GetCourseLocalVersion().Select(v => v.ID + ":" + v.VersionNumber));

            File.Delete(GloabInfo.RehabilitationLocalVersionPath);
            RecordHelper.SaveRehabilitationLocalVersion(new RehabilitationVersion { ID = 7, VersionNumber = "1" });
            RecordHelper.SaveRehabilitationLocalVersion(new RehabilitationVersion { ID = 7, VersionNumber = "0" });
            Assert.Equal("0", RecordHelper.GetRehabilitationLocalVersion().Single().VersionNumber);

            File.Delete(GloabInfo.AssessmentLocalVersionPath);
            // Assessment versions are keyed by UID rather than ID, with the same
            // replace-and-append order.
            RecordHelper.SaveAssessmentLocalVersion(new AssessmentVersion { UID = "u", VersionNumber = "1" });
            RecordHelper.SaveAssessmentLocalVersion(new AssessmentVersion { UID = "v", VersionNumber = "1" });
            RecordHelper.SaveAssessmentLocalVersion(new AssessmentVersion { UID = "u", VersionNumber = "3" });
            Assert.Equal(new[] { "v:1", "u:3" }, RecordHelper.GetAssessmentLocalVersion().Select(v => v.UID + ":" + v.VersionNumber));
        }
    }

    public class DorneTorFileTests
    {
        /// <summary>
        /// Each call makes a new folder named with a GUID, so tests do not share files.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dornetor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void VersionHelper_StoresTheJsonShiftedBy12AndReadsItBack()
        {
            string previous = Directory.GetCurrentDirectory();
            // The version file is read back through a relative path, so the current directory is
            // switched to a fresh folder and restored in finally even if an assert fails.
            Directory.SetCurrentDirectory(NewFolder());
            try
            {
                Assert.True(VersionHelper.UpdateLoacalVersion(new TVersion { VersionNumber = "1.0.4.20" }));
                Assert.Equal("1.0.4.20", VersionHelper.GetLoacalVersion().VersionNumber);
                byte[] stored = File.ReadAllBytes(VersionHelper.VersionFileName);
                // Each stored byte is the ASCII JSON byte plus 12, so subtracting 12 gives the
                // exact JSON back; for example, '{' (123) is stored as 135.
                Assert.Equal("{\"VersionNumber\":\"1.0.4.20\"}", Encoding.ASCII.GetString(stored.Select(b => (byte)(b - 12)).ToArray()));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
        }

        [Fact]
        public void UncompressFile_ExtractsAndReplacesOnlyWithOverwrite()
        {
            string folder = NewFolder();
            string zip = Path.Combine(folder, "a.zip");
            // The zip is rebuilt with new content on each pass. With overwrite true, the second
            // extraction replaces u1/Start.exe; with overwrite false, the existing file makes it
            // throw an IOException.
            foreach (string content in new[] { "one", "two" })
            {
                File.Delete(zip);
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry("u1/Start.exe").Open()))
                {
                    writer.Write(content);
                }
                FileHelper.UncompressFile(Path.Combine(folder, "out"), zip, true);
                Assert.Equal(content, File.ReadAllText(Path.Combine(folder, "out", "u1", "Start.exe")));
            }
            Assert.ThrowsAny<IOException>(() => FileHelper.UncompressFile(Path.Combine(folder, "out"), zip, false));
        }

        /// <summary>Waits up to ten seconds for a background download to reach the condition.</summary>
        private static void WaitFor(Func<bool> condition)
        {
            // The final assert re-evaluates the condition, so a timeout fails the test instead of
            // passing silently.
            for (int i = 0; i < 1000 && !condition(); i++) Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void Downloads_LandUnderUrlPathsReportToTheEndAndResumeAfterStop()
        {
            var files = new Dictionary<string, byte[]>
            {
                ["/Yun/12/Start.exe"] = Encoding.ASCII.GetBytes("start"),
                ["/Yun/12/res/a.dat"] = new byte[1000],
                ["/Yun/12/res/b.dat"] = new byte[2000],
            };
            using (var server = new LocalHttpServer(files))
            {
                // Each key loses its leading slash before the prefix is prepended, so the prefix
                // is expected to end with '/'.
                List<string> urls = files.Keys.Select(k => server.Prefix + k.TrimStart('/')).ToList();
                string folder = NewFolder();
                string config = Path.Combine(folder, "Yun12.config");

                var reports = new ConcurrentQueue<string>();
                CourseDownloadFile first = null;
                // first is declared before it is assigned so the callback can stop its own
                // download after the first file; exactly one report, 1/3, is then expected.
                first = new CourseDownloadFile("Yun12", config, urls, (done, total) => { first.Stop(); reports.Enqueue(done + "/" + total); });
                Assert.True(first.Start());
                WaitFor(() => reports.Count == 1);

                // A second download with the same config resumes: it reports only 2/3 and 3/3, and
                // each file is requested once in all, so files finished by the first run are not
                // fetched again.
                Assert.True(new CourseDownloadFile("Yun12", config, urls, (done, total) => reports.Enqueue(done + "/" + total)).Start());
                WaitFor(() => reports.Count == 3);
                Assert.Equal(new[] { "1/3", "2/3", "3/3" }, reports);
                Assert.All(files.Keys, k => Assert.Equal(1, server.Requests[k]));
                // Files land in the config's folder at their URL path, so /Yun/12/Start.exe
                // becomes Yun\12\Start.exe beside Yun12.config.
                Assert.Equal("start", File.ReadAllText(Path.Combine(folder, "Yun", "12", "Start.exe")));
                Assert.Equal(2000, new FileInfo(Path.Combine(folder, "Yun", "12", "res", "b.dat")).Length);

                var progress = new ConcurrentQueue<float>();
                // RehabDownloadFile reports the fraction of files done together with a speed; a
                // negative speed is queued as −1, which would break the sequence check.
                Assert.True(new RehabDownloadFile("DrMusic-M11", Path.Combine(folder, "Rehab", "DrMusic-M11.config"), urls, (p, speed) => progress.Enqueue(speed >= 0 ? p : -1)).Start());
                WaitFor(() => progress.Count == 3);
                Assert.Equal(new[] { 1f / 3, 2f / 3, 1f }, progress);
                Assert.True(File.Exists(Path.Combine(folder, "Rehab", "Yun", "12", "res", "a.dat")));

                string doneConfig = Path.Combine(folder, "Rehab", "DrMusic-M12.config");
                // A config that already lists every URL counts as finished: the download reports 1
                // once and fetches nothing, which the request counts at the end confirm.
                File.WriteAllLines(doneConfig, urls);
                var last = new ConcurrentQueue<float>();
                Assert.True(new RehabDownloadFile("DrMusic-M12", doneConfig, urls, (p, speed) => last.Enqueue(p)).Start());
                WaitFor(() => last.Count == 1);
                Assert.Equal(new[] { 1f }, last);

                var stopped = new CourseDownloadFile("Yun12", config, urls, (done, total) => reports.Enqueue("stopped"));
                // Calling Stop before Start makes Start return false, and no report is made.
                stopped.Stop();
                Assert.False(stopped.Start());

                // A file that fails is logged and ends the download, with no report.
                string missing = server.Prefix + "missing";
                string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                // missing comes first, so its failure ends the run before urls[0] is requested.
                // Each request count therefore stays at 2, one from each earlier run that fetched,
                // and the reports stay at 3.
                Assert.True(new CourseDownloadFile("x", Path.Combine(folder, "x.config"), new List<string> { missing, urls[0] }, (done, total) => reports.Enqueue("x")).Start());
                WaitFor(() =>
                {
                    if (!File.Exists(log)) return false;
                    using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        return reader.ReadToEnd().Contains(missing);
                });
                Assert.All(files.Keys, k => Assert.Equal(2, server.Requests[k]));
                Assert.Equal(3, reports.Count);
            }
        }
    }
}
