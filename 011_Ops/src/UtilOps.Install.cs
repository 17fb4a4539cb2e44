using System;
using System.IO;
using System.Linq;
using CryptUtil;
using Microsoft.Win32;

namespace Ops
{
    /// <summary>
    /// The installation's values in HKLM\SOFTWARE\Prilaria\&lt;product&gt; &lt;major&gt;\Install (the
    /// product named as its data folder is). Dates are FILETIME (UTC) numbers encrypted with
    /// NovaCryptUtil.FILE_ENCRYPTION_PASSWORD: "Activation" (the last activation), "LastAnnouncementsCheck",
    /// "ExtraInfo"; "Manual" is the encrypted key of a manual activation. A registration kept in the
    /// registry instead of an activation file is "Registration" (the product key), "Prolongations"
    /// and "InstallationStart", each encrypted the same way.
    /// </summary>
    public static partial class UtilOps
    {
        private const string REGISTRATION = "Registration";

        private static string GetInstallKey()
        {
            string product = GetProductFolders().Select(Path.GetFileName).FirstOrDefault();
            return product == null ? null : @"HKEY_LOCAL_MACHINE\SOFTWARE\Prilaria\" + product + @"\Install";
        }

        public static void AddRegistryInfo(string name, string value)
        {
            string key = GetInstallKey();
            if (key != null)
                Registry.SetValue(key, name, value);
        }

        private static string GetRegistryInfo(string name)
        {
            string key = GetInstallKey();
            return key == null ? string.Empty : Registry.GetValue(key, name, null) as string ?? string.Empty;
        }

        private static string GetEncryptedRegistryInfo(string name)
        {
            return NovaCryptUtil.DecryptString(GetRegistryInfo(name), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);
        }

        /// <summary>The date stored under name is today (local time).</summary>
        public static bool DidCheckToday(string name)
        {
            long time;
            return long.TryParse(GetEncryptedRegistryInfo(name), out time) && time > 0
                && DateTime.FromFileTimeUtc(time).ToLocalTime().Date == DateTime.Today;
        }

        public static bool HasRegistrationInfoInRegistry()
        {
            return GetEncryptedRegistryInfo(REGISTRATION).Length > 0;
        }

        /// <summary>The registration in the registry is for this product key.</summary>
        public static bool ValidRegistrationInfoInRegistry(string productKey)
        {
            return !string.IsNullOrEmpty(productKey) && GetEncryptedRegistryInfo(REGISTRATION) == productKey;
        }

        /// <summary>A value of the registration in the registry (RegistrationRegInfo.Prolongations, .InstallationStart).</summary>
        public static string GetRegInfoFromRegistry(string name)
        {
            return GetEncryptedRegistryInfo(name);
        }

        /// <summary>The installation's own id ("InstallId"); made and stored on first use when create is set, else "" until then.</summary>
        public static string GetInstallationUniqueGuid(bool create)
        {
            string id = GetRegistryInfo("InstallId");
            if (id.Length == 0 && create)
            {
                id = Guid.NewGuid().ToString();
                AddRegistryInfo("InstallId", id);
            }
            return id;
        }
    }
}
