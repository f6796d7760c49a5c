using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
namespace DorneTor.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// 从文件读取为流
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static Stream FileToStream(string filePath)
        {
            // The whole file is copied into memory, so the file handle is closed before the caller
            // reads.
            Stream stream = new MemoryStream();
            
            // Opened for reading only: a missing path throws and a read-only file can be read.
            using(FileStream fileStream = new FileStream(filePath,FileMode.Open,FileAccess.Read))
            {
                fileStream.CopyTo(stream);
            }

            // CopyTo leaves the position at the end, so rewind before returning.
            stream.Position = 0;
            return stream;
        }

        
        /// <summary>
        /// 将流写入文件
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filePath"></param>
        public static void StreamToFile(Stream stream,string filePath)
        {


            // Create truncates an existing file, so shorter content leaves no stale tail.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
            {
                // Copying starts at the stream's current position, so callers must rewind first.
                stream.CopyTo(fileStream);
                
            }


        }

        /// <summary>
        /// 从流返回字节数组
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static byte[] StreamToBytes(Stream stream)
        {
            using (MemoryStream msstream = new MemoryStream())
            {
                stream.CopyTo(msstream);

                return msstream.ToArray();
            }
        }

        /// <summary>
        /// 从字节数组持久化流
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static Stream BytesToStream(byte[] buffer)
        {
            Stream stream = new MemoryStream();

            stream.Write(buffer, 0, buffer.Length);

            // Write leaves the position at the end, so rewind or readers get nothing.
            stream.Position = 0;

            return stream;

        }

        public delegate void DelegateUncompressFile(string desFolder, string zipPath, bool overwrite);

        /// <summary>
        /// 解压zip到目标文件夹
        /// </summary>
        /// <param name="desFolder">目标文件夹</param>
        /// <param name="zipPath">zip文件</param>
        /// <param name="overwrite">是否覆盖已有文件</param>
        public static void UncompressFile(string desFolder, string zipPath, bool overwrite)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(desFolder, entry.FullName);
                    // An entry without a name is a folder.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, overwrite);
                }
            }
        }
    }
}
