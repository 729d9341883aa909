using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Jaltavan.Util
{
    /// <summary>
    /// Encrypts text with a key, for what the program keeps protected: saved solutions with an
    /// encryption key, and stored database passwords. AES with a key derived from the key text
    /// and a fresh salt for each text; the result is base-64 text that carries the salt.
    /// </summary>
    public static class Cryptic
    {
        const int SaltSize = 16;
        const int Iterations = 10000;

        public static string EncryptString(string text, string key)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            using (Aes aes = CreateAes(key, salt))
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(salt, 0, salt.Length);
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    cs.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Gives null when the key is not the one the text was encrypted with: the callers compare
        /// the result with what they expect (a solution's challenge text) and report a wrong key.
        /// </summary>
        public static string DecryptString(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);
            using (Aes aes = CreateAes(key, salt))
            using (MemoryStream ms = new MemoryStream())
            {
                try
                {
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
                        cs.Write(data, SaltSize, data.Length - SaltSize);
                }
                catch (CryptographicException)
                {
                    return null;
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(key, salt, Iterations))
            {
                aes.Key = kdf.GetBytes(32);
                aes.IV = kdf.GetBytes(16);
            }
            return aes;
        }
    }
}
