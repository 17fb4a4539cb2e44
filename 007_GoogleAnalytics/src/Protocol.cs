/*
 * Uploads locally stored telemetry entries to an analytics collector as batched pageview hits,
 * then asks the local service to delete the entries counted as delivered. TrySendData sets the
 * order: GetCTMData loads the tracking ID and product name from an encrypted per-ID file,
 * GetUserAgent builds the agent string, GetData creates the service client and fetches entries,
 * and SendData posts them. SendData's returned index decides how many entries from the front of
 * the list get deleted. The fields client, TRACKING_ID, USER_AGENT and error and the statics
 * productName and version carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Ops;
using ServiceClient.WAFService;

namespace GoogleAnalytics
{
    public class Protocol
    {
        /// <summary>
        /// Created by GetData and used later for deletion, so GetData has to run before
        /// DeleteTelemetryData.
        /// </summary>
        WAFServiceContract client;

        // The collector's batch endpoint; the appSettings key AnalyticsCollectorURL of the program's
        // .config replaces it (runs and tests point it at the local stand-in).
        readonly string URL = System.Configuration.ConfigurationManager.AppSettings["AnalyticsCollectorURL"] ?? "https://www.google-analytics.com/batch";
        readonly string PROTOCOL_VERSION = "1";
        readonly string ANONYMIZE_IP = "1";
        string USER_AGENT = null;
        readonly string HIT_TYPE = "pageview";
        readonly string METHOD = "POST";
        /// <summary>
        /// A batch is posted after 20 hits or when the next hit would push it past 16384 UTF-8
        /// bytes; a single hit of 8192 bytes or more ends the loop.
        /// </summary>
        readonly int MAX_HITS_COUNT = 20;
        readonly int MAX_SINGLE_HIT_PAYLOAD = 8192;
        readonly int MAX_BATCH_PAYLOAD = 16384;

        /// <summary>
        /// Replaced by the value read in GetCTMData when the file parses; otherwise this literal is
        /// sent as the tid.
        /// </summary>
        string TRACKING_ID = "UA-XXXXXXX-X";
        /// <summary>
        /// A new GUID for each Protocol instance, so each run reports a different client ID.
        /// </summary>
        string CLIENT_ID = Guid.NewGuid().ToString();

        /// <summary>
        /// Static; set only by GetCTMData and read by GetUserAgent and by each hit's "an" field, so
        /// it stays null if the file cannot be read.
        /// </summary>
        static string productName;

        /// <summary>
        /// Lets TrySendData tell a failed first batch (index 0 with error) from a successful one
        /// (index 0 without).
        /// </summary>
        bool error = false;
        static Version version;

        public Protocol()
        {
            // GetUserAgent is static but reads this, so a Protocol must be constructed before it
            // is called.
            version = Assembly.GetEntryAssembly().GetName().Version;
        }

        /// <summary>
        /// Walks the entries in order, appends each encoded hit as a line of the current batch and
        /// posts the batch when it fills. Returns the last index recorded after a successful POST,
        /// or that index (0 if none) when a POST fails.
        /// </summary>
        private int SendData(string oemID, Collection<KeyValuePair<string, DateTime>> windowData)
        {
            // Replaced for every batch; after the loop Abort acts on whichever request was created
            // last.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            HttpWebResponse response = null;
            int idx = 0;
            string payload = String.Empty;
            int hitsCount = 0;
            int index = 0;

            while (idx <= windowData.Count - 1)
            {
                // data to be sent to the GA server
                var dataToBeSent = new Dictionary<string, string>();
                dataToBeSent.Add("v", PROTOCOL_VERSION);
                dataToBeSent.Add("tid", TRACKING_ID);
                dataToBeSent.Add("cid", CLIENT_ID);
                dataToBeSent.Add("t", HIT_TYPE);
                dataToBeSent.Add("dp", windowData[idx].Key);
                dataToBeSent.Add("aid", oemID);
                dataToBeSent.Add("av", version.Major + "." + version.Minor + "." + version.Build);
                dataToBeSent.Add("an", productName);
                dataToBeSent.Add("aip", ANONYMIZE_IP);

                // construct the data that will be sent
                var uniqueItem = dataToBeSent.Aggregate(
                    "",
                    (string result, KeyValuePair<string, string> next) => string.Format(
                        "{0}&{1}={2}",
                        result,
                        next.Key,
                        System.Web.HttpUtility.UrlEncode(next.Value)
                    )
                ).TrimEnd('&').TrimStart('&');

                // a unique item cannot exceed the max payload of the GA batching endpoint
                if (Encoding.UTF8.GetByteCount(uniqueItem) >= MAX_SINGLE_HIT_PAYLOAD)
                    break;

                // Set only when the hit does not fit by size; that hit is then held back and
                // starts the next payload.
                var sendData = false;

                // add the data to the payload if the total batch size is < MAX_BATCH_PAYLOAD && the total number of hits is < MAX_HITS_COUNT
                if (hitsCount < MAX_HITS_COUNT && Encoding.UTF8.GetByteCount((payload + uniqueItem + Environment.NewLine)) <= MAX_BATCH_PAYLOAD)
                {
                    payload += uniqueItem + Environment.NewLine;
                    hitsCount++;
                }
                // if adding the current item would exceed the maximum batch size send the data to the GA endpoint
                else if (Encoding.UTF8.GetByteCount((payload + uniqueItem + Environment.NewLine)) > MAX_BATCH_PAYLOAD)
                {
                    sendData = true;
                }

                // Also posts right after the 20th hit is appended, e.g. entries 0 to 19 go out
                // when idx is 19.
                if (sendData || hitsCount == MAX_HITS_COUNT)
                {
                    // The count restarts at 0 even when the held-back hit becomes the new payload
                    // below.
                    hitsCount = 0;
                    request = (HttpWebRequest)WebRequest.Create(URL);
                    request.Method = METHOD;
                    request.KeepAlive = false;
                    request.UserAgent = USER_AGENT;
                    // Matches the bytes written, since StreamWriter encodes UTF-8 by default.
                    request.ContentLength = Encoding.UTF8.GetByteCount(payload);
                    try
                    {
                        using (var requestStream = new StreamWriter(request.GetRequestStream()))
                        {
                            requestStream.Write(payload);
                        }
                        response = (HttpWebResponse)request.GetResponse();
                        try { response.Close(); }
                            catch { }
                        // index tracks the idx at which the last batch POST got a response.
                        index = idx;
                    }
                    catch (Exception)
                    {
                        // Stops all further sending, so entries after the last recorded index stay
                        // stored.
                        error = true;
                        return index;
                    }

                    // append the current row in case the current payload reached the maximum batch size
                    if (sendData) payload = uniqueItem + Environment.NewLine;
                    else payload = String.Empty;
                }
                idx++;
            }

            // Exceptions from aborting are ignored.
            try { request.Abort(); }
            catch { }
            // process the left overs of the data after the hits cycle finishes
            if (payload != String.Empty && Encoding.UTF8.GetByteCount(payload) < MAX_BATCH_PAYLOAD)
            {
                request = (HttpWebRequest)WebRequest.Create(URL);

                // set the method and headers to send the data using POST
                request.Method = METHOD;
                request.KeepAlive = false;

                request.ContentLength = Encoding.UTF8.GetByteCount(payload);
                try
                {
                    using (var requestStream = new StreamWriter(request.GetRequestStream()))
                    {
                        requestStream.Write(payload);
                    }
                    response = (HttpWebResponse)request.GetResponse();
                    // idx is past the last entry, or at an oversized one after the break, so idx -
                    // 1 is the last hit in this final batch; with 45 entries it is 44.
                    index = idx - 1;
                }
                catch (Exception)
                {
                    error = true;
                    return index;
                }
            }
            // response is null if nothing was posted; the resulting exception is swallowed.
            try { response.Close(); }
            catch { }

            return index;
        }

        /// <summary>
        /// Each step feeds the next: the tracking ID and product name must be loaded before the
        /// user agent and hits are built, and the client must exist before deletion.
        /// </summary>
        internal void TrySendData(string oemID)
        {
            error = false;
            GetCTMData(oemID);
            USER_AGENT = GetUserAgent(oemID);
            var dictToSend = GetData(oemID);
            if (dictToSend != null && dictToSend.Count > 0)
            {
                int val = SendData(oemID, dictToSend);
                // A failure on the first batch returns 0 with error set, so nothing is deleted.
                if (val > 0 || (val == 0 && !error))
                {
                    // Trims the list to its first val + 1 entries; e.g. 50 entries with val 19
                    // leave 20 to delete.
                    while (val < dictToSend.Count - 1)
                        dictToSend.RemoveAt(dictToSend.Count - 1);
                    // Failures of the delete call are ignored.
                    try { if (dictToSend != null && dictToSend.Count > 0) client.DeleteTelemetryData(oemID, dictToSend); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Produces "&lt;productName&gt; &lt;key&gt;/&lt;major.minor.build&gt; (Windows NT
        /// &lt;major.minor&gt;)", e.g. "Name K/11.2.345 (Windows NT 10.0)" for app version 11.2.345
        /// on OS version 10.0.
        /// </summary>
        private static string GetUserAgent(string oemID)
        {
            var windowsVersion = "Windows NT " + Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();
            var key = UtilOps.GetKey(oemID, "KEN");
            return productName + " " + key + "/" + version.Major + "." + version.Minor + "." + version.Build + " (" + windowsVersion + ")";
        }

        /// <summary>
        /// Points the SOAP client at localhost on the port stored under an HKLM key named with the
        /// app's major version, or at the binding's configured endpoint when the key is absent. Any
        /// failure, including in the fetch, returns null, which TrySendData treats as nothing to
        /// send.
        /// </summary>
        internal Collection<KeyValuePair<string, DateTime>> GetData(string oemID)
        {
            try
            {
                var subKey = @"SOFTWARE\Prilaria\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major.ToString();
                int port = -1;
                var key = Registry.LocalMachine.OpenSubKey(subKey);
                // A present key lacking ServicePort converts to 0, so port 0 is used.
                if (key != null) port = Convert.ToInt32(key.GetValue("ServicePort"));
                string url = null;
                if (port > -1) url = "http://localhost:" + port + "/novaPDF" + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "Service/Soap";
                if (!String.IsNullOrEmpty(url)) client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", url);
                else client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");

                return client.GetTelemetryData(oemID);
            }
            catch { return null; }
        }

        /// <summary>
        /// Reads a UTF-16 file named after the ID and decrypts its content only when the expected
        /// 7-character prefix is present. Each line is split at its first '=' and trimmed; two keys
        /// set the tracking ID and product name, and any other key is ignored. Errors are
        /// swallowed, leaving both values unchanged.
        /// </summary>
        public void GetCTMData(string oemID)
        {
            var CTMData = String.Empty;
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major + "\\" + oemID + "\\" + oemID + ".ctm";
                CTMData = File.ReadAllText(path, Encoding.Unicode);
                if (CTMData.StartsWith("NCTM#") && CTMData.StartsWith("NCTM#01"))
                {
                    CTMData = CryptUtil.NovaCryptUtil.DecryptString(CTMData.Substring(7), CryptUtil.NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);
                    foreach (var item in CTMData.Split('\n'))
                        if (item.Contains('='))
                        {
                            var pos = item.IndexOf("=");
                            string key = item.Substring(0, pos).Trim().Replace("\r", "").Replace("\n", "");
                            // Splitting at the first '=' keeps later ones in the value: "CPN=a=b"
                            // yields key CPN and value "a=b".
                            string value = item.Substring(pos + 1, item.Length - pos - 1).Trim().Replace("\r", "").Replace("\n", "");
                            switch (key)
                            {
                                case "CTI":
                                    TRACKING_ID = value;
                                    break;
                                case "CPN":
                                    productName = value;
                                    break;
                            }
                        }
                }
            }
            catch { }
        }
    }
}
