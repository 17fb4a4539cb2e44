/*
 * Keeps the monitor's per-user choices through ApplicationSettingsBase: each property reads and
 * writes the base indexer under its own name, and casts the stored object back to the declared
 * type. The choices cover the window's place and size, the column, status and printer choices of
 * the real-time and history lists, the history's time span, search text and archive switch, and
 * each list's sort column and direction. Callers share the one instance in Default. A changed
 * value lives only in memory until the base class's Save is called.
 */
using System;
using System.ComponentModel;
using System.Configuration;

namespace Monitor.Properties
{
    /// <summary>
    /// The user's settings, kept per user and version; each default is the value a fresh
    /// installation starts with. The column and status defaults list every column and status the
    /// lists know, in their groups: columns Job 0-4, Printer 5-9, Time 10-15, Doc 16-20; states in
    /// progress 0-6, finished 7-10.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Created once, when the class is first used, and wrapped by Synchronized so that threads
        /// sharing this instance get synchronized access to its values.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Starts as True in a fresh per-user store, so code reading it can tell a store that has
        /// never been updated from one where it was set to False.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired { get { return (bool)this["UpgradeRequired"]; } set { this["UpgradeRequired"] = value; } }

        /// <summary>
        /// Not maximized by default; the four values below give the window's restored place and
        /// size in WPF units.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Maximized { get { return (bool)this["Maximized"]; } set { this["Maximized"] = value; } }

        /// <summary>
        /// Default top-left corner at 100,100.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowTop { get { return (double)this["WindowTop"]; } set { this["WindowTop"] = value; } }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowLeft { get { return (double)this["WindowLeft"]; } set { this["WindowLeft"] = value; } }

        /// <summary>
        /// Default size 1100 wide by 800 high, so with the defaults above the window spans 100 to
        /// 1200 across and 100 to 900 down.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1100")]
        public double WindowWidth { get { return (double)this["WindowWidth"]; } set { this["WindowWidth"] = value; } }

        [UserScopedSetting, DefaultSettingValue("800")]
        public double WindowHeight { get { return (double)this["WindowHeight"]; } set { this["WindowHeight"] = value; } }

        /// <summary>
        /// The default XML is turned into a ColumnsInfo by the settings system when the store has
        /// no value yet. It lists 21 columns, each with the realtime prefix and the _MenuItem
        /// suffix. All are visible and autosized. Eight start unchecked: entryindex, errornumber,
        /// printerid, domain, startprinting, stopprinting, printduration and location. The other
        /// thirteen, such as job and status, start checked. OffsetValue 100 is stored even while
        /// WidthType is Autosize, so switching a column to Offset gives it 100 pixels until
        /// changed.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<ColumnsInfo><Columns><ColumnType><Name>realtimeentryindex_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimejob_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimestatus_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimeextrainfo_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimeerrornumber_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimeprintername_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimeprinterid_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimecomputer_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimeuser_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimedomain_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimestart_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimestop_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimejobduration_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimestartprinting_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimestopprinting_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimeprintduration_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimedocname_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimepdfpath_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimepage_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimeprofilename_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>realtimelocation_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType></Columns></ColumnsInfo>")]
        public ColumnsInfo RealTimeColumns { get { return (ColumnsInfo)this["RealTimeColumns"]; } set { this["RealTimeColumns"] = value; } }

        /// <summary>
        /// The same 21 columns, in the same order and with the same checked and unchecked choices
        /// as the real-time default, but with the history prefix. The list's columns therefore
        /// start alike while keeping separate names and separately stored choices.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<ColumnsInfo><Columns><ColumnType><Name>historyentryindex_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyjob_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historystatus_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyextrainfo_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyerrornumber_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyprintername_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyprinterid_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historycomputer_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyuser_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historydomain_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historystart_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historystop_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyjobduration_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historystartprinting_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historystopprinting_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyprintduration_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historydocname_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historypdfpath_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historypage_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historyprofilename_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType><ColumnType><Name>historylocation_MenuItem</Name><IsChecked>false</IsChecked><IsVisible>true</IsVisible><ColumnWidth><WidthType>Autosize</WidthType><OffsetValue>100</OffsetValue></ColumnWidth></ColumnType></Columns></ColumnsInfo>")]
        public ColumnsInfo HistoryColumns { get { return (ColumnsInfo)this["HistoryColumns"]; } set { this["HistoryColumns"] = value; } }

