using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CryptUtil
{
    /// <summary>
    /// String encryption used for stored secrets, compiled profiles and the licence tamper seal:
    /// AES-256-CBC with a key derived from the password (PBKDF2-SHA1), a random IV in front of the
    /// cipher text, Base64 on the outside. The passwords below are this build's own.
    /// </summary>
    public static class NovaCryptUtil
    {
        public const string SALT = "h7Qe2LwZ9xVb4NcT";
        public const string FILE_ENCRYPTION_PASSWORD = "fT3k9Pq2Zr8LmW5x";
        public const string STRING_ENCRYPTION_PASSWORD = "s8Vn4Ke7Yt2HdQ6j";

        private static readonly byte[] KeySalt = Encoding.ASCII.GetBytes("CryptUtil.NovaCryptUtil");
        private const int Iterations = 1000;

        /// <summary>An empty text stays empty, as the callers' checks for a password not set expect.</summary>
        public static string EncryptString(string text, string password)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(password);
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>Returns the plain text, or an empty string when the text was not encrypted with this password.</summary>
        public static string DecryptString(string text, string password)
        {
            try
            {
                byte[] data = Convert.FromBase64String(text ?? string.Empty);
                using (Aes aes = Aes.Create())
                {
                    byte[] iv = new byte[aes.BlockSize / 8];
                    if (data.Length <= iv.Length)
                        return string.Empty;
                    Array.Copy(data, iv, iv.Length);
                    aes.Key = DeriveKey(password);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
        }

        private static byte[] DeriveKey(string password)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(password ?? string.Empty, KeySalt, Iterations))
            {
                return derive.GetBytes(32);
            }
        }
    }
}
