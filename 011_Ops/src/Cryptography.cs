using System;
using System.Security.Cryptography;
using System.Text;

namespace Ops
{
    public static class Cryptography
    {
        /// <summary>The maker's RSA public key that signs licence and activation files; it is not part of this build.</summary>
        public static readonly RSAParameters? PublicKey = null;

        /// <summary>
        /// Base64 of SHA-1(UTF-16 text, then salt) followed by the salt: the same form as the
        /// licence tamper seal that Licensing.ComputeHashSource builds.
        /// </summary>
        public static string ComputeHashString(string text, byte[] salt)
        {
            byte[] textBytes = Encoding.Unicode.GetBytes(text ?? string.Empty);
            byte[] input = new byte[textBytes.Length + salt.Length];
            Buffer.BlockCopy(textBytes, 0, input, 0, textBytes.Length);
            Buffer.BlockCopy(salt, 0, input, textBytes.Length, salt.Length);
            byte[] digest;
            using (SHA1 sha1 = SHA1.Create())
            {
                digest = sha1.ComputeHash(input);
            }
            byte[] result = new byte[digest.Length + salt.Length];
            Buffer.BlockCopy(digest, 0, result, 0, digest.Length);
            Buffer.BlockCopy(salt, 0, result, digest.Length, salt.Length);
            return Convert.ToBase64String(result);
        }
    }
}
