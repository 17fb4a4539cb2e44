/*
 * Holds an in-memory copy of the application's user settings: window placement, column and status
 * layouts for the real-time and history views, date and time filters, search text, printer lists
 * and sort order. The constructor loads every value from Properties.Settings.Default, and Save
 * writes them all back and persists them. Between those two calls the properties are plain fields,
 * so changes are neither stored nor announced until Save runs. Loading also repairs a user config
 * file that cannot be parsed by deleting it and trying again, and runs the settings version
 * upgrade once when UpgradeRequired is set.
 */
using System;
using System.Windows;
using System.Configuration;
using System.IO;
using System.Windows.Controls;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Monitor
{
    public class UserPreferences
    {
        private bool _maximized;
        private double _windowTop;
        private double _windowLeft;
        private double _windowWidth;
        private double _windowHeight;
        private ColumnsInfo _realTimeColumns;
        private StatusInfo _realTimeStatus;
        private ColumnsInfo _historyColumns;
        private StatusInfo _historyStatus;
        private DateTime _startDate;
        private TimeSpan _startTime;
        private DateTime _stopDate;
        private TimeSpan _stopTime;
        private int _period;
        private string _searchText;
        private PrintersInfo _realTimePrinters;
        private PrintersInfo _historyPrinters;
        private bool _showArchived;
        private bool _upgradeRequired;
        private string _realTimeOrderBy;
        private string _historyOrderBy;
        private ListSortDirection _realTimeOrderDirection;
        private ListSortDirection _historyOrderDirection;

        /// <summary>
        /// Window placement values, copied to and from settings unchanged; this class does not
        /// check them against screen bounds.
        /// </summary>
        public bool Maximized
        {
            get
            {
                return this._maximized;
            }
            set
            {
                this._maximized = value;
            }
        }
        public double WindowTop
        {
            get
            {
                return this._windowTop;
            }
            set
            {
                this._windowTop = value;
            }
        }
        public double WindowLeft
        {
            get
            {
                return this._windowLeft;
            }
            set
            {
                this._windowLeft = value;
            }
        }
        public double WindowWidth
        {
            get
            {
                return this._windowWidth;
            }
            set
            {
                this._windowWidth = value;
            }
        }
        public double WindowHeight
        {
            get
            {
                return this._windowHeight;
            }
            set
            {
                this._windowHeight = value;
            }
        }
        /// <summary>
        /// Separate column and status layouts are kept for the real-time view and the history view;
        /// the StatusInfo values are the kind StatusWindow edits and resets from the XML defaults.
        /// </summary>
        public ColumnsInfo RealTimeColumns
        {
            get
            {
                return this._realTimeColumns;
            }
            set
            {
                this._realTimeColumns = value;
            }
        }
        public StatusInfo RealTimeStatus
        {
            get
            {
                return this._realTimeStatus;
            }
            set
            {
                this._realTimeStatus = value;
            }
        }
        public ColumnsInfo HistoryColumns
        {
            get
            {
                return this._historyColumns;
            }
            set
            {
                this._historyColumns = value;
            }
        }
        public StatusInfo HistoryStatus
        {
            get
            {
                return this._historyStatus;
            }
            set
            {
                this._historyStatus = value;
            }
        }
        /// <summary>
        /// The start and stop points are each stored as a DateTime date plus a separate TimeSpan
        /// time, and this class never combines them.
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                this._startDate = value;
            }
        }
        public TimeSpan StartTime
        {
            get
            {
                return this._startTime;
            }
            set
            {
                this._startTime = value;
            }
        }
        public DateTime StopDate
        {
            get
            {
                return this._stopDate;
            }
            set
            {
                this._stopDate = value;
            }
        }
        public TimeSpan StopTime
        {
            get
            {
                return this._stopTime;
            }
            set
            {
                this._stopTime = value;
            }
        }
        public int Period
        {
            get
            {
                return this._period;
            }
            set
            {
                this._period = value;
            }
        }
        public string SearchText
        {
            get
            {
                return this._searchText;
            }
            set
            {
                this._searchText = value;
            }
        }
        /// <summary>
        /// Printer selections, like columns and status, are kept separately for the real-time view
        /// and the history view.
        /// </summary>
        public PrintersInfo RealTimePrinters
        {
            get
            {
                return this._realTimePrinters;
            }
            set
            {
                this._realTimePrinters = value;
            }
        }
        public PrintersInfo HistoryPrinters
        {
            get
            {
                return this._historyPrinters;
            }
            set
            {
                this._historyPrinters = value;
            }
        }
        public bool ShowArchived
        {
            get
            {
                return this._showArchived;
            }
            set
            {
                this._showArchived = value;
            }
        }
        /// <summary>
        /// After Load this reflects the value left in settings once any upgrade has run, so it is
        /// normally false here, and Save writes it back.
        /// </summary>
        public bool UpgradeRequired
        {
            get
            {
                return this._upgradeRequired;
            }
            set
            {
                this._upgradeRequired = value;
            }
        }
        /// <summary>
        /// Sort column name and direction per view, stored as given with no check that the name
        /// matches a real column.
        /// </summary>
        public string RealTimeOrderBy
        {
            get
            {
                return this._realTimeOrderBy;
            }
            set
            {
                this._realTimeOrderBy = value;
            }
        }
        public string HistoryOrderBy
        {
            get
            {
                return this._historyOrderBy;
            }
            set
            {
                this._historyOrderBy = value;
            }
        }
        public ListSortDirection RealTimeOrderDirection
        {
            get
            {
                return this._realTimeOrderDirection;
            }
            set
            {
                this._realTimeOrderDirection = value;
            }
        }
        public ListSortDirection HistoryOrderDirection
        {
            get
            {
                return this._historyOrderDirection;
            }
            set
            {
                this._historyOrderDirection = value;
            }
        }

        /// <summary>
        /// Loading happens in the constructor, so creating an instance can delete a corrupt config
        /// file or throw ConfigurationErrorsException.
        /// </summary>
        public UserPreferences()
        {
            Load();
        }

        /// <summary>
        /// Each pass either loads, or deletes the file named in the error and loops to try again,
        /// or rethrows when the delete fails. Opening the per-user configuration forces the file to
        /// be parsed, so a damaged file fails here before any setting is read.
        /// </summary>
        private void Load()
        {
            bool loaded = false;
            while (!loaded)
            {
                try
                {
                    var appSettings = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).AppSettings;
                    // Set before the settings are read, so a ConfigurationErrorsException raised
                    // by a later line deletes the file but ends the loop instead of trying again.
                    loaded = true;
                    // Settings.Upgrade copies user values from the previous version's settings;
                    // clearing the flag and saving makes this run only once per version.
                    if (Monitor.Properties.Settings.Default.UpgradeRequired)
                    {
                        Monitor.Properties.Settings.Default.Upgrade();
                        Monitor.Properties.Settings.Default.UpgradeRequired = false;
                        Monitor.Properties.Settings.Default.Save();
                    }
                    // Fields are filled directly rather than through the properties; the
                    // properties add no logic, so the result is the same.
                    this._maximized = Monitor.Properties.Settings.Default.Maximized;
                    this._windowTop = Monitor.Properties.Settings.Default.WindowTop;
                    this._windowLeft = Monitor.Properties.Settings.Default.WindowLeft;
                    this._windowWidth = Monitor.Properties.Settings.Default.WindowWidth;
                    this._windowHeight = Monitor.Properties.Settings.Default.WindowHeight;
                    this._realTimeColumns = Monitor.Properties.Settings.Default.RealTimeColumns;
                    this._realTimeStatus = Monitor.Properties.Settings.Default.RealTimeStatus;
                    this._historyColumns = Monitor.Properties.Settings.Default.HistoryColumns;
                    this._historyStatus = Monitor.Properties.Settings.Default.HistoryStatus;
                    this._period = Monitor.Properties.Settings.Default.Period;
                    this._startDate = Monitor.Properties.Settings.Default.StartDate;
                    this._startTime = Monitor.Properties.Settings.Default.StartTime;
                    this._stopDate = Monitor.Properties.Settings.Default.StopDate;
                    this._stopTime = Monitor.Properties.Settings.Default.StopTime;
                    this._searchText = Monitor.Properties.Settings.Default.SearchText;
                    this._realTimePrinters = Monitor.Properties.Settings.Default.RealTimePrinters;
                    this._historyPrinters = Monitor.Properties.Settings.Default.HistoryPrinters;
                    this._showArchived = Monitor.Properties.Settings.Default.ShowArchived;
                    this._upgradeRequired = Monitor.Properties.Settings.Default.UpgradeRequired;
                    this._realTimeOrderBy = Monitor.Properties.Settings.Default.RealTimeOrderBy;
                    this._realTimeOrderDirection = Monitor.Properties.Settings.Default.RealTimeOrderDirection;
                    this._historyOrderBy = Monitor.Properties.Settings.Default.HistoryOrderBy;
                    this._historyOrderDirection = Monitor.Properties.Settings.Default.HistoryOrderDirection;
                }
                catch (ConfigurationErrorsException ex)
                {
                    // When ex.Filename is null or the delete throws for any reason, deleted stays
                    // false.
                    bool deleted = false;
                    try
                    {
                        // If the delete fails, the original error is rethrown instead of trying
                        // the open again.
                        File.Delete(ex.Filename);
                        deleted = true;
                    } // some other process might have deleted the file already
                    catch { }
                    if (!deleted)
                        throw;
                }
            }
        }

        /// <summary>
        /// Copies every field back into Settings.Default and persists it with one Save call; values
        /// changed through the properties are lost if this is never called. WindowHeight is
        /// assigned before WindowWidth here, which has no effect on the result.
        /// </summary>
        public void Save()
        {
            Monitor.Properties.Settings.Default.Maximized = this._maximized;
            Monitor.Properties.Settings.Default.WindowTop = this._windowTop;
            Monitor.Properties.Settings.Default.WindowLeft = this._windowLeft;
            Monitor.Properties.Settings.Default.WindowHeight = this._windowHeight;
            Monitor.Properties.Settings.Default.WindowWidth = this._windowWidth;
            Monitor.Properties.Settings.Default.RealTimeColumns = this._realTimeColumns;
            Monitor.Properties.Settings.Default.RealTimeStatus = this._realTimeStatus;
            Monitor.Properties.Settings.Default.HistoryColumns = this._historyColumns;
            Monitor.Properties.Settings.Default.HistoryStatus = this._historyStatus;
            Monitor.Properties.Settings.Default.Period = this._period;
            Monitor.Properties.Settings.Default.StartDate = this._startDate;
            Monitor.Properties.Settings.Default.StartTime = this._startTime;
            Monitor.Properties.Settings.Default.StopDate = this._stopDate;
            Monitor.Properties.Settings.Default.StopTime = this._stopTime;
            Monitor.Properties.Settings.Default.SearchText = this._searchText;
            Monitor.Properties.Settings.Default.RealTimePrinters = this._realTimePrinters;
            Monitor.Properties.Settings.Default.HistoryPrinters = this._historyPrinters;
            Monitor.Properties.Settings.Default.ShowArchived = this._showArchived;
            Monitor.Properties.Settings.Default.UpgradeRequired = this._upgradeRequired;
            Monitor.Properties.Settings.Default.RealTimeOrderBy = this._realTimeOrderBy;
            Monitor.Properties.Settings.Default.RealTimeOrderDirection = this._realTimeOrderDirection;
            Monitor.Properties.Settings.Default.HistoryOrderBy = this._historyOrderBy;
            Monitor.Properties.Settings.Default.HistoryOrderDirection = this._historyOrderDirection;
            Monitor.Properties.Settings.Default.Save();
        }
    }
}
