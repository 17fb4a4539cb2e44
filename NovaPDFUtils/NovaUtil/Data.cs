using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32.SafeHandles;

namespace NovaPDFUtils.NovaUtil
{
    /// <summary>An entry of a settings combo box: a value (Index) and the text shown (Name).</summary>
    [Serializable]
    public class ComboData
    {
        public ComboData(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get; set; }
        public string Name { get; set; }
        /// <summary>Where the entry points to (for locations: the computer that holds the files).</summary>
        public string Source { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Where a file is: on this computer or on the server. The value is the index in LocationManager.GetLocations().</summary>
    public enum LocationType { Desktop, Server }

    public static class LocationManager
    {
        /// <summary>The locations, in LocationType order.</summary>
        public static List<ComboData> GetLocations()
        {
            return new List<ComboData>
            {
                new ComboData((int)LocationType.Desktop, "Local") { Source = Environment.MachineName },
                new ComboData((int)LocationType.Server, "Server") { Source = "" }
            };
        }
    }

    public enum FontType { Normal, Serif, StandardType }

    [Serializable]
    public class FontData
    {
        public FontData()
        {
        }

        public FontData(string fontName, FontType fontType)
        {
            FontName = fontName;
            FontType = fontType;
        }

        public string FontName { get; set; }
        public FontType FontType { get; set; }
        public bool AlwaysEmbed { get; set; }
        public bool NeverEmbed { get; set; }

        public override string ToString()
        {
            return FontName;
        }
    }

    /// <summary>The fonts installed on this computer, sorted by name.</summary>
    public class FontReader
    {
        public ObservableCollection<FontData> InstalledFonts
        {
            get
            {
                return new ObservableCollection<FontData>(Fonts.SystemFontFamilies
                    .Select(f => f.Source).Distinct().OrderBy(n => n)
                    .Select(n => new FontData(n, FontType.Normal)));
            }
        }
    }

    public enum InfoType { PRINTER }

    /// <summary>A paper form of the printer; sizes in thousandths of a millimetre.</summary>
    public class PageSize
    {
        /// <summary>The resolutions (dpi) a printer of the product accepts.</summary>
        public const int MinResolution = 72;
        public const int MaxResolution = 2400;

        public int ID { get; set; }
        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        /// <summary>
        /// The forms the printer offers. No printer driver is reachable here, so this answers the
        /// standard forms every print spooler defines (ids are the paper codes).
        /// </summary>
        public static List<PageSize> ReadPageSizes(string oemID, InfoType infoType, string printerGUID, bool remote, string host, string port)
        {
            return new List<PageSize>
            {
                new PageSize { ID = 1, Name = "Letter", Width = 215900, Height = 279400 },
                new PageSize { ID = 3, Name = "Tabloid", Width = 279400, Height = 431800 },
                new PageSize { ID = 5, Name = "Legal", Width = 215900, Height = 355600 },
                new PageSize { ID = 7, Name = "Executive", Width = 184150, Height = 266700 },
                new PageSize { ID = 8, Name = "A3", Width = 297000, Height = 420000 },
                new PageSize { ID = 9, Name = "A4", Width = 210000, Height = 297000 },
                new PageSize { ID = 11, Name = "A5", Width = 148000, Height = 210000 },
                new PageSize { ID = 13, Name = "B5 (JIS)", Width = 182000, Height = 257000 }
            };
        }
    }

    /// <summary>A logon token (LogonUser), closed when disposed.</summary>
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle() : base(true)
        {
        }

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        protected override bool ReleaseHandle()
        {
            return CloseHandle(handle);
        }
    }

    public static class ObjectCopier
    {
        /// <summary>A deep copy of a [Serializable] object; [NonSerialized] fields come back empty.</summary>
        public static T Clone<T>(T source)
        {
            if (source == null)
                return default(T);
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
