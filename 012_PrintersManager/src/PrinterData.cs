using System;
using System.Collections.Generic;

namespace PrintersManager
{
    /// <summary>
    /// A printer of the OEM as the main window lists it and as the add/modify dialog edits it (its
    /// DataContext); AddPrinter hands every value on to the driver's utility. The values the printer
    /// does not tell (ReadSettings) stay as a new printer's.
    /// </summary>
    public class PrinterData
    {
        public string Printer { get; set; }
        public string Port { get; set; }
        /// <summary>The printer's GUID ("{…}"), kept when the printer is modified.</summary>
        public string Guid { get; set; }
        public bool SharedPrinter { get; set; }
        public string SharedPrinterName { get; set; }
        public bool DefaultPrinter { get; set; }

        public bool UseCustomPageSize { get; set; }
        /// <summary>The paper code of the existing page size chosen (9 is A4).</summary>
        public int PageSizeID { get; set; } = 9;
        public string PageName { get; set; }
        public string PageDescription { get; set; }
        /// <summary>The custom page size, in tenths of a millimetre.</summary>
        public int PageWidth { get; set; } = 2100;
        public int PageHeight { get; set; } = 2970;

        public PaperOrientation Orientation { get; set; } = PaperOrientation.Portrait;
        /// <summary>Dots per inch, from PageSize.MinResolution to PageSize.MaxResolution.</summary>
        public int SelectedPageResolution { get; set; } = 600;
        /// <summary>Percent.</summary>
        public int Scale { get; set; } = 100;
        public int Copies { get; set; } = 1;
        public int MaxCopies { get; set; } = 999;
        public bool Collate { get; set; }

        public bool AllowPaperChange { get; set; } = true;
        public bool AllowOrientationChange { get; set; } = true;
        public bool AllowCopiesChange { get; set; } = true;
        public bool AllowCollateChange { get; set; } = true;
        public bool AllowResolutionChange { get; set; } = true;
        public bool AllowScaleChange { get; set; } = true;

        /// <summary>
        /// The page-size arguments of the driver utility (PrinterAction.AddPrinter). They are always
        /// sent, but the page name only for a custom page size: a name is what marks a size as custom
        /// when the printer's settings are read back. Width and height are divided by 100, so 2159
        /// becomes 21.59.
        /// </summary>
        public string PageSizeArguments()
        {
            return " /dps=" + PageSizeID.ToString() + " /dpn=" + (UseCustomPageSize ? PageName : string.Empty) + " /dpd=" + PageDescription
                                    + " /dpl=" + (PageHeight / (double)100).ToString() + " /dpw=" + (PageWidth / (double)100).ToString();
        }

        /// <summary>
        /// Takes the printer's settings (PrinterUtils.GetPrinterSettings: by the names of the
        /// arguments AddPrinter sends), so that a modified printer keeps what the user did not change.
        /// </summary>
        public PrinterData ReadSettings(Dictionary<string, string> values)
        {
            string value;
            int Number(string key, int current, double factor = 1) { double d; return values.TryGetValue(key, out value) && double.TryParse(value, out d) ? Convert.ToInt32(d * factor) : current; }
            bool Flag(string key, bool current) { return values.TryGetValue(key, out value) && value.Length > 0 ? value == "1" || value == "Yes" : current; }

            DefaultPrinter = Flag("dp", DefaultPrinter);
            PageSizeID = Number("dps", PageSizeID);
            if (values.TryGetValue("dpn", out value))
                PageName = value;
            if (values.TryGetValue("dpd", out value))
                PageDescription = value;
            // The dialog asks a name for a custom page size only.
            UseCustomPageSize = !string.IsNullOrEmpty(PageName);
            PageHeight = Number("dpl", PageHeight, 100);
            PageWidth = Number("dpw", PageWidth, 100);
            SelectedPageResolution = Number("dpr", SelectedPageResolution);
            Copies = Number("dco", Copies);
            Orientation = Number("dor", 1) == 2 ? PaperOrientation.Landscape : PaperOrientation.Portrait;
            Collate = Flag("dcl", Collate);
            Scale = Number("dsc", Scale);
            MaxCopies = Number("mco", MaxCopies);
            AllowPaperChange = Flag("acp", AllowPaperChange);
            AllowResolutionChange = Flag("acr", AllowResolutionChange);
            AllowCopiesChange = Flag("acc", AllowCopiesChange);
            AllowCollateChange = Flag("acl", AllowCollateChange);
            AllowScaleChange = Flag("acs", AllowScaleChange);
            AllowOrientationChange = Flag("aco", AllowOrientationChange);
            return this;
        }
    }

    public enum PaperOrientation { Portrait, Landscape }

    public enum Unit { Inches, Millimeters, Points }

    /// <summary>What the add/modify dialog does.</summary>
    public enum Action { Add, Modify }

    /// <summary>The operation of a silent run (/add, /set, /remove).</summary>
    public enum OperationType { None, Add, Set, Remove }

    /// <summary>The user's settings of the program; it keeps none so far.</summary>
    public class UserPreferences
    {
    }
}
