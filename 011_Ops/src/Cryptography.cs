using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Ops
{
    public static class Cryptography
    {
        /// <summary>
        /// The maker's RSA public key that signs licence and activation files, as Base64 of its DER
        /// SubjectPublicKeyInfo. It is the maker's and is not part of this build, so it is empty.
        /// </summary>
        private const string MakerPublicKey = "";

        /// <summary>
        /// The key that licence and activation signatures (SHA1withRSA) are verified with. Null in
        /// this build: without the maker's key no signature is accepted.
        /// </summary>
        public static RsaKeyParameters DecodeRSAPublicKey()
        {
            if (string.IsNullOrEmpty(MakerPublicKey))
                return null;
            return (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(MakerPublicKey));
        }

        /// <summary>
        /// Lower-case hex of SHA-1 over the UTF-8 text: the form the service stores the admin
        /// password in (the hash of "" means no password is set).
        /// </summary>
        public static string SHA1Hash(string text)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                StringBuilder hex = new StringBuilder(40);
                foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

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
