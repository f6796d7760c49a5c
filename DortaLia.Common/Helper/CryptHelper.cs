/*
 * Encrypts and decrypts text with DES in CBC mode and PKCS7 padding. The key and IV are given as
 * text, and their UTF-8 bytes are used directly.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DortaLia.Common.Helper
{
    /// <summary>
    /// DES-CBC of UTF-8 text with a Base64 result (the remembered passwords).
    /// </summary>
    public static class CryptHelper
    {
        public static string DESEncrypt(string text, string key, string iv)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            // Example: 5 bytes of text pad to 8 cipher bytes, or 12 Base64 characters. 16 bytes
            // gain a whole padding block, giving 24 bytes and 32 characters.
            return Convert.ToBase64String(Transform(data, key, iv, true));
        }

        /// <summary>
        /// Throws on a wrong key or text that is not such an encryption.
        /// </summary>
        public static string DESDecrypt(string text, string key, string iv)
        {
            // Text that is not Base64 throws FormatException here.
            byte[] data = Convert.FromBase64String(text);
            return Encoding.UTF8.GetString(Transform(data, key, iv, false));
        }

        private static byte[] Transform(byte[] data, string key, string iv, bool encrypt)
        {
            // DES needs exactly 8 bytes for the key and for the IV, so each string must encode to
            // 8 UTF-8 bytes. Eight ASCII characters fit; any non-ASCII character takes more than
            // one byte.
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (ICryptoTransform transform = encrypt
                ? des.CreateEncryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv))
                : des.CreateDecryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv)))
            using (MemoryStream ms = new MemoryStream())
            {
                // Disposing the CryptoStream writes the final padded block, so ms is read only
                // after this block ends.
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
