/*
 * A WPF dialog that validates a PrinterData taken from its DataContext and then adds or replaces a
 * printer by running printerutils.exe, which sits next to the executing assembly, with
 * command-line switches. At construction it enumerates the installed ports through winspool. On
 * Add, that snapshot decides whether the chosen port may be reused. Modify deletes the printer
 * named by oldPrinterName first and then adds the new one, passing the existing Guid along.
 * AddPrinter stores a launch failure in addPrinterError, so ShowAddPrinterError must be called
 * right after it. Both paths then reload the parent MainWindow's printer list and restore its
 * selection.
 */
using Ops;
using CustomControls;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Markup;

namespace PrintersManager
{
    /// <summary>
    /// Interaction logic for PrinterAction.xaml
    /// </summary>
    /// 
    public partial class PrinterAction : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name only when a handler is attached; with no
        /// subscribers the call does nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
        /// <summary>
        /// The owning window, cast to MainWindow wherever it is used to refresh the printer list,
        /// restore the selection or reach the save and cancel handlers.
        /// </summary>
        private Window parentWindow = null;
        /// <summary>
        /// Chooses which branch of OkAddPrinterClick runs and which resource string becomes the
        /// window title.
        /// </summary>
        public Action DoAction;
        /// <summary>
        /// Used only by the Modify branch, which deletes this printer before re-adding. The caller
        /// must set it before OK is pressed, because DeletePrinter calls StartsWith on it.
        /// </summary>
        public string oldPrinterName;
        /// <summary>
        /// Snapshot of the system ports, taken once at construction. A port added while the dialog
        /// is open is not seen by GetPortByName.
        /// </summary>
        private PORT_INFO_2[] existingPorts;
        /// <summary>
        /// Set by AddPrinter when the helper cannot be started or waited on, and read by
        /// ShowAddPrinterError; AddPrinter resets it to null on every call.
        /// </summary>
        private Exception addPrinterError;

