namespace Monitor
{
    /// <summary>
    /// Which list a settings window edits: the real-time list (its printers window calls it the
    /// capture station) or the history list.
    /// </summary>
    public enum MonitorType
    {
        RealTime = 0,
        CaptureStation = RealTime,
        History = 1
    }

    /// <summary>How a settings window was closed.</summary>
    public enum WindowResult
    {
        Save,
        Cancel
    }

    /// <summary>A column's width: a fixed number of pixels (Offset) or sized to its content.</summary>
    public enum WidthType
    {
        Offset,
        Autosize
    }

    /// <summary>The list whose printers a printers window shows.</summary>
    public static class PrintersType
    {
        public const MonitorType RealTimePrinters = MonitorType.RealTime;
    }
}
