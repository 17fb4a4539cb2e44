using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using CryptUtil;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace Ops
{
    /// <summary>
    /// The OEM's installation files, in %ProgramData%\Prilaria\&lt;product&gt; &lt;major&gt;\&lt;oem&gt;:
    /// <list type="bullet">
    /// <item>&lt;oem&gt;.lic, the licence, and &lt;oem&gt;.act, the activation: the maker's signed files.
    /// UTF-16 text of two lines: "SLIC#01" + Base64 of the UTF-8 body, then Base64 of the body's
    /// SHA1withRSA signature. The body is "KEY=value" lines (sections "[…]" and ";" comments are
    /// skipped): licence keys (KLK, KLT, KTR, KOV, KRC, KPV, KMI, pdf… features) in the licence,
    /// StickerCode, HWIDKey, Registration…, RecurrentCheck, GracePeriod, ActivateBefore and
    /// ActivationDate in the activation.</item>
    /// <item>&lt;oem&gt;.ctm, the customization (not signed): UTF-16 text "NCTM#01" +
    /// NovaCryptUtil.EncryptString of its "KEY=value" lines with FILE_ENCRYPTION_PASSWORD.
    /// &lt;oem&gt;.cfg, the application and company of an OEM or SDK edition (CFGCodes), has the same
    /// form with the header "NCFG#01".</item>
    /// </list>
    /// </summary>
    public static partial class UtilOps
    {
        public const string SIGNED_START_NUMBER = "SLIC#01";
        public const string CTM_START_NUMBER = "NCTM#01";

        public enum ValidKeyResultEnum
        {
            ValidKey,
            InvalidHWIDKey,
            InvalidKey,
            BlackListedLicenceKey
        }

        /// <summary>The product folders, %ProgramData%\Prilaria\&lt;product&gt; &lt;major&gt;, of the entry program's major version.</summary>
        private static IEnumerable<string> GetProductFolders()
        {
            string company = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria");
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            string major = " " + entry.GetName().Version.Major;
            if (!Directory.Exists(company))
                return Enumerable.Empty<string>();
            return Directory.GetDirectories(company).Where(d => d.EndsWith(major, StringComparison.Ordinal)).OrderBy(d => d, StringComparer.Ordinal);
        }

        /// <summary>
        /// The OEM's data folder: %ProgramData%\Prilaria\&lt;product&gt; &lt;major&gt;\&lt;oem&gt;, where
        /// &lt;major&gt; is the entry program's major version. Null when no product folder holds the OEM.
        /// </summary>
        public static string GetOemFolder(string oemID)
        {
            if (string.IsNullOrEmpty(oemID))
                return null;
            return GetProductFolders().Select(d => Path.Combine(d, oemID)).FirstOrDefault(Directory.Exists);
        }

        /// <summary>The file of the OEM's data folder (or of the given folder) that holds the keys of the given kind.</summary>
        public static string GetFilePath(string oemID, FileType type, string folder = null)
        {
            folder = folder ?? GetOemFolder(oemID);
            return folder == null ? null : Path.Combine(folder, oemID + GetExtension(type));
        }

        private static string GetExtension(FileType type)
        {
            switch (type)
            {
                case FileType.CTM:
                    return ".ctm";
                case FileType.Key:
                case FileType.ACT:
                case FileType.Activation:
                    return ".act";
                default:
                    return ".lic";
            }
        }

        public static bool HasFile(string oemID, FileType type)
        {
            string path = GetFilePath(oemID, type);
            return path != null && File.Exists(path);
        }

        /// <summary>
        /// Reads a key of the OEM's installation files; "" when no file holds it. The kind names the
        /// file looked in first; the licence and the activation are then both searched, so a key is
        /// found whichever of the two holds it. The customization file is read only for FileType.CTM.
        /// Signed files give their keys only when the signature verifies against the maker's key
        /// (Cryptography.DecodeRSAPublicKey), so without it they give nothing. folder is the folder
        /// holding the OEM's files (a remote client's copy) instead of the OEM's data folder. The
        /// last argument is the callers' call shape: every read verifies the signature.
        /// </summary>
        public static string GetKey(string oemID, string key, FileType type = FileType.License, string folder = null, bool flag = true)
        {
            List<FileType> kinds = new List<FileType>();
            if (type == FileType.CTM)
                kinds.Add(FileType.CTM);
            kinds.AddRange(GetExtension(type) == ".act" ? new[] { FileType.Activation, FileType.License } : new[] { FileType.License, FileType.Activation });
            foreach (FileType kind in kinds)
            {
                string value;
                if (ReadKeys(GetFilePath(oemID, kind, folder), kind == FileType.CTM ? CTM_START_NUMBER : null).TryGetValue(key, out value))
                    return value;
            }
            return string.Empty;
        }

        /// <summary>Reads a key of the signed licence file at path (e.g. one the user chose); "" when it does not verify.</summary>
        public static string GetKeyFromCustomPath(string key, string path)
        {
            string value;
            return ReadKeys(path, null).TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>
        /// The keys of a file: a signed one when header is null, else one of the encrypted form
        /// (header + the encrypted lines, e.g. the customization). None when it is missing or not right.
        /// </summary>
        internal static Dictionary<string, string> ReadKeys(string file, string header)
        {
            if (file == null || !File.Exists(file))
                return new Dictionary<string, string>();
            if (header == null)
                return ReadSigned(file);
            string content = File.ReadAllText(file, Encoding.Unicode);
            if (!content.StartsWith(header, StringComparison.Ordinal))
                return new Dictionary<string, string>();
            return ParseKeys(NovaCryptUtil.DecryptString(content.Substring(header.Length), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
        }

        /// <summary>The keys of a signed file, or none when its form or its signature is not right.</summary>
        private static Dictionary<string, string> ReadSigned(string file)
        {
            try
            {
                string[] lines = File.ReadAllLines(file, Encoding.Unicode);
                RsaKeyParameters publicKey = Cryptography.DecodeRSAPublicKey();
                if (publicKey != null && lines.Length >= 2 && lines[0].StartsWith(SIGNED_START_NUMBER, StringComparison.Ordinal))
                {
                    byte[] body = Convert.FromBase64String(lines[0].Substring(SIGNED_START_NUMBER.Length));
                    byte[] signature = Convert.FromBase64String(lines[1]);
                    ISigner signer = SignerUtilities.GetSigner("Sha1WithRSAEncryption");
                    signer.Init(false, publicKey);
                    signer.BlockUpdate(body, 0, body.Length);
                    if (signer.VerifySignature(signature))
                        return ParseKeys(Encoding.UTF8.GetString(body));
                }
            }
            catch (FormatException)
            {
            }
            return new Dictionary<string, string>();
        }

        private static Dictionary<string, string> ParseKeys(string text)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = line.IndexOf('=');
                if (index > 0 && !line.StartsWith(";"))
                    keys[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }
            return keys;
        }

        /// <summary>The activation file verifies and was issued for the licence's product key.</summary>
        public static bool ValidActivationLicense(string oemID, string folder = null)
        {
            string sticker;
            return ReadKeys(GetFilePath(oemID, FileType.Activation, folder), null).TryGetValue(ActivationCodes.STICKER_CODE, out sticker)
                && sticker.Length > 0 && sticker == GetKey(oemID, "KLK", FileType.License, folder);
        }

        /// <summary>
        /// The licence verifies and its product key is not black-listed: the number formed by the
        /// key's digits lies in none of the ranges [first, second] of BlackListClass.Keys.
        /// </summary>
        public static bool ValidBlackListLicense(string oemID, string folder = null)
        {
            string key = GetKey(oemID, "KLK", FileType.License, folder);
            if (key.Length == 0)
                return false;
            long number;
            if (!long.TryParse(new string(key.Where(char.IsDigit).ToArray()), out number))
                return true;
            return !BlackListClass.Keys.Any(range => number >= range.first && number <= range.second);
        }

        /// <summary>
        /// Copies the licence that the installation put beside the programs (&lt;oem&gt;.lic in the
        /// entry program's folder) into the OEM's data folder when that folder lacks it or holds an
        /// older one. Failures leave the files as they are. The folder is the one the licence's
        /// readers read (GetOemFolder), whatever product name (the callers' CPN) is passed.
        /// </summary>
        public static void TryCopyLicFile(string productName, string oemID)
        {
            try
            {
                string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, oemID + ".lic");
                string folder = GetOemFolder(oemID);
                string target = Path.Combine(folder ?? string.Empty, oemID + ".lic");
                if (File.Exists(source) && folder != null
                    && (!File.Exists(target) || File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(target)))
                    File.Copy(source, target, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Puts the OEM's licence and activation files into &lt;oem&gt;Lic.zip beside them, which the
        /// WAF service hands to its clients. The archive is rewritten when a file is newer than it, or always when forced.
        /// </summary>
        public static void UpdateZipLicFile(string oemID, bool force)
        {
            string folder = GetOemFolder(oemID);
            if (folder == null)
                return;
            string zipPath = Path.Combine(folder, oemID + "Lic.zip");
            string[] files = new[] { ".lic", ".act" }.Select(e => Path.Combine(folder, oemID + e)).Where(File.Exists).ToArray();
            DateTime zipTime = File.Exists(zipPath) ? File.GetLastWriteTimeUtc(zipPath) : DateTime.MinValue;
            if (!force && files.All(f => File.GetLastWriteTimeUtc(f) <= zipTime))
                return;
            if (File.Exists(zipPath))
                File.Delete(zipPath);
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                    zip.CreateEntryFromFile(file, Path.GetFileName(file));
            }
        }
    }
}
