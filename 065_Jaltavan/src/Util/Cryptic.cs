using System;
using System.Security.Cryptography;
using System.Text;

namespace Jaltavan.Util
{
    /// <summary>
    /// Encrypts short texts (saved credentials, encrypted solutions) with a text key: AES with the
    /// SHA-256 of the key, a random IV in front, Base64 text out.
    /// </summary>
    public static class Cryptic
    {
        /// <summary>
        /// Encrypts a text with a key; a null text is taken as empty.
        /// </summary>
        public static string EncryptString(string text, string key)
        {
            using (Aes aes = Create(key))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                byte[] all = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(all, 0);
                cipher.CopyTo(all, aes.IV.Length);
                return Convert.ToBase64String(all);
            }
        }

        /// <summary>
        /// Decrypts what EncryptString gave with the same key; a wrong key gives null.
        /// </summary>
        public static string DecryptString(string text, string key)
        {
            using (Aes aes = Create(key))
            {
                byte[] all = Convert.FromBase64String(text);
                byte[] iv = new byte[16];
                Array.Copy(all, iv, iv.Length);
                aes.IV = iv;
                try
                {
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(all, iv.Length, all.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
                catch (CryptographicException)
                {
                    return null;
                }
            }
        }

        private static Aes Create(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
