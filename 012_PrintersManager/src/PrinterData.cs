namespace PrintersManager
{
    /// <summary>
    /// A printer of the OEM as the main window lists it and as the add/modify dialog edits it (its
    /// DataContext); AddPrinter hands every value on to the driver's utility. The values the spooler
    /// does not tell (the page, copies, resolution and permission defaults) start as a new printer's.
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
