using System;
using System.Runtime.InteropServices;

namespace NovaPDFUtils.NovaUtil
{
    /// <summary>
    /// The Windows print spooler (winspool.drv): a printer's handle, its PRINTER_INFO_2, and the
    /// values its driver keeps in the printer's data.
    /// </summary>
    public static class PrinterUtils
    {
        /// <summary>Names of the printer-data values in which the driver keeps the OEM id and the printer's GUID (UTF-16 text).</summary>
        public const string OEM_ID = "OEMID";
        public const string PRINTER_GUID = "PrinterGUID";

        /// <summary>The start of PRINTER_INFO_2, up to the field read here.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct PRINTER_INFO_2
        {
            public string pServerName;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetPrinterData(IntPtr hPrinter, string pValueName, out uint pType, byte[] pData, uint nSize, out uint pcbNeeded);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetPrinter(IntPtr hPrinter, int dwLevel, IntPtr pPrinter, int cbBuf, out int pcbNeeded);

        [DllImport("winspool.drv", SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
