using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace Ops
{
    public static partial class UtilOps
    {
        /// <summary>This machine's id for activation: upper-case SHA-1 of its name and its network adapters' addresses.</summary>
        public static string GetHardwareId()
        {
            string addresses = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString()).Where(a => a.Length > 0).OrderBy(a => a, StringComparer.Ordinal));
            return Cryptography.SHA1Hash(Environment.MachineName + "|" + addresses).ToUpperInvariant();
        }

        public static string GetShortSystemDescription()
        {
            return Environment.OSVersion.VersionString + (Environment.Is64BitOperatingSystem ? " x64" : " x86");
        }

        /// <summary>The system, runtime, culture and processors, for the activation request.</summary>
        public static string GetSystemDescription()
        {
            return GetShortSystemDescription() + "; CLR " + Environment.Version + "; " + CultureInfo.CurrentUICulture.Name
                + "; " + Environment.ProcessorCount + " processors";
        }

        public static string GetProductVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
        }

        /// <summary>
        /// Starts &lt;application&gt;.exe from the entry program's folder with "/oem=&lt;oem&gt;", then
        /// " /window=&lt;handle&gt;" when a window is to be notified (handle ≥ 0), then arguments.
        /// Waits for it to end when asked; asks Windows for administrator rights when asked.
        /// </summary>
        public static void StartApplication(string oemID, string application, int windowHandle, string arguments, bool wait = false, bool asAdministrator = false)
        {
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, application + ".exe"),
                "/oem=" + oemID + (windowHandle >= 0 ? " /window=" + windowHandle : string.Empty) + arguments);
            info.UseShellExecute = false;
            if (asAdministrator && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                info.UseShellExecute = true;
                info.Verb = "runas";
            }
            using (Process process = Process.Start(info))
            {
                if (wait)
                    process.WaitForExit();
            }
        }

        /// <summary>
        /// Sets the UI culture to language (a culture name or a Windows language id) and adds the
        /// program's string resources (resources, a XAML resource dictionary) to the application's.
        /// </summary>
        public static void SetLanguage(string oemID, string resources, string language)
        {
            if (!string.IsNullOrEmpty(language))
            {
                try
                {
                    int id;
                    CultureInfo culture = int.TryParse(language, out id) ? new CultureInfo(id) : new CultureInfo(language);
                    Thread.CurrentThread.CurrentUICulture = culture;
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                }
                catch (CultureNotFoundException)
                {
                }
            }
            if (Application.Current != null)
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(resources, UriKind.RelativeOrAbsolute) });
        }

        private static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        /// <summary>The CRC-32 (IEEE 802.3, as in zip) of the bytes.</summary>
        public static uint ComputeCRC32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in bytes)
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }

        /// <summary>The bytes written as hex digits, two a byte.</summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }
    }
}