        /// <summary>
        /// The default lists 11 states, from started to warning, each with the realtime prefix and
        /// the _MenuItem suffix. Every one starts checked and visible, so the list's state choices
        /// begin with nothing excluded. The names must keep the same prefix-name-suffix form as the
        /// column entries above.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<StatusInfo><States><StatusType><Name>realtimestarted_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimepreprocessing_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimeprinting_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimesave_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimepostprocessing_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimewaiting_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimeexecuting_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimesuccess_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimecanceled_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimeerror_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>realtimewarning_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType></States></StatusInfo>")]
        public StatusInfo RealTimeStatus { get { return (StatusInfo)this["RealTimeStatus"]; } set { this["RealTimeStatus"] = value; } }

        /// <summary>
        /// The same 11 states, all checked and visible, with the history prefix so that their
        /// choices are stored apart from the real-time list's.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<StatusInfo><States><StatusType><Name>historystarted_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historypreprocessing_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historyprinting_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historysave_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historypostprocessing_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historywaiting_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historyexecuting_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historysuccess_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historycanceled_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historyerror_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType><StatusType><Name>historywarning_MenuItem</Name><IsChecked>true</IsChecked><IsVisible>true</IsVisible></StatusType></States></StatusInfo>")]
        public StatusInfo HistoryStatus { get { return (StatusInfo)this["HistoryStatus"]; } set { this["HistoryStatus"] = value; } }

        /// <summary>
        /// The default is an empty PrintersInfo element, so a fresh store holds a PrintersInfo with
        /// no printer entries for the real-time list.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<PrintersInfo />")]
        public PrintersInfo RealTimePrinters { get { return (PrintersInfo)this["RealTimePrinters"]; } set { this["RealTimePrinters"] = value; } }

        /// <summary>
        /// Also empty by default, and kept separately from the real-time list's printers.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("<PrintersInfo />")]
        public PrintersInfo HistoryPrinters { get { return (PrintersInfo)this["HistoryPrinters"]; } set { this["HistoryPrinters"] = value; } }

        /// <summary>The history's period (MainWindow.MonitoringPeriod); -1: none chosen yet.</summary>
        [UserScopedSetting, DefaultSettingValue("-1")]
        public int Period { get { return (int)this["Period"]; } set { this["Period"] = value; } }

        /// <summary>
        /// The date part of the history span's start. Together with StartTime, StopDate and
        /// StopTime, the defaults give 2000-01-01 00:00:00 through 2000-01-01 23:59:59, one whole
        /// day.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2000-01-01")]
        public DateTime StartDate { get { return (DateTime)this["StartDate"]; } set { this["StartDate"] = value; } }

        /// <summary>
        /// The time part joined to StartDate. It is parsed from hh:mm:ss text into a TimeSpan.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("00:00:00")]
        public TimeSpan StartTime { get { return (TimeSpan)this["StartTime"]; } set { this["StartTime"] = value; } }

        /// <summary>
        /// Same default date as StartDate, so the default span starts and stops on the same day.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("2000-01-01")]
        public DateTime StopDate { get { return (DateTime)this["StopDate"]; } set { this["StopDate"] = value; } }

        /// <summary>
        /// 23:59:59 rather than 24:00:00, so the default stop stays within StopDate's own day.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("23:59:59")]
        public TimeSpan StopTime { get { return (TimeSpan)this["StopTime"]; } set { this["StopTime"] = value; } }

        /// <summary>
        /// The history search text, empty in a fresh store.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string SearchText { get { return (string)this["SearchText"]; } set { this["SearchText"] = value; } }

        /// <summary>
        /// Archived entries are left out by default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShowArchived { get { return (bool)this["ShowArchived"]; } set { this["ShowArchived"] = value; } }

        /// <summary>
        /// Names the field the real-time list sorts by; the default is Start, the start column.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Start")]
        public string RealTimeOrderBy { get { return (string)this["RealTimeOrderBy"]; } set { this["RealTimeOrderBy"] = value; } }

        /// <summary>
        /// Parsed by name into ListSortDirection. Descending on Start puts the latest-started jobs
        /// first.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Descending")]
        public ListSortDirection RealTimeOrderDirection { get { return (ListSortDirection)this["RealTimeOrderDirection"]; } set { this["RealTimeOrderDirection"] = value; } }

        /// <summary>
        /// The history list sorts by EntryIndex by default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("EntryIndex")]
        public string HistoryOrderBy { get { return (string)this["HistoryOrderBy"]; } set { this["HistoryOrderBy"] = value; } }

        /// <summary>
        /// Ascending, so with EntryIndex the history list starts at the lowest index.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Ascending")]
        public ListSortDirection HistoryOrderDirection { get { return (ListSortDirection)this["HistoryOrderDirection"]; } set { this["HistoryOrderDirection"] = value; } }
    }
}
