using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace NovaPDFUtils.NovaUtil
{
    /// <summary>
    /// The print spooler's printers (winspool) and the driver data a printer of the product carries:
    /// the OEM it belongs to and its GUID. Where there is no spooler (Mono on Linux) the printers are
    /// those the printer-driver utility's stand-in (stubs/PrinterUtils) has added: it keeps them in
    /// the record at <see cref="RecordPath"/>, one printer a line, its name, then the utility's
    /// arguments as <c>key=value</c>, all separated by tabs.
    /// </summary>
    public static class PrinterUtils
    {
        /// <summary>The printer-data value holding the OEM id of the printer.</summary>
        public const string OEM_ID = "nvOEM";
        /// <summary>The printer-data value holding the printer's GUID ("{…}").</summary>
        public const string PRINTER_GUID = "nvUID";

        public const uint PRINTER_ATTRIBUTE_SHARED = 0x8;

        public static readonly string RecordPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "printerutils", "printers.txt");

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "GetPrinterDataW", CharSet = CharSet.Unicode)]
        public static extern uint GetPrinterData(IntPtr hPrinter, string pValueName, out uint pType, byte[] pData, uint nSize, out uint pcbNeeded);

        [DllImport("winspool.drv", EntryPoint = "GetPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_2
        {
            public string pServerName;
            public string pPrinterName;
            public string pShareName;
            public string pPortName;
            public string pDriverName;
            public string pComment;
            public string pLocation;
            public IntPtr pDevMode;
            public string pSepFile;
            public string pPrintProcessor;
            public string pDatatype;
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        }

        /// <summary>The leading fields of a DEVMODEW, up to the form's name.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
            public int dmFields;
            public short dmOrientation, dmPaperSize, dmPaperLength, dmPaperWidth, dmScale, dmCopies, dmDefaultSource, dmPrintQuality;
            public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
        }

        private static bool NoSpooler
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix; }
        }

        /// <summary>The names of the installed printers.</summary>
        public static List<string> GetPrinters()
        {
            if (NoSpooler)
                return ReadRecord().Keys.ToList();
            return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
        }

        /// <summary>The spooler's description of a printer (PRINTER_INFO_2); empty when it can't be read.</summary>
        public static PRINTER_INFO_2 GetPrinterInfo(string printer)
        {
            DEVMODE devMode;
            return GetPrinterInfo(printer, out devMode);
        }

        /// <summary>The printer's PRINTER_INFO_2 and the spooler's default DEVMODE it points to (empty where there is no spooler).</summary>
        private static PRINTER_INFO_2 GetPrinterInfo(string printer, out DEVMODE devMode)
        {
            PRINTER_INFO_2 info = new PRINTER_INFO_2();
            devMode = new DEVMODE();
            if (NoSpooler)
            {
                Dictionary<string, string> values;
                if (ReadRecord().TryGetValue(printer, out values))
                {
                    info.pPrinterName = printer;
                    info.pPortName = Value(values, "po");
                    info.pDriverName = Value(values, "dn");
                    info.pShareName = Value(values, "shn");
                    info.Attributes = Value(values, "shp") == "1" ? PRINTER_ATTRIBUTE_SHARED : 0;
                }
                return info;
            }

            IntPtr handle;
            if (!OpenPrinter(printer, out handle, IntPtr.Zero))
                return info;
            int needed;
            GetPrinter(handle, 2, IntPtr.Zero, 0, out needed);
            if (needed > 0)
            {
                IntPtr buffer = Marshal.AllocHGlobal(needed);
                if (GetPrinter(handle, 2, buffer, needed, out needed))
                {
                    info = (PRINTER_INFO_2)Marshal.PtrToStructure(buffer, typeof(PRINTER_INFO_2));
                    if (info.pDevMode != IntPtr.Zero)
                        devMode = (DEVMODE)Marshal.PtrToStructure(info.pDevMode, typeof(DEVMODE));
                }
                Marshal.FreeHGlobal(buffer);
            }
            ClosePrinter(handle);
            return info;
        }

        /// <summary>
        /// The printer's settings by the names of the driver utility's arguments ("dps" for /dps=):
        /// where there is no spooler, every argument the utility was given for it; else whether it is
        /// the default printer and the fields the driver set in its DEVMODE, sizes in centimetres as
        /// the utility takes them, the form's name only for a custom form (DMPAPER_USER and above).
        /// </summary>
        public static Dictionary<string, string> GetPrinterSettings(string printer)
        {
            Dictionary<string, string> values;
            if (NoSpooler)
                return ReadRecord().TryGetValue(printer, out values) ? values : new Dictionary<string, string>();

            DEVMODE dm;
            GetPrinterInfo(printer, out dm);
            values = new Dictionary<string, string> { { "dp", new PrinterSettings { PrinterName = printer }.IsDefaultPrinter ? "Yes" : "No" } };
            void Set(int field, string key, object value) { if ((dm.dmFields & field) != 0) values[key] = value.ToString(); }
            // dmFields: DM_ORIENTATION, DM_PAPERSIZE, DM_PAPERLENGTH, DM_PAPERWIDTH, DM_SCALE, DM_COPIES, DM_PRINTQUALITY, DM_COLLATE, DM_FORMNAME
            Set(0x1, "dor", dm.dmOrientation);
            Set(0x2, "dps", dm.dmPaperSize);
            Set(0x4, "dpl", dm.dmPaperLength / (double)100);
            Set(0x8, "dpw", dm.dmPaperWidth / (double)100);
            Set(0x10, "dsc", dm.dmScale);
            Set(0x100, "dco", dm.dmCopies);
            Set(0x400, "dpr", dm.dmPrintQuality);
            Set(0x8000, "dcl", dm.dmCollate);
            Set(dm.dmPaperSize >= 256 ? 0x10000 : 0, "dpn", dm.dmFormName);
            return values;
        }

        /// <summary>Whether the printer is one of the product's printers of this OEM.</summary>
        public static bool IsPrinterOemId(string printer, string oemID)
        {
            return ReadPrinterData(printer, OEM_ID) == oemID;
        }

        /// <summary>The printer's GUID, in braces ("{…}"); empty when the printer has none.</summary>
        public static string GetPrinterGUID(string printer)
        {
            return ReadPrinterData(printer, PRINTER_GUID);
        }

        /// <summary>A text value of the printer's data (GetPrinterData); empty when it has none.</summary>
        private static string ReadPrinterData(string printer, string valueName)
        {
            if (NoSpooler)
            {
                Dictionary<string, string> values;
                if (!ReadRecord().TryGetValue(printer, out values))
                    return string.Empty;
                return Value(values, valueName == OEM_ID ? "oem" : "pg");
            }

            IntPtr handle;
            if (!OpenPrinter(printer, out handle, IntPtr.Zero))
                return string.Empty;
            uint type, needed;
            byte[] data = new byte[100];
            uint result = GetPrinterData(handle, valueName, out type, data, (uint)data.Length, out needed);
            ClosePrinter(handle);
            return result == 0 ? Encoding.Unicode.GetString(data, 0, (int)needed).TrimEnd('\0') : string.Empty;
        }

        private static string Value(Dictionary<string, string> values, string key)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : string.Empty;
        }

        /// <summary>The stand-in's record: per printer name, its values by key.</summary>
        private static Dictionary<string, Dictionary<string, string>> ReadRecord()
        {
            var printers = new Dictionary<string, Dictionary<string, string>>();
            if (!File.Exists(RecordPath))
                return printers;
            foreach (string line in File.ReadAllLines(RecordPath))
            {
                string[] fields = line.Split('\t');
                if (fields[0].Length == 0)
                    continue;
                printers[fields[0]] = fields.Skip(1).Where(f => f.Contains('='))
                    .ToDictionary(f => f.Substring(0, f.IndexOf('=')), f => f.Substring(f.IndexOf('=') + 1));
            }
            return printers;
        }
    }
}
