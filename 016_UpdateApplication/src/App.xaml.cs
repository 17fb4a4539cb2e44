/*
 * Starts the update checker. OnStartup parses the /OEM=, /FORCE and /SILENT arguments, records the
 * entry assembly's version, loads product settings from the OEM's CTM file, applies the language
 * and may launch the announcements check. Application_Startup then allows one instance per OEM ID,
 * reads the update schedule from the current user's registry and decides whether the interval has
 * passed. OpenUpdateApp builds the main window and shows it when something must be shown. Each
 * path that shows nothing releases the single-instance lock and exits the process.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using Ops;
using Microsoft.Win32;
using System.IO;
using CryptUtil;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace UpdateApplication
{
    public partial class App : Application
    {
        #region privateMembers
        /// <summary>
        /// Key for every CTM lookup, and also the taskbar application ID of the shown window.
        /// </summary>
        private string oemID = null;
        /// <summary>
        /// Set by /silent and passed to each MainWindow that OpenUpdateApp creates.
        /// </summary>
        private bool silentRun = false;
        #endregion

        #region publicMembers
        /// <summary>
        /// Public and static; set by /force. It skips the registry schedule in Application_Startup
        /// and makes OpenUpdateApp show the window.
        /// </summary>
        public static bool forceUpdate = false;

        /// <summary>
        /// Filled from the entry assembly's version in OnStartup. MajorVersion is part of the CTM
        /// file path and the registry key, so it must be set before LoadCTMData runs.
        /// </summary>
        public static string MajorVersion;
        public static string MinorVersion;
        public static string BuildVersion;

        /// <summary>
        /// Filled only from the CPN and CCU entries of the CTM file. Both stay null when the file
        /// is missing or lacks the encrypted prefix, and a null flag makes Application_Startup
        /// exit.
        /// </summary>
        private string productName = null;
        private string hasCheckUpdatesFlag = null;

        #endregion

        #region interop
        /// <summary>
        /// Brings the main window of the instance passed into focus.
        /// </summary>
        /// <param name="hWnd">The handle.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            // Rejoins the arguments with spaces and re-splits them on '/'. For example, /OEM=ABC
            // /FORCE gives the pieces "", "OEM=ABC " and "FORCE"; the empty piece matches no case.
            string arguments = string.Empty;
            for (int i = 0; i < e.Args.Length; i++)
            {
                arguments += e.Args[i] + " "; 
            }
            // An empty trim-character array makes TrimEnd remove trailing white space.
            arguments = arguments.TrimEnd(new char[] { });
            // /OEM=<OEMID> /FORCE /SILENT
            string[] arrArgs = arguments.Split(new char[] { '/' });
            foreach (string arg in arrArgs)
            {
                string[] arrArgValue = arg.Trim().Split(new char[] { '=' });
                // Option names are matched in lower case while values keep their case; unknown
                // options are ignored.
                switch (arrArgValue[0].ToLower())
                {
                    case "oem":
                        oemID = arrArgValue[1];
                        break;
                    case "force":
                        forceUpdate = true;
                        break;
                    case "silent":
                        silentRun = true;
                        break;
                }
            }
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            
            MajorVersion = version.Major.ToString();
            MinorVersion = version.Minor.ToString();
            BuildVersion = version.Build.ToString();
            
            // This may replace oemID with the CMI value from the file, so every later lookup uses
            // that value rather than the command-line one. Without /oem there is no file to read, and
            // Application_Startup ends the program.
            if (oemID != null)
                LoadCTMData();
            // The language resources are loaded from the KLG value before any window is created.
            string lang = Ops.UtilOps.GetKey(oemID, "KLG", Ops.FileType.CTM);
            UtilOps.SetLanguage(oemID, "resources.xaml",lang);

            //run the application to monitorize the queue for the announcement
            if (UtilOps.GetKey(oemID, "KTR", Ops.FileType.CTM) == "1" && UtilOps.DidCheckToday("LastAnnouncementsCheck") == false)
            {
                // Runs when the KTR key is "1" and DidCheckToday reports no check for
                // LastAnnouncementsCheck. It launches ActivationClient with /checkAnn, then stores
                // the current UTC file time, encrypted, under that same name.
                UtilOps.StartApplication(oemID, "ActivationClient", -1, " /checkAnn /source=UpdateCheckAnnouncements");
                UtilOps.AddRegistryInfo("LastAnnouncementsCheck",
                    NovaCryptUtil.EncryptString(DateTime.Now.ToFileTimeUtc().ToString(), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
            }
            // base.OnStartup raises the Startup event, so Startup handlers run only after the
            // parsing and CTM loading above.
            base.OnStartup(e);
            
        }

        /// <summary>
        /// A successful OpenUpdateApp leaves the SingleClient lock held for the open window. Every
        /// other branch releases the lock and ends the process with exit code 0.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (oemID != null)
            {
                // Only one instance runs per OEM ID. A second one brings the first other process named
                // UpdateApplication to the foreground and exits.
                SingleClient singleClient = new SingleClient(oemID + "UpdateApplication");
                if (singleClient.existingClient)
                {
                    Process[] p = Array.FindAll(Process.GetProcessesByName("UpdateApplication"), q => q.Id != Process.GetCurrentProcess().Id);
                    if (p.Length > 0)
                        SetForegroundWindow(p[0].MainWindowHandle);
                    Environment.Exit(0);
                }
                else
                {
                    // The CCU value from the CTM file must be exactly "1"; otherwise nothing is
                    // checked and the process exits.
                    if (!String.IsNullOrEmpty(hasCheckUpdatesFlag) && hasCheckUpdatesFlag.Equals("1"))
                    {
                        if (forceUpdate)
                        {
                            if (!OpenUpdateApp(oemID, singleClient, true))
                            {
                                singleClient.releaseMutex();
                                Environment.Exit(0);
                            }
                        }
                        else
                        {
                            // key to find: HKEY_CURRENT_USER\SOFTWARE\Prilaria\novaPDF X\<OEM ID>
                            string key = UpdateRegistry.UserKey(productName, MajorVersion, oemID);

                            // A missing key is not an error: the defaults "1" and "W" apply and
                            // the check proceeds.
                            RegistryKey registryKeyToFind = Registry.CurrentUser.OpenSubKey(key);
                            string automaticUpdateRegValue = "1";
                            string updateIntervalRegValue = "W";
                            string updatedDateRegValue = null;

                            bool mustWrite2AutomaticUpdate = false;
                            bool mustWrite2UpdateInterval = false;

                            if (registryKeyToFind != null)
                            {
                                try
                                {
                                    // GetValue returns null for a missing value, so ToString
                                    // throws and the catch marks the default to be written back.
                                    // These flags are only set when the key exists.
                                    automaticUpdateRegValue = registryKeyToFind.GetValue("AutomaticUpdate").ToString();
                                }
                                catch (Exception)
                                {
                                    mustWrite2AutomaticUpdate = true;
                                    //autoupdate needs to be set to 1
                                }

                                try
                                {
                                    updateIntervalRegValue = registryKeyToFind.GetValue("UpdateInterval").ToString();
                                }
                                catch (Exception)
                                {
                                    mustWrite2UpdateInterval = true;
                                    //update interval to W
                                }

                                try
                                {
                                    // If UpdatedDate is missing it stays null, which later counts
                                    // as no previous check and opens the update window.
                                    updatedDateRegValue = registryKeyToFind.GetValue("UpdatedDate").ToString();
                                }
                                catch (Exception)
                                {
                                }
                            }

                            string path = @"HKEY_CURRENT_USER\" + key;

                            if (mustWrite2AutomaticUpdate)
                            {
                                // Registry.SetValue creates the key if needed. The defaults are
                                // written before the decision, so they persist even when this run
                                // exits.
                                Microsoft.Win32.Registry.SetValue(path, "AutomaticUpdate",
                                    "1", RegistryValueKind.String);
                            }
                            if (mustWrite2UpdateInterval)
                            {
                                Microsoft.Win32.Registry.SetValue(path, "UpdateInterval",
                                    "W", RegistryValueKind.String);
                            }
                            // Proceeds when the key is absent or AutomaticUpdate is "1"; any other
                            // value, such as "0", exits without checking.
                            if (registryKeyToFind == null || (registryKeyToFind != null && automaticUpdateRegValue.Trim().Equals("1")))
                            {
                                //for Weekly
                                int days = 7;
                                // The interval codes D, W and M map to 1, 7 and 30 days; any other
                                // code falls back to 7.
                                if (updateIntervalRegValue.Trim().Equals("D"))//for Daily
                                    days = 1;
                                else if (updateIntervalRegValue.Trim().Equals("W"))//for Weekly
                                    days = 7;
                                else if (updateIntervalRegValue.Trim().Equals("M"))//for Monthly
                                    days = 30;

                                // if date is saved, do the check here. if return is bad, stop execution
                                if (updatedDateRegValue != null && updatedDateRegValue.Trim() != string.Empty)
                                {
                                    bool mustCheck = true;
                                    DateTime updatedDateRegValueFormatted = DateTime.MinValue;
                                    try
                                    {
                                        // UpdatedDate holds a UTC file time as decimal text. A
                                        // value that is not a number or is out of range makes the
                                        // catch clear mustCheck, and the window then opens as if
                                        // no date were stored.
                                        updatedDateRegValueFormatted = DateTime.FromFileTimeUtc(Convert.ToInt64(updatedDateRegValue));
                                    }
                                    catch (Exception)
                                    {
                                        mustCheck = false;
                                    }
                                    if (mustCheck && updatedDateRegValueFormatted != DateTime.MinValue)
                                    {
                                        // An update is due when the stored date plus the interval
                                        // is not after now. With W and a date 3 days old, the sum
                                        // is 4 days ahead, so the process exits. With D and a date
                                        // 2 days old, the sum is 1 day past, so the window opens.
                                        if (updatedDateRegValueFormatted.AddDays(days).CompareTo(DateTime.Now) <= 0)
                                        {
                                            if (!OpenUpdateApp(oemID, singleClient, true))
                                            {
                                                singleClient.releaseMutex();
                                                Environment.Exit(0);
                                            }
                                        }
                                        else
                                        {
                                            singleClient.releaseMutex();
                                            Environment.Exit(0);
                                        }
                                    }
                                    else
                                    {
                                        if (!OpenUpdateApp(oemID, singleClient, true))
                                        {
                                            singleClient.releaseMutex();
                                            Environment.Exit(0);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!OpenUpdateApp(oemID, singleClient, true))
                                    {
                                        singleClient.releaseMutex();
                                        Environment.Exit(0);
                                    }
                                }
                            }
                            else
                            {
                                singleClient.releaseMutex();
                                Environment.Exit(0);
                            }
                        }
                    }
                    else
                    {
                        singleClient.releaseMutex();
                        Environment.Exit(0);
                    }
                }
            }
            else
                Environment.Exit(0);
        }

        /// <summary>
        /// Returns true only when the window is shown, so the caller keeps the lock. It returns
        /// false when KCU is "0" (no window is built) or when none of the show conditions holds
        /// (the window is built but never shown). Update runs before those conditions are tested.
        /// </summary>
        private bool OpenUpdateApp(string oemID, SingleClient client, bool checkUpdate)
        {
            if (UtilOps.GetKey(oemID, "KCU", Ops.FileType.CTM) == "0")
                return false;
            MainWindow mainWindow = new MainWindow(client, oemID, silentRun);

            mainWindow.Title = String.Format(UpdateApplication.MainWindow._resources["MainWindowTitle"].ToString(), mainWindow.productName, App.MajorVersion);
            mainWindow.Update(checkUpdate);
            mainWindow.isAppLoading = false;

            string logTelemetry = Ops.UtilOps.GetKey(oemID, "KST", Ops.FileType.CTM);

            // Telemetry is enabled only when the CTM key KST is "1". Its window event handlers are
            // attached only after Show below.
            mainWindow.controlsManagement = new Telemetry.ControlsManagement(mainWindow, logTelemetry == "1", true);
            mainWindow.controlsManagement.AddSpecial(mainWindow, mainWindow.autoSend, "CheckForUpdatesRequest");

            if (forceUpdate
                || mainWindow.showWindow
                || mainWindow.mustShowNews
                || mainWindow.announcements.mustShowAnnouncements)
            {
                if (mainWindow.mustShowNews)
                {
                    // Stores lastMustShow under LastMustShowDate before the window is shown. The
                    // key is opened writable; if it does not exist or the write fails, nothing is
                    // stored.
                    string registryKeyPath = UpdateRegistry.UserKey(productName, MajorVersion, oemID);
                    RegistryKey registryKeyToFind = Registry.CurrentUser.OpenSubKey(registryKeyPath, true);

                    if (registryKeyToFind != null)
                    {
                        try
                        {
                            registryKeyToFind.SetValue("LastMustShowDate", mainWindow.lastMustShow, RegistryValueKind.String);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                mainWindow.Show();
                mainWindow.controlsManagement.AddWindowEventHandlers(mainWindow);
                try
                {
                    // The taskbar application ID is set to the OEM ID, and any exception here is
                    // ignored.
                    TaskbarManager.Instance.SetApplicationIdForSpecificWindow(new WindowInteropHelper(mainWindow).Handle, oemID);
                }
                catch
                {

                }
                // AskForUpgrade runs after Show and before any update error message.
                mainWindow.AskForUpgrade();
                if (mainWindow.showUpdateInfoError)
                {
                    // lastUpdate is read as a UTC file time and formatted as full month name, day,
                    // year and 24-hour time.
                    MessageBox.Show(String.Format(UpdateApplication.MainWindow._resources["ErrorUpdateMessage"].ToString(), DateTime.FromFileTimeUtc(Convert.ToInt64(mainWindow.lastUpdate)).ToString("MMMM dd, yyyy H:mm:ss")),
                            String.Format(UpdateApplication.MainWindow._resources["MainWindowTitle"].ToString(), productName, MajorVersion), MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the OEM's CTM file from the common application data folder, in a folder built from
        /// the major version and OEM ID, and decodes it as UTF-16. Files without the NCTM#01 prefix
        /// are skipped, so productName and hasCheckUpdatesFlag stay null.
        /// </summary>
        private void LoadCTMData()
        {
            string content = string.Empty;
            string fileLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                "\\Prilaria\\novaPDF " + MajorVersion + "\\" + oemID + "\\" + oemID + ".ctm";
            if (!File.Exists(fileLocation))
                return;
            string in_content = File.ReadAllText(fileLocation, System.Text.Encoding.Unicode);
            if (in_content.StartsWith("NCTM#") && in_content.StartsWith("NCTM#01"))
            {
                // encrypted ctm - content starts in 8th position
                //need to remove «NCTM#01» from the string
                content = NovaCryptUtil.DecryptString(in_content.Substring(7), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);


                string[] saParameter;
                // The decrypted text is split on line feeds, and each entry is split at its first
                // '=', so values may contain '='. Keys and values are trimmed and stripped of CR
                // and LF, so "CCU=1\r" gives CCU and "1". Lines without '=' and keys other than
                // CPN, CCU and CMI are ignored; a repeated key keeps its last value.
                string[] paramTokens = content.Split(Convert.ToChar(10));

                foreach (string param in paramTokens)
                {
                    if (param.Contains('='))
                    {
                        int sep = param.IndexOf("=");

                        // separate param and the corespondent value
                        saParameter = new string[] { param.Substring(0, sep).Trim().Replace("\r", "").Replace("\n", ""), param.Substring(sep + 1, param.Length - sep - 1).Trim().Replace("\r", "").Replace("\n", "") };
                        // treat each param
                        switch (saParameter[0])
                        {
                            case "CPN":
                                this.productName = saParameter[1];
                                break;
                            case "CCU":
                                hasCheckUpdatesFlag = saParameter[1];
                                break;
                            case "CMI":
                                oemID = saParameter[1];
                                break;
                        }

                    }
                }
            }
        }
    }
}
