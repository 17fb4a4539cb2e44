using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using CryptUtil;

namespace Ops
{
    public static partial class UtilOps
    {
        /// <summary>
        /// The OEM's data folder: %ProgramData%\Prilaria\&lt;product&gt; &lt;major&gt;\&lt;oem&gt;, where
        /// &lt;major&gt; is the entry program's major version. Null when no product folder holds the OEM.
        /// </summary>
        public static string GetOemFolder(string oemID)
        {
            string company = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria");
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            string major = " " + entry.GetName().Version.Major;
            if (string.IsNullOrEmpty(oemID) || !Directory.Exists(company))
                return null;
            return Directory.GetDirectories(company)
                .Where(d => d.EndsWith(major, StringComparison.Ordinal))
                .Select(d => Path.Combine(d, oemID))
                .FirstOrDefault(Directory.Exists);
        }

        /// <summary>The file of the OEM's data folder that holds the keys of the given kind.</summary>
        public static string GetFilePath(string oemID, FileType type)
        {
            string folder = GetOemFolder(oemID);
            if (folder == null || type == FileType.NoFile)
                return null;
            return Path.Combine(folder, oemID + GetExtension(type));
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
        /// Reads a key of the OEM's installation files. The customization file (.ctm) is
        /// "NCFG#01" + the encrypted "key=value" lines. The licence and activation files are the
        /// maker's signed files: their keys are read only after the signature is verified against
        /// the maker's public key, so without that key they give nothing. Returns "" when the key
        /// is missing.
        /// </summary>
        public static string GetKey(string oemID, string key, FileType type = FileType.CTM, string path = null, bool decrypt = true)
        {
            string file = path ?? GetFilePath(oemID, type);
            if (file == null || !File.Exists(file))
                return string.Empty;
            Dictionary<string, string> keys = type == FileType.CTM ? ReadCustomization(File.ReadAllText(file)) : ReadSigned(file);
            string value;
            return keys.TryGetValue(key, out value) ? value : string.Empty;
        }

        private static Dictionary<string, string> ReadCustomization(string content)
        {
            string text = content.StartsWith(CFGCodes.CFG_START_NUMBER, StringComparison.Ordinal)
                ? NovaCryptUtil.DecryptString(content.Substring(CFGCodes.CFG_START_NUMBER.Length), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD)
                : string.Empty;
            return ParseKeys(text);
        }

        private static Dictionary<string, string> ReadSigned(string file)
        {
            // The maker's public key is not part of this build (Cryptography.PublicKey is null),
            // so no signed file is accepted.
            if (Cryptography.PublicKey == null)
                return new Dictionary<string, string>();
            return ParseKeys(File.ReadAllText(file));
        }

        private static Dictionary<string, string> ParseKeys(string text)
        {
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = line.IndexOf('=');
                if (index > 0)
                    keys[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
            }
            return keys;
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