        public PrinterAction(Window parent, Action action, bool hasExtendedSettiong, bool hasSharedPrinterFeature)
        {
            InitializeComponent();
            this.parentWindow = parent;
            this.DoAction = action;
            // Add gets the AddPrinterWindowTitle resource; every other action, including Modify,
            // gets ModifyPrinterWindowTitle.
            Title = DoAction == Action.Add ? MainWindow._resources["AddPrinterWindowTitle"].ToString() : MainWindow._resources["ModifyPrinterWindowTitle"].ToString();
            this.printerNameTextBox.Focus();
            // GetInstalledPorts throws on a Win32 failure, so a failed port enumeration aborts
            // construction of the dialog.
            existingPorts = GetInstalledPorts();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Icon = parent.Icon;

            this.OrientationComboBox.Items.Add(PaperOrientation.Portrait);
            this.OrientationComboBox.Items.Add(PaperOrientation.Landscape);

            this.UnitComboBox.Items.Add(Unit.Inches);
            this.UnitComboBox.Items.Add(Unit.Millimeters);
            this.UnitComboBox.Items.Add(Unit.Points);

            // The page size list for this OEM id is read once here; later changes are not picked
            // up while the dialog is open.
            this.ExistingPageSizeComboBox.ItemsSource = NovaPDFUtils.NovaUtil.PageSize.ReadPageSizes(MainWindow.OEMID, NovaPDFUtils.NovaUtil.InfoType.PRINTER, null, false, null, null);
            // Only preset choices. The value in PrinterData is still range-checked against
            // MinResolution and MaxResolution when OK is pressed.
            this.PageResolutionsComboBox.ItemsSource = new[] { 72, 150, 300, 600, 1200, 2400 };

            // Without extended settings, the page size, defaults and permissions tabs are
            // collapsed. Their PrinterData values are still passed to the helper by AddPrinter.
            if (!hasExtendedSettiong)
            {
                DefaultPageSizeTabItem.Visibility = Visibility.Collapsed;
                OtherDefaultsTabItem.Visibility = Visibility.Collapsed;
                PermissionsTabItem.Visibility = Visibility.Collapsed;
            }

            if (!hasSharedPrinterFeature)
            {
                SharedPrinterInfo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unlike the main constructor, this one leaves parentWindow null and DoAction at its
        /// default. It only fills the port snapshot.
        /// </summary>
        public PrinterAction()
        {
            existingPorts = GetInstalledPorts();

        }

        private void OkAddPrinterClick(object sender, RoutedEventArgs e)
        {
            

            // Each check below shows a modal error and returns without closing, so only the first
            // rule that fails is reported and the user can correct it and press OK again.
            PrinterData printerData = this.DataContext as PrinterData;
            bool invalid = false;

            try
            {
                // Any exception from the conversion marks the resolution as invalid. That result
                // is acted on only after the name and port checks pass.
                Convert.ToInt32(printerData.SelectedPageResolution);
            }
            catch
            {
                invalid = true;
            }

            if (printerData.Printer == null || printerData.Printer.Trim() == String.Empty)
            {
                new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                {
                    MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                    MessageText = MainWindow._resources["EmptyPrinterNameMessage"] as string,
                    Icon = this.Icon,
                    Owner = this
                }.ShowDialog();
                return;
            }

                // Names that contain a backslash, an equals sign or a comma are rejected. For
                // example, "Office,PDF" fails here and the message lists the three characters.
                if (printerData.Printer.Trim().Contains("\\") || printerData.Printer.Trim().Contains("=") || printerData.Printer.Trim().Contains(","))
                {
                    new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                    {
                        MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                        MessageText = MainWindow._resources["InvalidPrinterNameMessage"] as string + " \\ = ,",
                        Icon = this.Icon,
                        Owner = this
                    }.ShowDialog();
                    return;
                }

                // The length is measured on the untrimmed name, so trailing spaces count toward
                // the 245-character limit even though the helper receives the trimmed name.
                if (printerData.Printer.Length > 245)
                {
                    new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                    {
                        MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                        MessageText = MainWindow._resources["TooLongPrinterNameMessage"] as string,
                        Icon = this.Icon,
                        Owner = this
                    }.ShowDialog();
                    return;
                }

                if (printerData.Port == null || printerData.Port.Trim() == String.Empty)
                {
                    new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                    {
                        MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                        MessageText = MainWindow._resources["EmptyPortNameMessage"] as string,
                        Icon = this.Icon,
                        Owner = this
                    }.ShowDialog();
                    return;
                }

                // Same 245-character limit as the printer name, also measured on the untrimmed
                // value.
                if (printerData.Port.Length > 245)
                {
                    new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                    {
                        MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                        MessageText = MainWindow._resources["TooPortNameMessage"] as string,
                        Icon = this.Icon,
                        Owner = this
                    }.ShowDialog();
                    return;
                }

                // The resolution must lie within MinResolution and MaxResolution inclusive. Both
                // bounds are formatted into the error text.
                if (invalid || printerData.SelectedPageResolution < NovaPDFUtils.NovaUtil.PageSize.MinResolution || printerData.SelectedPageResolution > NovaPDFUtils.NovaUtil.PageSize.MaxResolution)
                {
                    new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                    {
                        MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                        MessageText = string.Format(MainWindow._resources["ResolutionErrorMessage"].ToString(), NovaPDFUtils.NovaUtil.PageSize.MinResolution, NovaPDFUtils.NovaUtil.PageSize.MaxResolution),
                        Icon = this.Icon,
                        Owner = this
                    }.ShowDialog();
                    return;
                }

                // A custom page size has to have a name before it can be saved.
                if (printerData.UseCustomPageSize && string.IsNullOrEmpty(printerData.PageName))
                {
                    new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                    {
                        MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                        MessageText = MainWindow._resources["NewPageNameErrorMessage"] as string,
                        Icon = this.Icon,
                        Owner = this
                    }.ShowDialog();
                    return;
                }


            switch (DoAction)
            {
                case Action.Add:

                    bool shouldAdd = false;

                    // GetPortByName returns a boxed PORT_INFO_2 or null, and this unboxes it to a
                    // nullable. If no installed port has that name, the port is treated as new and
                    // the add goes ahead.
                    PORT_INFO_2? port = GetPortByName(printerData.Port) as PORT_INFO_2?;

                    if (port != null)
                    {
                        // An existing port is reusable only if its monitor name, lowercased,
                        // equals "novapdf" followed by the entry assembly's major version. With
                        // major version 11 that is "novapdf11". Any other monitor gets the
                        // ExistingNotNovaPort error, and shouldAdd stays false.
                        if (port.Value.pMonitorName.ToLower() == "novapdf" + Assembly.GetEntryAssembly().GetName().Version.Major)
                        {
                            // The port belongs to the product's monitor and is already listed in
                            // MainWindow.ports. The user must confirm the warning to share it;
                            // Stop leaves shouldAdd false.
                            if (MainWindow.ports.Contains(port.Value.pPortName))
                            {
                                MessageBoxWindow box = new MessageBoxWindow(MessageBoxWindow.MessageType.warning, MessageBoxWindow.BoxType.okstop)
                                {
                                    MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                                    MessageText = MainWindow._resources["ExistingNovaPort"] as string,
                                    Icon = this.Icon,
                                    Owner = this
                                };
                                box.ShowDialog();

                                if (box.DialogResult == true)
                                    shouldAdd = true;
                            }
                            else
                                shouldAdd = true;

                        }
                        else
                        {
                            new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
                            {
                                MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                                MessageText = MainWindow._resources["ExistingNotNovaPort"].ToString(),
                                Icon = this.Icon,
                                Owner = this
                            }.ShowDialog();
                        }
                    }
                    else
                    {
                        shouldAdd = true;
                    }

                    if (!shouldAdd) return;

                    // When AddPrinter cannot run the helper, the error is shown and the dialog stays
                    // open; otherwise the refresh, DialogResult and broadcast below run.
                    AddPrinter(printerData, false);
                    // ShowAddPrinterError has to follow AddPrinter directly, because it reports
                    // the addPrinterError that this call set or cleared.
                    if (ShowAddPrinterError()) return;

                    (parentWindow as MainWindow).GetPrintersByOEMID(MainWindow.OEMID);

                   
                    // Selects the new printer by exact name match after the reload. ToList()[0]
                    // throws when no entry matches, and the empty catch then leaves the selection
                    // unchanged.
                    try
                    {
                        (parentWindow as MainWindow).printersList.SelectedItem = (parentWindow as MainWindow).PrintersData.Where((p) =>
                        {
                            return p.Printer == printerData.Printer;
                        }).ToList()[0];
                    }
                    catch { }

                    // Setting DialogResult needs the window to have been opened with ShowDialog;
                    // otherwise WPF throws InvalidOperationException.
                    DialogResult = true;
                    MessageHelper.SendNotifyMessage(0xFFFFu, (parentWindow as MainWindow).WM_ADD_PRINTER, 0, 0);
                    Close();
                    break;

                case Action.Modify:

                    // The old printer is removed before the add. If the add cannot start, the list
                    // is still reloaded so the main window shows the state after the deletion.
                    DeletePrinter(oldPrinterName);
                    // Passing true sends PrinterData.Guid as /pg, so the re-added printer keeps
                    // the identifier of the one it replaces.
                    AddPrinter(printerData, true);
                    if (ShowAddPrinterError())
                    {
                        (parentWindow as MainWindow).GetPrintersByOEMID(MainWindow.OEMID);
                        return;
                    }

                    // The index is saved before the reload and re-applied afterwards, so the same
                    // row stays selected if the list order is unchanged. An out-of-range index is
                    // ignored by the empty catch.
                    int foc = (parentWindow as MainWindow).printersList.SelectedIndex;

                    (parentWindow as MainWindow).GetPrintersByOEMID(MainWindow.OEMID);

                    try
                    {
                        (parentWindow as MainWindow).printersList.SelectedIndex = foc;
                    }
                    catch { }
                   
                    DialogResult = true;
                    Close();
                    break;
            }

        }

        /// <summary>
        /// A name starting with a backslash, such as a "\\server\printer" connection, is removed
        /// through winspool's DeletePrinterConnection. Any other name goes to the helper with
        /// /op=5.
        /// </summary>
        public static void DeletePrinter(string printerName)
        {

            if (printerName.StartsWith(@"\"))
            {
                DeletePrinterConnection(printerName);
                return;
            }

            // Resolves the helper from the folder of the executing assembly's CodeBase. Unescaping
            // the URI path turns an encoded folder name such as "My%20Apps" back into "My Apps".
            string utilsPath = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().GetName().CodeBase).Path)) + @"\printerutils.exe";
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = utilsPath,
                Arguments = "/op=5" + " /pn=" + printerName.Trim() + " /oem=" + MainWindow.OEMID + " /dn=novaPDF " + Assembly.GetEntryAssembly().GetName().Version.Major,
            };

            
            startInfo.UseShellExecute = true;
            try
            {
                // Waits at most 10 seconds for the helper. If it cannot be started, the exception
                // is swallowed and the method returns without reporting anything.
                Process.Start(startInfo).WaitForExit(10 * 1000);
            }
            catch (Exception)
            {
                return;
            }
        }
        public void AddPrinter(PrinterData printerData, bool setGuid)
        {
            string utilsPath = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().GetName().CodeBase).Path)) + @"\printerutils.exe";
            // PageSizeArguments supplies its own switches, each with its own leading space, which
            // are spliced into the command line between /dp and /dpr.
            string argumentsPageSize = printerData.PageSizeArguments();

            string guid = string.Empty;
            // The /pg switch is added only when setGuid is true, so Add lets the helper assign an
            // identifier.
            if (setGuid)
                guid = " /pg=" + printerData.Guid;


            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = utilsPath,

                Arguments = "/op=2" +
                            " /po=" + printerData.Port +
                            " /dn=novaPDF " +
                            Assembly.GetEntryAssembly().GetName().Version.Major +
                            guid +
                            " /pn=" + printerData.Printer.Trim() +
                            " /oem=" + MainWindow.OEMID +
                            " /sp=" + MainWindow.PORT +
                            " /dp=" + (printerData.DefaultPrinter ? "Yes" : "No") +
                            argumentsPageSize +
                            " /dpr=" + printerData.SelectedPageResolution +
                            " /dco=" + printerData.Copies +
                            " /dor=" + (printerData.Orientation == PaperOrientation.Portrait ? "1" : "2") +
                            " /dcl=" + (printerData.Collate ? "1" : "0") +
                            " /dsc=" + printerData.Scale +
                            " /mco=" + printerData.MaxCopies +
                            " /acp=" + (!printerData.AllowPaperChange ? "0" : "1") +
                            " /acr=" + (!printerData.AllowResolutionChange ? "0" : "1") +
                            " /acc=" + (!printerData.AllowCopiesChange ? "0" : "1") +
                            " /acl=" + (!printerData.AllowCollateChange ? "0" : "1") +
                            " /acs=" + (!printerData.AllowScaleChange ? "0" : "1") +
                            " /aco=" + (!printerData.AllowOrientationChange ? "0" : "1") +
                            " /shp=" + (!printerData.SharedPrinter ? "0" : "1") +
                            " /shn=" + printerData.SharedPrinterName,
         };
        
            startInfo.UseShellExecute = true;
            // Cleared before each run, so a failure left over from an earlier attempt cannot be
            // reported again.
            addPrinterError = null;
            try
            {
                // Only an exception from starting the helper or waiting on it is recorded.
                // Returning then skips the save handler.
                Process.Start(startInfo).WaitForExit(10 * 1000);
              
            }
            catch (Exception ex)
            {
                addPrinterError = ex;
                return;
            }
         
            // The save handler runs only while the dialog is visible. It is given this window.
            if (this.IsVisible)
                (parentWindow as MainWindow).controlsManagement.SaveHandler.Save(this);

        }

        /// <summary>
        /// Runs the main window's cancel handler before closing with a false result. This relies on
        /// parentWindow being set, as the main constructor does.
        /// </summary>
        private void CancelAddPrinterClick(object sender, RoutedEventArgs e)
        {
            (parentWindow as MainWindow).controlsManagement.CancelHandler.Cancel(this);
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Returns false when no failure was recorded. Otherwise it shows the exception message in
        /// a modal error box and returns true, so callers stop before reloading or closing.
        /// </summary>
        private bool ShowAddPrinterError()
        {
            if (addPrinterError == null)
                return false;

            new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.error, CustomControls.MessageBoxWindow.BoxType.ok)
            {
                MessageCaption = string.Format(MainWindow._resources["MainWindowTitle"].ToString(), MainWindow.ProductName, App.MajorVersion),
                MessageText = addPrinterError.Message,
                Icon = this.Icon,
                Owner = this
            }.ShowDialog();
            return true;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = (sender as System.Windows.Controls.ComboBox).SelectedItem;
        }
        
        /// <summary>
        /// The <b>EnumPorts</b> function enumerates the available printer ports.
        /// </summary>
        /// <param name="pName">Pointer to a null-terminated string that specifies the name of the server on which the printer ports are to be enumerated.</param>
        /// <param name="level">Specifies the type of structure the array contains. If <tt>Level</tt> is 1, the structures are of type PORT_INFO1. If <tt>Level</tt> is 2, the structures are of type <see cref="PORT_INFO_2"/></param>
        /// <param name="lpbPorts">Pointer to a buffer that receives an array of PORT_INFO2 structures. This buffer must be large enough to receive the structures as well as the strings pointed to in the structures. Applications can call the <tt>EnumPorts</tt> function with the <tt>cbBuf</tt> parameter set to 0 to obtain the required size of the buffer.</param>
        /// <param name="cbBuf">Size, in bytes, of the buffer pointed to by the <tt>lpbPorts</tt> parameter.</param>
        /// <param name="pcbNeeded">Pointer to a value that receives the number of bytes copied if the function succeeds or the number of bytes required if the <tt>cbBuf</tt> parameter is too small.</param>
        /// <param name="pcReturned">Pointer to a value that receives the number of PORT_INFO2 structures that the function returns in the array to which the <tt>lpbPorts</tt> buffer points.</param>
        /// <returns>If the function succeeds, the return value is nonzero. If the function fails, the return value is zero. </returns>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool EnumPorts(string pName, UInt32 level, IntPtr lpbPorts, UInt32 cbBuf, ref UInt32 pcbNeeded, ref UInt32 pcReturned);

        /// <summary>
        /// Marshals the connection name as ANSI. DeletePrinter does not check the returned success
        /// value.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern bool DeletePrinterConnection(string pName);


        /// <summary>
        /// Bit flags, so one port's fPortType can combine several values. For example, 3 means
        /// Write and Read.
        /// </summary>
        [Flags]
        public enum PortType : int
        {
            Write = 1,
            Read = 2,
            Redirected = 4,
            NetAttached = 8
        }

        /// <summary>
        /// Field order and types must match the native PORT_INFO_2 layout, because
        /// GetInstalledPorts steps through the buffer in Marshal.SizeOf strides. Auto charset
        /// matches the EnumPorts import, so the strings and the struct agree.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PORT_INFO_2
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pPortName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pMonitorName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pDescription;
            public PortType fPortType;
            /// <summary>
            /// Kept so the managed size matches the native record and each later entry is read at
            /// the right offset.
            /// </summary>
            internal uint Reserved;
        }

       /// <summary>
       /// Uses the two-call pattern. The first call, with no buffer, must fail with the one error
       /// code that reports the size needed in cbNeeded; success or any other code is thrown. The
       /// second call fills a buffer of exactly that size.
       /// </summary>
       public PORT_INFO_2[] GetInstalledPorts()
        {
            UInt32 cbNeeded = 0;
            UInt32 cReturned = 0;
            if (EnumPorts(null, 2, IntPtr.Zero, 0, ref cbNeeded, ref cReturned))
                throw new Exception("EnumPorts should fail!");

            int rc = Marshal.GetLastWin32Error();
            if (rc != 122)
                throw new System.ComponentModel.Win32Exception(rc);

            // The strings inside each record point into this same unmanaged block. PtrToStructure
            // copies them into managed strings before the block is freed.
            IntPtr pPorts = Marshal.AllocHGlobal((int)cbNeeded);
            if (EnumPorts(null, 2, pPorts, cbNeeded, ref cbNeeded, ref cReturned))
            {
                IntPtr offset = pPorts;
                var list = new PORT_INFO_2[cReturned];
                for (int i = 0; i < cReturned; i++)
                {
                    list[i] = (PORT_INFO_2)Marshal.PtrToStructure(offset, typeof(PORT_INFO_2));
                    offset += Marshal.SizeOf(typeof(PORT_INFO_2));
                }
                Marshal.FreeHGlobal(pPorts);
                return list;
            }

            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
        }

       /// <summary>
       /// Compares names by lowercasing both sides, with no trimming, and returns the first match
       /// boxed as an object, or null when there is none. portName must not be null;
       /// OkAddPrinterClick checks this before calling.
       /// </summary>
       public object GetPortByName(string portName)
       {

           foreach (var port in existingPorts)
           {
               if (port.pPortName.ToLower().Equals(portName.ToLower()))
               {
                   return port;
               }
           }

           return null;
       }
    }
}
