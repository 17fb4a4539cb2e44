/*
 * Fetches announcements for one fixed context from the activation web service and stores them,
 * encrypted, in a per-user registry value whose key path includes the entry assembly's major
 * version and the OEM id; an empty result writes an empty value instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using ServiceClient.ActivationWebService;
using CryptUtil;

namespace Announcements
{
    class Announcements
    {
        public static readonly string DOPDF_SAVE_CONTEXT = "dopdf-save-dialog"; 
        string annLink;
        ActivationAPIService client;
        string productKey;
        string oemID;
        string ctmAnnLink;
        int trialDay = -1;
        public Announcements(string productKey, string oemID, string ctmAnnLink)
        {
            client = new ActivationAPIService();
            this.productKey = productKey;
            this.oemID = oemID;
            this.ctmAnnLink = ctmAnnLink;
        }

        public void ReadAnnouncements()
        {
            // Exceptions from the service call or the registry write are swallowed, so the caller
            // never sees a failure.
            try
            {
                Int32 language = 0;
                List<AnnWsdl> annList = client.GetCtxAnnouncements(DOPDF_SAVE_CONTEXT, productKey, trialDay, language, "").ToList();
                if (annList != null && annList.Count > 0)
                {
                    foreach (AnnWsdl item in annList)
                    {
                        // Each entry adds its code, a pipe, its end date as a UTC file time and a
                        // comma, so codes A and B give A|t1,B|t2, and the next step cuts the final
                        // comma.
                        annLink += item.code + "|" + Convert.ToDateTime(item.end_date).ToFileTimeUtc().ToString() + ",";
                    }

                    annLink = annLink.Substring(0, annLink.Length - 1);
                    SaveAnnouncements(annLink);
                }
                else
                    SaveAnnouncements(string.Empty);
            }
            catch (Exception)
            { }
        }
        public void SaveAnnouncements(string link)
        {
            // Registry.SetValue creates this key if it does not exist yet.
            string path = @"HKEY_CURRENT_USER\Software\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @"\" + oemID;

            if (!string.IsNullOrEmpty(link))
            {
                Registry.SetValue(path, "Announcement", NovaCryptUtil.EncryptString(link, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));
                return;
            }
            // With no announcements the value is cleared to an empty string rather than deleted.
            Registry.SetValue(path, ("Announcement" ), "");
        }
    }
}
