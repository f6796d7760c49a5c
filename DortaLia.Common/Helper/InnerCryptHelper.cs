using System;
using System.Security.Cryptography;
using System.Text;

namespace DortaLia.Common.Helper
{
    /// <summary>
    /// Encrypts the launch token handed to the downloaded programs: AES with a key of any length
    /// (hashed to 256 bits) and a fresh IV in front of the cipher text, as Base64, which holds no
    /// '-' (the callers join arguments with '-').
    /// </summary>
    public static class InnerCryptHelper
    {
        public static string Encrypt(string text, string key)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(text);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }
    }
}
