/*
 * Runs the main window of a print-monitoring client: the constructor claims a single-instance
 * lock, reads branding and edition data from an encrypted per-OEM file, chooses the window icon,
 * opens a SOAP client to a local service and checks trial data, offering a service restart when
 * the endpoint is unreachable. Init must run after the constructor, because it relies on OEMID,
 * ProductName, client and singleClient. It registers the named window messages, builds the news
 * tab, loads current and old printers, configures the tools control and period list, and restores
 * the saved window placement. OnSourceInitialized hooks WndProc, which reacts to broadcast
 * messages by refreshing printer lists, restarting or exiting the process, switching tabs or
 * toggling telemetry. Several statics (OEMID, PORT, ProductName, allPrintersByOEM,
 * oldMonitoringPrinters) carry this state to other code in the application.
 */
using CryptUtil;
using CustomControls;
using FirstFloor.ModernUI.Presentation;
using Microsoft.Win32;
using Ops;
using ServiceClient.WAFService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Telemetry;

namespace Monitor
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IAppData
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged so bindings refresh. Every property setter below calls it even
        /// when the new value equals the old one, so bound targets re-read on every assignment.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private MonitoringPeriod _period;
        /// <summary>
        /// Init sets this to MonitoringPeriod.Today after filling periodsComboBox.
        /// </summary>
        public MonitoringPeriod Period
        {
            get { return _period; }
            set
            {
                _period = value;
                OnPropertyChanged("Period");
            }
        }

        private CollectionViewSource _realTimeMonitoringDataList;
        /// <summary>
        /// The setter replaces the whole view source and notifies, so bindings pick up the new
        /// CollectionViewSource rather than changes inside the old one.
        /// </summary>
        public CollectionViewSource RealTimeMonitoringDataList
        {
            get { return _realTimeMonitoringDataList; }
            set
            {
                _realTimeMonitoringDataList = value;
                OnPropertyChanged("RealTimeMonitoringDataList");
            }
        }

        private CollectionViewSource _historyMonitoringDataList;
        public CollectionViewSource HistoryMonitoringDataList
        {
            get { return _historyMonitoringDataList; }
            set
            {
                _historyMonitoringDataList = value;
                OnPropertyChanged("HistoryMonitoringDataList");
            }
        }

        private bool _isMonitoringEnabled;
        public bool IsMonitoringEnabled
        {
            get { return _isMonitoringEnabled; }
            set
            {
                _isMonitoringEnabled = value;
                OnPropertyChanged("IsMonitoringEnabled");
            }
        }

        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        private bool _showArchived;
        /// <summary>
        /// Init copies the initial value from App.UserPrefs.ShowArchived.
        /// </summary>
        public bool ShowArchived
        {
            get { return _showArchived; }
            set
            {
                _showArchived = value;
                OnPropertyChanged("ShowArchived");
            }
        }

        private ListSortDirection _realTimeOrderDirection;
        /// <summary>
        /// Paired with RealTimeOrderByPropertyName. The ASCENDING_SUFFIX and DESCENDING_SUFFIX
        /// constants give the matching text markers for the two directions.
        /// </summary>
        public ListSortDirection RealTimeOrderDirection
        {
            get { return _realTimeOrderDirection; }
            set
            {
                _realTimeOrderDirection = value;
                OnPropertyChanged("RealTimeOrderDirection");
            }
        }

        private ListSortDirection _historyOrderDirection;
        public ListSortDirection HistoryOrderDirection
        {
            get { return _historyOrderDirection; }
            set
            {
                _historyOrderDirection = value;
                OnPropertyChanged("HistoryOrderDirection");
            }
        }

        private string _realTimeOrderByPropertyName;
        public string RealTimeOrderByPropertyName
        {
            get { return _realTimeOrderByPropertyName; }
            set
            {
                _realTimeOrderByPropertyName = value;
                OnPropertyChanged("RealTimeOrderByPropertyName");
            }
        }

        private string _historyOrderByPropertyName;
        public string HistoryOrderByPropertyName
        {
            get { return _historyOrderByPropertyName; }
            set
            {
                _historyOrderByPropertyName = value;
                OnPropertyChanged("HistoryOrderByPropertyName");
            }
        }

        /// <summary>
        /// -1 means no port was supplied. The constructor builds an explicit localhost endpoint
        /// only when PORT is above -1 and OEMID is not null.
        /// </summary>
        public static int PORT = -1;
        /// <summary>
        /// Prefixes the single-instance name, the data file path, FilesPath and every registered
        /// window message name, so two OEM builds on one machine stay apart.
        /// </summary>
        public static string OEMID = null;
        public static string FilesPath = null;
        /// <summary>
        /// Stays null if building the service client throws. The constructor then shows an error
        /// and ends the process, so Init and WndProc can assume it is set.
        /// </summary>
        public WAFServiceContract client = null;
        /// <summary>
        /// Filled from the CPN entry in LoadCTMData and used in window titles and message captions.
        /// It is empty until that file has been read.
        /// </summary>
        public static string ProductName;
        public bool ToBeShown;
        private Collection<string> RealTimeSelectedPrinters;
        private Collection<string> HistorySelectedPrinters;
        private List<int> realTimeSelectedData;
        private List<int> historySelectedData;
        private Collection<int> realTimeSelectedStatus;
        private Collection<int> historySelectedStatus;
        private Collection<MonitoringData> realTimeData;
        private Collection<MonitoringData> historyData;
        private Collection<int> existingIndexes;

        /// <summary>
        /// Rebuilt by every UpdateOldPrinters call, holding at most one entry per printer ID (the
        /// pair's Value).
        /// </summary>
        public static Collection<KeyValuePair<string, string>> oldMonitoringPrinters;
        private bool setRealTimeFilters = false;
        /// <summary>
        /// Unlike setRealTimeFilters this flag is static, so it is shared by all MainWindow
        /// instances. Init resets both flags to false.
        /// </summary>
        private static bool setHistoryFilters = false;

        private BackgroundWorker realTimeWorker;
        private BackgroundWorker realTimeNotificationWorker;
        private BackgroundWorker enableMonitoringWorker;
        private BackgroundWorker historyWorker;

        private bool realTimeFiltersUpdated = false;

        private long realTimeMaxStartTime = 0;
        private long realTimeMaxStopTime = 0;

        private int newDataCount = 0;

        private bool isRealTime = false;
        private bool isHistory = false;

        private bool deleteFromHistory = false;
        private bool archivedFromHistory = false;

        /// <summary>
        /// Both start as the construction time in UTC.
        /// </summary>
        private DateTime start = DateTime.UtcNow;
        private DateTime end = DateTime.UtcNow;
        private bool firstTimeHistoryRead = true;

        public const string ASCENDING_SUFFIX = "[ASC]";
        public const string DESCENDING_SUFFIX = "[DESC]";

        /// <summary>
        /// These ids come from RegisterWindowMessage in Init, so any process registering the same
        /// string gets the same id. Until Init runs they hold 0.
        /// </summary>
        private uint WM_ADD_PRINTER;
        private uint WM_DELETE_PRINTER;
        private uint WM_LICENSE_CHANGED;
        private uint WM_LICENSE_DEACTIVATED;
        private uint WM_LANGUAGE_CHANGED;
        private uint WM_SEND_TELEMETRY;

        public static string defaultPrinter = string.Empty;
        /// <summary>
        /// Filled by GetPrintersByOem. UpdateOldPrinters and the printer-message handlers read it,
        /// so it must be loaded before them.
        /// </summary>
        public static Collection<KeyValuePair<string, string>> allPrintersByOEM;

        /// <summary>
        /// Set by LoadCTMData only when the matching entry equals "1". The OEM and SDK flags choose
        /// the Standard edition for the tools control, and any other combination gets Professional.
        /// </summary>
        public bool rebranded = false;
        public bool isOEMEdition = false;
        public bool isSDKEdition = false;
        public bool isFreewareEdition = false;

        /// <summary>
        /// Set only when an explicit OEMID and PORT were given. Otherwise the client uses the
        /// configured endpoint and this stays null.
        /// </summary>
        private string remoteAddress;
        private string predefinedSelectedValue;
        private bool autosize;
        private object thisLock = new object();

        private NewsControl news;
        /// <summary>
        /// Taken from the CAU entry of the data file and passed to NewsControl.
        /// </summary>
        private string annLink;

        /// <summary>
        /// Decoded from the CII entry of the data file. It stays null when that entry is absent.
        /// </summary>
        private BitmapFrame icon = null;

        public SingleClient singleClient = null;
        /// <summary>
        /// IsUserInteraction returns the negation of this flag.
        /// </summary>
        public static bool isAppLoading = false;
        /// <summary>
        /// Handed to toolsControl in OnSourceInitialized and used by the telemetry message in
        /// WndProc, so it must be assigned before the window's handle is created.
        /// </summary>
        public static ControlsManagement controlsManagement = null;

        private WeakReference weakRef;


        #region IAppData implementation

        /// <summary>
        /// These members expose window state to consumers of IAppData. They read fields that
        /// LoadCTMData, the constructor and Init fill, so their results are empty or null before
        /// those run.
        /// </summary>
        public string GetOemID()
        {
            return OEMID;
        }

        public string GetRemoteAddress()
        {
            return remoteAddress;

        }

        public string GetPredefinedSelectedValue()
        {
            return predefinedSelectedValue;
        }

        /// <summary>
        /// Clears the value with string.Empty, not null.
        /// </summary>
        public void SetEmptyPredefinedSelectedValue()
        {
            predefinedSelectedValue = string.Empty;
        }

        /// <summary>
        /// The name comes from the assembly that contains this code, while GetAppVersion reads the
        /// process's entry assembly. The two can differ if this class is hosted by another
        /// executable.
        /// </summary>
        public string GetAppName()
        {
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            return name.Name;
        }

        public Version GetAppVersion()
        {
            AssemblyName name = Assembly.GetEntryAssembly().GetName();
            return name.Version;
        }

        public string GetAdditionalInfo()
        {
            return string.Empty;
        }

        public string GetSecondAdditionalInfo()
        {
            return string.Empty;
        }

        public bool IsUserInteraction()
        {
            return (!isAppLoading) ? true : false;
        }

        public string GetProductName()
        {
            return ProductName;
        }

        #endregion

        /// <summary>
        /// When another instance already holds the single-instance lock, none of the body runs:
        /// InitializeComponent is skipped and client stays null. Init checks the same flag and also
        /// does nothing.
        /// </summary>
        public MainWindow(string oemID, int port)
        {
            // Each log call builds StackFrame objects with file info so the log line records this
            // source file's name and line.
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow: Start");

            // The instance name joins oemID, a fixed word and App.MajorVersion, so different OEMs
            // and major versions can run side by side.
            singleClient = new SingleClient(oemID + "Monitor" + App.MajorVersion);
            if (!singleClient.existingClient)
            {
                AppearanceManager.Current.AccentColor = System.Windows.Media.Color.FromRgb(0xa2, 0x00, 0x25);

                OEMID = oemID;
                PORT = port;

                // This must run before the icon choice below, because it sets rebranded, icon and
                // ProductName. It reads from disk, so a missing or unreadable file throws out of
                // the constructor.
                LoadCTMData();

                // A rebranded build without a CII entry still takes this branch and assigns a null
                // icon. The default embedded icon is used only when neither condition holds.
                if(rebranded || icon != null)
                {
                    this.Icon = icon as ImageSource;
                }
                else
                {
                    IconBitmapDecoder ibd = new IconBitmapDecoder(new Uri("pack://application:,,,/Monitor;component/Images/novapdf.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                    this.Icon = ibd.Frames[0];
                }

                // The window's XAML is loaded after the icon is set, so it sees the chosen icon.
                InitializeComponent();

                try
                {
                    // An explicit address targets the local service on PORT, with App.MajorVersion
                    // in the path. Otherwise the endpoint named
                    // "BasicHttpBinding_WAFServiceContract" is taken from configuration.
                    if (OEMID != null && PORT > -1)
                    {
                        remoteAddress = "http://localhost:" + PORT.ToString() + "/novaPDF" + App.MajorVersion + "Service/Soap";
                        client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", remoteAddress);
                    }
                    else
                    {
                        client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                    }
                }
                catch (Exception ex)
                {
                    ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow:   error creating wafservice connection " + ex.Message);
                }
                
                if(client == null)
                {
                    ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow: null client. Cannot connect to server");
                    new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Error, CustomControls.MessageBoxWindow.BoxType.OK) { MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion), MessageText = App._resources["CannotConnectError"].ToString(), Icon = this.Icon, WindowStartupLocation = WindowStartupLocation.CenterOwner }.ShowDialog();
                    // Init and the tabs call the service through this client, so startup ends here.
                    Environment.Exit(0);
                }
                else
                {
                    try
                    {
                        // A result of -1 means the service rejected the OEM's trial data. The user
                        // is told the data file is invalid and the process ends. Other results let
                        // startup continue.
                        int resultTrialData = client.TryAddTrialData(OEMID, ProductName);
                        if (resultTrialData == -1)
                        {
                            new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Error, CustomControls.MessageBoxWindow.BoxType.OK) { MessageCaption = string.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion), MessageText = App._resources["InvalidCTMFile"].ToString(), Icon = this.Icon }.ShowDialog();
                            Environment.Exit(0);
                        }
                    }
                    catch(System.ServiceModel.EndpointNotFoundException)
                    {
                        ServiceRestartWindow serviceWindow = new ServiceRestartWindow("novaPDF {0} Server ");
                        bool? res = serviceWindow.ShowDialog();
                        if (res == true)
                        {
                            // The helper's folder comes from the DriverPath value under this HKLM
                            // key. If the key is absent, nothing is launched and construction
                            // simply finishes.
                            string keyName = @"SOFTWARE\Prilaria\novaPDF " + App.MajorVersion;
                            RegistryKey key7 = Registry.LocalMachine.OpenSubKey(keyName);
                            if (key7 != null)
                            {
                                var driverPath = key7.GetValue("DriverPath").ToString();

                                if (!String.IsNullOrEmpty(driverPath))
                                {
                                    string serverRestardPath = driverPath + @"\ServerRestart.exe";

                                    // The "runas" verb needs UseShellExecute = true and asks
                                    // Windows for elevation before the helper starts.
                                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo()
                                    {
                                        FileName = serverRestardPath,
                                        UseShellExecute = true,
                                        Verb = "runas",
                                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                                    };

                                    System.Diagnostics.Process serverRestart;
                                    try
                                    {
                                        serverRestart = System.Diagnostics.Process.Start(startInfo);
                                    }
                                    catch (System.ComponentModel.Win32Exception)
                                    {
                                        // Declining the elevation prompt ends startup, as
                                        // cancelling the restart dialog does.
                                        Environment.Exit(0);
                                        return;
                                    }
                                    // Blocks the UI thread until the helper exits. Exit code 1
                                    // ends this process, and any other code lets construction
                                    // finish.
                                    serverRestart.WaitForExit();

                                    if (serverRestart.ExitCode == 1)
                                    {
                                        System.Environment.Exit(0);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Environment.Exit(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Run after the constructor on the primary instance. The order matters: message ids and
        /// paths need OEMID and ProductName, and the printer and license steps call the service
        /// through client.
        /// </summary>
        public void Init()
        {
            ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow: Start");
            
            if (!singleClient.existingClient)
            {
                // Clears filter and history flags. setHistoryFilters is static, so this also
                // resets it for any other instance.
                setRealTimeFilters = false;
                setHistoryFilters = false;
                realTimeFiltersUpdated = false;
                deleteFromHistory = false;
                archivedFromHistory = false;
                ShowArchived = App.UserPrefs.ShowArchived;

                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow: after initializing resource dictionary");

                // Names are prefixed with OEMID, and the printer messages also include
                // ProductName. The window then only reacts to broadcasts meant for this OEM and
                // product.
                WM_LICENSE_CHANGED = MessageHelper.RegisterWindowMessage(OEMID + "LicenseChanged");
                WM_LICENSE_DEACTIVATED = MessageHelper.RegisterWindowMessage(OEMID + "LicenseDeactivated");
                WM_LANGUAGE_CHANGED = MessageHelper.RegisterWindowMessage(OEMID + "LanguageChanged");
                WM_SEND_TELEMETRY = MessageHelper.RegisterWindowMessage(OEMID + "SendTelemetry");
                WM_ADD_PRINTER = MessageHelper.RegisterWindowMessage(OEMID + ProductName + "AddPrinter");
                WM_DELETE_PRINTER = MessageHelper.RegisterWindowMessage(OEMID + ProductName + "DeletePrinter");

                ToBeShown = true;

                FilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + OEMID + "\\";
                string licPath = FilesPath + OEMID + ".lic";

                this.Title = string.Format(App._resources["MainWindowTitle"].ToString(), ProductName, App.MajorVersion);

                // The binding is registered on the Window class, so the Help command in any window
                // of the application calls OpenHelp on this instance. Registering again on a
                // second Init adds another class binding.
                CommandManager.RegisterClassCommandBinding(typeof(Window),
                    new CommandBinding(ApplicationCommands.Help, (x, y) =>
                    {
                        //Opens help
                        OpenHelp();
                    }));

                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow: before GetPrintersByOEMID");

                // When the license holds a KEA value, the offset is the days elapsed since the
                // service's expiration date plus that value. For example, an expiration 10 days
                // ago with KEA "30" gives 40, and an expiration 5 days ahead gives 25. The value
                // must parse as an integer or Convert.ToInt32 throws.
                int announcementsDaysOffset = 0;
                string highLC = Ops.UtilOps.GetKey(OEMID, "KEA", FileType.License, null, false);
                if (highLC != string.Empty)
                {
                    DateTime expirationDate = client.GetExpirationDate(OEMID);
                    announcementsDaysOffset = DateTime.UtcNow.Subtract(expirationDate).Days + Convert.ToInt32(highLC);
                }

                news = new NewsControl(Ops.UtilOps.GetKey(OEMID, "KLK", FileType.License, null, false), OEMID, Announcements.NOVAPDF_NEWS_CONTEXT, annLink, announcementsDaysOffset, true, ProductName, Assembly.GetEntryAssembly().GetName().Version.Major, Assembly.GetEntryAssembly().GetName().Version.Minor, Assembly.GetEntryAssembly().GetName().Version.Build, Icon, this.NewsTabItem, true);
                // The news tab is shown only when the control reports announcements that must be
                // shown. Otherwise the tab is collapsed.
                if (news.announcements != null && news.announcements.mustShowAnnouncements)
                {
                    news.MinHeight = 524;
                    news.MinWidth = 710;
                    NewsTabItem.Content = news;
                }
                else
                {
                    NewsTabItem.Visibility = Visibility.Collapsed;
                }

                // GetPrintersByOem must run first, because UpdateOldPrinters drops any old printer
                // whose ID matches one in allPrintersByOEM.
                GetPrintersByOem();
                UpdateOldPrinters();

                // Current printers are added with false and old ones with true.
                // RemoveHistoryExpiredPrinterSettings then runs on the resulting history
                // selection.
                HistorySelectedPrinters = new Collection<string>();
                AddHistoryPrinters(allPrintersByOEM, false);
                AddHistoryPrinters(oldMonitoringPrinters, true);
                RemoveHistoryExpiredPrinterSettings();

                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow: after GetPrintersByOEMID");
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "MainWindow: after selecting FirstPrinter");

                // Falls back to 8501 when the registry key or its ServicePort value is missing.
                string port = "8501";
                string path = @"SOFTWARE\Prilaria\novaPDF " + App.MajorVersion;
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                // GetValue's second argument returns the fallback when the value is missing. Any
                // stored value must still parse as an integer for the Convert.ToInt32 below.
                if (key != null)
                    port = key.GetValue("ServicePort", port).ToString();

                toolsControl.Port = Convert.ToInt32(port);
                toolsControl.OemID = OEMID;
                toolsControl.Client = client;
                toolsControl.ParentWindow = this;
                if (isOEMEdition || isSDKEdition)
                    toolsControl.Edition = ActivationClientLibrary.ProductEdition.Standard;
                else
                    toolsControl.Edition = ActivationClientLibrary.ProductEdition.Professional;

                // The order of these Add calls sets each period's index in the combo box, so
                // inserting or reordering entries shifts every later index.
                periodsComboBox.Items.Add(App._resources["RecentHourPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["LastHourPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["TodayPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["YesterdayPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["ThisWeekPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["PreviousWeekPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["Last7DaysPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["ThisMonthPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["PreviousMonthPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["Last30DaysPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["AllPeriod"].ToString());
                periodsComboBox.Items.Add(App._resources["DateRangePeriod"].ToString());
                Period = MonitoringPeriod.Today;

                // Both panels and the window bind to this instance, so the notifying properties
                // above drive them.
                monitorControls.DataContext = this;
                historyControls.DataContext = this;

                this.DataContext = this;

                // A maximized window ignores the saved position and size. Otherwise the stored
                // Top, Left, Width and Height are applied as they are.
                if (App.UserPrefs.Maximized)
                    this.WindowState = WindowState.Maximized;
                else
                {
                    this.Top = App.UserPrefs.WindowTop;
                    this.Left = App.UserPrefs.WindowLeft;
                    this.Width = App.UserPrefs.WindowWidth;
                    this.Height = App.UserPrefs.WindowHeight;
                }

                // These handlers are attached on each Init call, so calling it twice would attach
                // them twice.
                realTimeMonitorGrid.Columns.CollectionChanged += realTimeGridView_CollectionChanged;
                historyMonitorGrid.Columns.CollectionChanged += historyGridView_CollectionChanged;
            }
            else
            {
                ServiceClient.Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "MainWindow: There is already an existing instance of this application");
            }
        }

        /// <summary>
        /// Fetches the service's list of old monitoring printers, drops every entry whose ID
        /// matches a current printer, and rebuilds oldMonitoringPrinters with one entry per ID. A
        /// null reply leaves oldMonitoringPrinters empty.
        /// </summary>
        private void UpdateOldPrinters()
        {
            Collection<KeyValuePair<string, string>> oldMonitoringPrintersMonitoringService = client.GetOldMonitoringPrinters(OEMID);

            if (oldMonitoringPrintersMonitoringService != null)
            {
                foreach (var kvp in allPrintersByOEM)
                {
                    // A default pair (non-null) is used so the while loop runs at least once.
                    KeyValuePair<string, string>? printerToRemove = new KeyValuePair<string, string>();

                    // Remove drops one matching pair per call, so the lookup repeats until no
                    // entry with this ID is left. For example, two service entries with ID "7"
                    // take two passes.
                    while (printerToRemove != null)
                    {
                        printerToRemove = ExistingPrinterID(oldMonitoringPrintersMonitoringService, kvp.Value);
                        if (printerToRemove != null)
                        {
                            oldMonitoringPrintersMonitoringService.Remove((KeyValuePair<string, string>)printerToRemove);
                        }
                    }

                }
            }

            // A new collection is assigned even when the service returned null, so callers never
            // see the previous list.
            oldMonitoringPrinters = new Collection<KeyValuePair<string, string>>();

            if (oldMonitoringPrintersMonitoringService == null)
                return;

            foreach (var printer in oldMonitoringPrintersMonitoringService)
            {
                KeyValuePair<string, string>? existingPrinter = ExistingPrinterID(oldMonitoringPrinters, printer.Value);

                // For a duplicate ID, an entry whose name has no backslash replaces one whose name
                // does. For example, ("\\\\srv\\P1","7") followed by ("P1","7") leaves only
                // ("P1","7").
                if (existingPrinter == null)
                {
                    oldMonitoringPrinters.Add(new KeyValuePair<string, string>(printer.Key, printer.Value));
                }
                else
                {
                    if (!printer.Key.Contains("\\"))
                    {
                        // First cannot throw here, because ExistingPrinterID has just found an
                        // entry with this ID.
                        var existing = oldMonitoringPrinters.First((kvp) => kvp.Value == printer.Value);
                        if (existing.Key.Contains("\\"))
                        {
                            oldMonitoringPrinters.Remove(existing);
                            // The replacement is appended, so it moves to the end of the
                            // collection.
                            oldMonitoringPrinters.Add(new KeyValuePair<string, string>(printer.Key, printer.Value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first pair whose Key equals name, using ordinal string equality. The
        /// nullable result is null when printers is null or nothing matches, which keeps "not
        /// found" apart from a default pair.
        /// </summary>
        public static KeyValuePair<string, string>? ExistingPrinterName(Collection<KeyValuePair<string, string>> printers, string name)
        {
            if (printers != null)
            {
                foreach (var kvp in printers)
                {
                    if (kvp.Key == name)
                    {
                        return kvp;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same as ExistingPrinterName, but it matches on the pair's Value, which callers treat as
        /// the printer ID.
        /// </summary>
        public static KeyValuePair<string, string>? ExistingPrinterID(Collection<KeyValuePair<string, string>> printers, string id)
        {
            if (printers != null)
            {
                foreach (var kvp in printers)
                {
                    if (kvp.Value == id)
                    {
                        return kvp;
                    }
                }
            }
            return null;
        }

        private void LoadCTMData()
        {
            string content = string.Empty;

            // The file is read as UTF-16 (Encoding.Unicode) from the OEM folder under
            // CommonApplicationData, and ReadAllText throws if it is missing. Content without the
            // exact header is ignored, leaving every field at its default.
            content = File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + App.MajorVersion + "\\" + OEMID + "\\" + OEMID + ".ctm", Encoding.Unicode);

            if (content.StartsWith("NCTM#"))
            {
                if (content.StartsWith("NCTM#01"))
                {
                    // Drops the 7-character header before decryption.
                    content = content.Substring(7);
                    content = NovaCryptUtil.DecryptString(content, NovaCryptUtil.FILE_ENCRYPTION_PASSWORD);
                    // After decryption the text is a series of key=value lines. Lines without '='
                    // and unknown keys are skipped, and a later line with the same key overwrites
                    // an earlier one.
                    string[] all = content.Split(new char[] { '\n' });

                    for (int i = 0; i < all.Length; i++)
                    {
                        string str = all[i];
                        if (str.Contains('='))
                        {
                            // The split is at the first '=', so values may contain '='. For
                            // example "CPN=A=B" gives key "CPN" and value "A=B".
                            int index = str.IndexOf("=");
                            // Splitting on '\n' leaves a trailing '\r' from CRLF endings, which
                            // Trim and the Replace calls remove.
                            string key = str.Substring(0, index).Trim().Replace("\r", "").Replace("\n", "");
                            string value = str.Substring(index + 1, str.Length - index - 1).Trim().Replace("\r", "").Replace("\n", "");

                            switch (key)
                            {
                                case "CPN": ProductName = value; break;
                                // Only the exact text "1" sets a flag. Any other value, including
                                // "true", clears it.
                                case "CRB": rebranded = value == "1" ? true : false; break;
                                case "CEK": isSDKEdition = value == "1" ? true : false; break;
                                case "CEO": isOEMEdition = value == "1" ? true : false; break;
                                case "CFR": isFreewareEdition = value == "1" ? true : false; break;
                                case "CII":
                                    {
                                        // The value is turned into bytes by
                                        // UtilOps.StringToByteArray and decoded as an icon. Only
                                        // the first frame is kept.
                                        MemoryStream stream = new MemoryStream(UtilOps.StringToByteArray(value));
                                        stream.Seek(0, SeekOrigin.Begin);
                                        IconBitmapDecoder ibdd = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                                        icon = ibdd.Frames[0];
                                        break;
                                    }
                                case "CAU": annLink = value; break;
                                default: break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The window's HWND exists only from this point on, so the message hook is added here
        /// rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            toolsControl.ctrlMng = controlsManagement;
        }

        /// <summary>
        /// Each branch reacts to a message id registered in Init or defined by App. The method
        /// always returns IntPtr.Zero and sets handled only for the two printer messages.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            // Reloads the printer lists, adds the current printers to both selections, then pushes
            // the matching saved list to every open PrintersWindow so it shows the change.
            if (msg == WM_ADD_PRINTER)
            {
                GetPrintersByOem();
                UpdateOldPrinters();

                AddRealTimePrinters(allPrintersByOEM, false);
                AddHistoryPrinters(allPrintersByOEM, false);

                foreach (var w in System.Windows.Application.Current.Windows)
                {
                    if (w is PrintersWindow)
                    {
                        if ((w as PrintersWindow).PrintersType == PrintersType.RealTimePrinters)
                        {
                            (w as PrintersWindow).UpdatePrintersList(App.UserPrefs.RealTimePrinters.Printers);
                        }
                        else
                        {
                            (w as PrintersWindow).UpdatePrintersList(App.UserPrefs.HistoryPrinters.Printers);
                        }
                    }
                }

                handled = true;
            }

            // This check starts a new if-chain, so messages handled above are still compared here
            // and in the branches below. Because the registered ids differ, only one branch
            // matches.
            if (msg == WM_DELETE_PRINTER)
            {
                GetPrintersByOem();
                UpdateOldPrinters();

                RemoveRealTimePrinters(allPrintersByOEM);
                RemoveHistoryPrinters(allPrintersByOEM);

                foreach (var w in System.Windows.Application.Current.Windows)
                {
                    if (w is PrintersWindow)
                    {
                        if ((w as PrintersWindow).PrintersType == PrintersType.RealTimePrinters)
                        {
                            (w as PrintersWindow).UpdatePrintersList(App.UserPrefs.RealTimePrinters.Printers);
                        }
                        else
                        {
                            (w as PrintersWindow).UpdatePrintersList(App.UserPrefs.HistoryPrinters.Printers);
                        }
                    }
                }

                handled = true;
            }
            else if (msg == WM_LICENSE_CHANGED || msg == WM_LANGUAGE_CHANGED)
            {
                // The single-instance lock is released before the relaunch so the new process is
                // not treated as a second instance. Workers are stopped, and the 2-second pause
                // comes before starting the same executable with the original command line.
                singleClient.releaseMutex();
                EndAllThreads();
                Thread.Sleep(2000);
                Process.Start(App.ResourceAssembly.Location, App.commandLine);
                Environment.Exit(0);
            }
            else if (msg == WM_LICENSE_DEACTIVATED)
            {
                // Same shutdown as a license change, but without relaunching.
                singleClient.releaseMutex();
                EndAllThreads();
                Environment.Exit(0);
            }
            else if (msg == App.WM_CHANGE_TAB)
            {
                // wParam is a 1-based tab number: 3 selects index 2. Zero gives index -1, which
                // clears the selection, and negative values are ignored. The change is queued on
                // the Dispatcher, and the window is brought forward.
                if ((int)(IntPtr)wParam >= 0)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MainTabControl.SelectedIndex = (int)(IntPtr)wParam - 1;
                    }));

                    Activate();
                }
            }
            else if(msg == WM_SEND_TELEMETRY)
            {
                // A wParam of 1 turns sending on, and any other value turns it off. Window event
                // handlers are added only when sending is turned on.
                controlsManagement.SetSendingFlag((int)(IntPtr)wParam == 1);
                toolsControl.SendTelemetry = (int)(IntPtr)wParam == 1 ? true : false;
                if ((int)(IntPtr)wParam == 1)
                {
                    controlsManagement.AddWindowEventHandlers(this, true);
                }
            }

            return IntPtr.Zero;
        }
    }
}
