/*
 * Stores the local version record as JSON in a file whose bytes are each shifted by 12.
 * GetLoacalVersion reverses the shift and deserializes the result, and UpdateLoacalVersion
 * serializes and applies the shift, so both must keep the same offset and ASCII encoding. The file
 * name is relative, so the file lives in the process's current directory.
 */
using System.Text;
using System.IO;
using DorneTor.Model;
using Newtonsoft.Json;

namespace DorneTor.Helper
{
    public static class VersionHelper
    {
        public const string VersionFileName = "version.tig";
        public const string DownloadTempFile = "temp.zip";

        /// <summary>
        /// 获取本地当前版本信息
        /// </summary>
        /// <returns></returns>
        public static TVersion GetLoacalVersion()
        {
            if (File.Exists(VersionFileName))
            {
                using (Stream VersionStream = FileHelper.FileToStream(VersionFileName))
                {
                    byte[] buffer = FileHelper.StreamToBytes(VersionStream);

                    for (int i = 0; i < buffer.Length; i++)
                    {
                        // Undoes the +12 applied on write: a stored 77 becomes 65 ('A'). Byte
                        // arithmetic wraps instead of throwing in the default unchecked context.
                        buffer[i] -= 12;
                    }

                    string VersionJson = System.Text.ASCIIEncoding.ASCII.GetString(buffer);

                    // Malformed JSON yields null, the same result as a missing file.
                    try
                    {
                        return JsonConvert.DeserializeObject<TVersion>(VersionJson);

                    }
                    catch
                    { }
                }

            }

            return null;
        }

        /// <summary>
        /// 修改本地版本信息
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool UpdateLoacalVersion(TVersion version)
        {
            if (!File.Exists(VersionFileName))
            {
                File.Create(VersionFileName).Dispose();
            }

            string VersionJson = JsonConvert.SerializeObject(version);

            // ASCII turns any non-ASCII character into '?' before the shift.
            byte[] buffer = System.Text.ASCIIEncoding.ASCII.GetBytes(VersionJson);

            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] += 12;
            }

            using (Stream VersionStream = FileHelper.BytesToStream(buffer))
            {
                // A write failure returns false instead of throwing.
                try
                {
                    FileHelper.StreamToFile(VersionStream, VersionFileName);

                    return true;
                }
                catch
                { }

                return false;
            }

        }
    }
}
