/*
 * Reads the logging switch and module list from a key under HKEY_LOCAL_MACHINE, once in the
 * constructor and then every five seconds on a timer thread. It keeps the latest values in
 * properties that callers pass to Utils.WriteLog. StopRegistryMonitoring disposes the timer, so no
 * further reads are scheduled.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace ServiceClient
{
    /// <summary>
    /// Watches the logging settings in the registry (HKLM\SOFTWARE\Prilaria\Log: "Enabled" 0/1,
    /// "Modules" = the module ids that log, comma separated, or "*") and exposes them for
    /// Utils.WriteLog. The settings are read again every few seconds until StopRegistryMonitoring.
    /// </summary>
    public class LogRegistryMonitor
    {
        public const string KeyName = @"SOFTWARE\Prilaria\Log";
        private static readonly string[] Modules = { "WAFHost", "ProfileManager", "Monitor", "PrintersManager",
            "UpdateApplication", "ActivationClient", "Startup", "OAuthGmail", "GoogleAnalytics", "Announcements" };

        private Timer _timer;

        public string LogModules { get; private set; } = "";
        public int ModuleID { get; private set; }
        public bool IsEnabled { get; private set; }

        public static class LogSeverity
        {
            public const string TRACE = "TRACE";
            public const string ERROR = "ERROR";
        }

        public LogRegistryMonitor()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            // The id is the position in Modules plus one. An entry assembly named "Monitor" gets
            // 3; an unlisted name, or no entry assembly, gets 0.
            ModuleID = entry == null ? 0 : Array.IndexOf(Modules, entry.GetName().Name) + 1;
            ReadSettings();
            _timer = new Timer(_ => ReadSettings(), null, 5000, 5000);
        }

        public void StopRegistryMonitoring()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void ReadSettings()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName))
                {
                    // Only a value that converts to 1 enables logging, and a missing key leaves
                    // logging off. A value that does not convert throws and is handled below.
                    IsEnabled = key != null && Convert.ToInt32(key.GetValue("Enabled", 0)) == 1;
                    LogModules = key == null ? "" : Convert.ToString(key.GetValue("Modules", ""));
                }
            }
            catch (Exception)
            {
                // LogModules keeps its last value here, but with IsEnabled false WriteLog writes
                // nothing.
                IsEnabled = false;
            }
        }
    }
}
