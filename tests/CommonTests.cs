/*
 * Checks the shared helpers against real files, a loopback HTTP server and the container
 * configuration: container mappings, DES round trips, HTTP GET with logging, age in whole years,
 * the shipped API URL file and log cleanup. Log checks open today's log under the base directory
 * with FileShare.ReadWrite, so they can read it while the logger may still hold it open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CalveRen.Bussiness;
using CalveRen.Container;
using CalveRen.Interface;
using DortaLia.Common.Helper;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        [Fact]
        public void Container_ResolvesTheMappingsOfUnityConfigAndRefusesAnUnknownName()
        {
            // The named container must map IBasic and IDevice to these business classes, and a
            // name with no container must throw.
            Assert.IsType<BasicBussiness>(IOCUnityContainer.ResolveContainer<IBasic>("CalveRenContainer"));
            Assert.IsType<DeviceBussiness>(IOCUnityContainer.ResolveContainer<IDevice>("CalveRenContainer"));
            Assert.ThrowsAny<Exception>(() => IOCUnityContainer.ResolveContainer<IBasic>("NoSuchContainer"));
        }

        [Fact]
        public void CryptHelper_RoundTripsAndAnotherKeyDoesNotGiveTheTextBack()
        {
            // The same string is passed for both key arguments. The cipher must differ from the
            // plain text and decrypt back to it, including the non-ASCII characters.
            string cipher = CryptHelper.DESEncrypt("密码 secret", "<DESKEY>", "<DESKEY>");
            Assert.NotEqual("密码 secret", cipher);
            Assert.Equal("密码 secret", CryptHelper.DESDecrypt(cipher, "<DESKEY>", "<DESKEY>"));
            string other = null;
            // A wrong key may throw CryptographicException, which is caught here, or may yield
            // other text; either way, other is not the plain text.
            try { other = CryptHelper.DESDecrypt(cipher, "<OTHKEY>", "<DESKEY>"); }
            catch (CryptographicException) { }
            Assert.NotEqual("密码 secret", other);
        }

        [Fact]
        public void WebHelper_GetReturnsTheBodyOrNullWhenNothingListens()
        {
            using (var server = new LocalHttpServer(new Dictionary<string, byte[]> { ["/v"] = Encoding.UTF8.GetBytes("版本 1.0") }))
            {
                Assert.Equal("版本 1.0", WebHelper.Get(server.Prefix + "v"));
            }
            // A free port has no listener, so Get must return null. The log must name the path,
            // followed by ';', but must not contain the random query value.
            string password = Guid.NewGuid().ToString();
            Assert.Null(WebHelper.Get("http://127.0.0.1:" + LocalHttpServer.FreePort() + "/v?password=" + password));
            string log;
            using (var reader = new StreamReader(new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                log = reader.ReadToEnd();
            Assert.Contains("/v;", log);
            Assert.DoesNotContain(password, log);
        }

        [Fact]
        public void AgeHelper_CountsWholeYears()
        {
            var birthday = new DateTime(2000, 6, 15);
            // One day short of the birthday counts one year fewer; on the birthday itself the
            // count rises to 18.
            Assert.Equal(17, AgeHelper.GetAgeYear(birthday, new DateTime(2018, 6, 14)));
            Assert.Equal(18, AgeHelper.GetAgeYear(birthday, new DateTime(2018, 6, 15)));
        }

        [Fact]
        public void ApiUrlConfigHelper_ReadsTheShippedFile()
        {
            Assert.StartsWith("http://", ApiUrlConfigHelper.GetApiUrlValue("clientVersion"));
            Assert.Contains("{1}", ApiUrlConfigHelper.GetApiUrlValue("getversion2"));
        }

        [Fact]
        public void LogHelper_DeleteLogRemovesOldLogsAndKeepsToday()
        {
            LogHelper.SaveLog("kept");
            string logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            string today = Path.Combine(logDir, DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            string old = Path.Combine(logDir, "2000-01-01.log");
            // A log file last written eight days ago must be deleted, while today's log, just
            // written, must keep its content.
            File.WriteAllText(old, "old");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-8));

            LogHelper.DeleteLog();

            Assert.False(File.Exists(old));
            Assert.Contains("kept", File.ReadAllText(today));
        }
    }
}
