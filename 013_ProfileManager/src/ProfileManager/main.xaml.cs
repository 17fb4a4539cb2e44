/*
 * Implements the main profile-manager window: it answers IAppData queries from the shared
 * framework, chooses which toolbar and filter controls are enabled for each editing state, and
 * creates or copies presets under unique numbered names. DelayedInit must run before the methods
 * that read DataContext as a MainWindowViewModel, because they use its PresetList without a null
 * check. The New and Copy handlers set the static IsAppLoading flag while they change the list, so
 * IsUserInteraction reports false during those changes. Names for new and copied presets pass
 * through AutoNumberPreset against the current PresetList before the preset is added or saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xaml;

using WAFramework;
using NovaPDFUtils;
using System.Runtime.InteropServices;
using LayoutEditor;
using Telemetry;
using CTLUtil;
using Ops;
using System.Diagnostics;
using ServiceClient;
using CustomControls;

namespace ProfileManager
{
    /// <summary>
    /// Interactiounea cu fereastra principala a aplicatiei.
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        #region Native functions
        /// <summary>
        /// The x86 and x64 imports bind the same exported ReadString entry point from two separate
        /// native libraries, one for each process bitness.
        /// </summary>
        [DllImport("NovaImportx86.dll", EntryPoint = "ReadString")]
        private static extern int ReadString_x86([MarshalAs(UnmanagedType.LPWStr)] string wszVal, [MarshalAs(UnmanagedType.LPWStr)] out string p_pstrValue);
        [DllImport("NovaImportx64.dll", EntryPoint = "ReadString")]
        private static extern int ReadString_x64([MarshalAs(UnmanagedType.LPWStr)] string wszVal, [MarshalAs(UnmanagedType.LPWStr)] out string p_pstrValue);

        /// <summary>
        /// Chooses the native library at each call from Environment.Is64BitProcess, so a 32-bit
        /// process never loads the x64 library and a 64-bit process never loads the x86 one; the
        /// native return value and out string are passed back unchanged.
        /// </summary>
        public static int ReadString([MarshalAs(UnmanagedType.LPWStr)] string wszVal, [MarshalAs(UnmanagedType.LPWStr)] out string p_pstrValue)
        {
            if (Environment.Is64BitProcess)
                return ReadString_x64(wszVal, out p_pstrValue);
            else
                return ReadString_x86(wszVal, out p_pstrValue);
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Indicator de la adaugarea unui profil de salvare.
        /// </summary>
        private bool _addedNew = false;

        /// <summary>
        /// Indicator de modificarea unui profil de salvare.
        /// </summary>
        private bool _changed = false;

        /// <summary>
        /// Indicator de tranzitie de la un profil de salvare la alt profil de salvare.
        /// </summary>
        private bool _shouldJump = false;

        /// <summary>
        /// Ultimul NovaCrumb sters ca rezultat al operatiunii de stergere unui
        /// profil de salvare.
        /// </summary>
        private NovaCrumb _deletedNovaCrumb = null;

        /// <summary>
        /// Obiectul <see cref="System.Windows.Window">Window</see>
        /// care implementeaza fereastra AboutBox.
        /// </summary>
        private Window aboutWindow = null;
        #endregion

        #region Public field

        /// <summary>
        /// Obiectul <see cref="ResourceDictionary">ResourceDictionary</see> care
        /// stocheaza in memorie un ResourceDictionary.
        /// </summary>
        public static ResourceDictionary _resources = null;

        #endregion

        #region Messages identificators
        /// <summary>
        /// Registered message ids, filled in by the constructor from names made of App.OEMID plus a
        /// fixed suffix, so each OEM build gets its own set of names.
        /// </summary>
        private uint WM_LICENSE_CHANGED;
        private uint WM_LICENSE_DEACTIVATED;
        private uint WM_LANGUAGE_CHANGED;
        private uint WM_SEND_TELEMETRY;
        private uint WM_ACTIVATE_OAUTH;
        #endregion

        /// <summary>
        /// Set to true by the New and Copy handlers while they change the preset list;
        /// IsUserInteraction returns false while it is set.
        /// </summary>
        public static bool IsAppLoading = false;

        /// <summary>
        /// Read through GetPredefinedSelectedValue and cleared to an empty string, not null, by
        /// SetEmptyPredefinedSelectedValue.
        /// </summary>
        public static string PredefinedSelectedValue;

        public static string SecondAdditionalInfo;

        public static ControlsManagement controlsManagement;

        public static bool LayoutRefreshed = false;

        public static bool ActionsRefreshed = false;

        #region IAppData Members

        /// <summary>
        /// IAppData members give the shared framework read access to application identity, version,
        /// remote address and the hover info of the page under the mouse.
        /// </summary>
        public string GetOemID()
        {
            return App.OEMID;
        }

        public string GetPredefinedSelectedValue()
        {
            return PredefinedSelectedValue;
        }

        public void SetEmptyPredefinedSelectedValue()
        {
            PredefinedSelectedValue = string.Empty;
        }

        public string GetAppName()
        {
            // Takes the name from the executing assembly, while GetAppVersion takes the version
            // from the entry assembly, so the two can describe different assemblies.
            return Assembly.GetExecutingAssembly().GetName().Name;
        }

        public System.Version GetAppVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version;
        }

        /// <summary>
        /// Reports user interaction only when no programmatic list change is running and the layout
        /// editor's FinishedUpdate also returns true.
        /// </summary>
        public bool IsUserInteraction()
        {
            return (!IsAppLoading) && LayoutEditorControl.FinishedUpdateEvent.FinishedUpdate();
        }

        public string GetRemoteAddress()
        {
            return App.RemoteAddress;
        }

        public string GetProductName()
        {
            return App.ProductName;
        }

        /// <summary>
        /// Runs the lookup synchronously on the window's Dispatcher, so it can be called from
        /// another thread and waits until the UI thread has finished. It returns an empty string
        /// when the selected management tab holds a Border instead of a profile page, or when the
        /// mouse is over neither the Actions page nor the Layout editor of the selected profile
        /// tab.
        /// </summary>
        public string GetAdditionalInfo()
        {
            string additionalInfo = string.Empty;
            this.Dispatcher.Invoke((Action)(() =>
            {
                // Assumes the selected items of both tab controls are TabItems; the as-casts give
                // null for anything else, and the member access then throws.
                if (!((ManagementTabControl.SelectedItem as TabItem).Content is Border))
                {
                    TabControl tabControlProfile = ((ManagementTabControl.SelectedItem as TabItem).Content as ProfileManager.Pages.ProfilePages).ProfileTabControl;
                    // Actions is tested first; the Layout editor is read only when the Actions
                    // test fails.
                    if (((tabControlProfile.SelectedItem as TabItem).Name == "Actions") && ManageProfilePages.ActionsPage.IsMouseOver)
                        additionalInfo = ManageProfilePages.ActionsPage.AdditionalInfo;
                    else if (((tabControlProfile.SelectedItem as TabItem).Name == "Layout") && ManageProfilePages.LayoutEditor.IsMouseOver)
                        additionalInfo = ManageProfilePages.LayoutEditor.AdditionalInfo;
                }
            }));
            return additionalInfo;
        }

        /// <summary>
        /// Follows the same Dispatcher path and tab checks as GetAdditionalInfo, but returns the
        /// SecondaryAdditionalInfo values of the Actions page or Layout editor.
        /// </summary>
        public string GetSecondAdditionalInfo()
        {
            string additionalInfo = string.Empty;
            this.Dispatcher.Invoke((Action)(() =>
            {
                if (!((ManagementTabControl.SelectedItem as TabItem).Content is Border))
                {
                    TabControl tabControlProfile = ((ManagementTabControl.SelectedItem as TabItem).Content as ProfileManager.Pages.ProfilePages).ProfileTabControl;
                    if (((tabControlProfile.SelectedItem as TabItem).Name == "Actions") && ManageProfilePages.ActionsPage.IsMouseOver)
                        additionalInfo = ManageProfilePages.ActionsPage.SecondaryAdditionalInfo;
                    else if (((tabControlProfile.SelectedItem as TabItem).Name == "Layout") && ManageProfilePages.LayoutEditor.IsMouseOver)
                        additionalInfo = ManageProfilePages.LayoutEditor.SecondaryAdditionalInfo;
                }
            }));
            return additionalInfo;
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructorul de implicit al clasei.
        /// </summary>
        public MainWindow()
        {

            // Message ids are registered before InitializeComponent, so they are set even when UI
            // initialization fails and the constructor returns early.
            WM_LICENSE_CHANGED = MessageHelper.RegisterWindowMessage(App.OEMID + "LicenseChanged");
            WM_LANGUAGE_CHANGED = MessageHelper.RegisterWindowMessage(App.OEMID + "LanguageChanged");
            WM_LICENSE_DEACTIVATED = MessageHelper.RegisterWindowMessage(App.OEMID + "LicenseDeactivated");
            WM_SEND_TELEMETRY = MessageHelper.RegisterWindowMessage(App.OEMID + "SendTelemetry");
            WM_ACTIVATE_OAUTH = MessageHelper.RegisterWindowMessage(App.OEMID + "ActivateOAuth");

            try
            {
                InitializeComponent();

                #region Command bindings

                // Class-level binding on Window, so the Help command in any Window instance runs
                // this handler, which raises a Click on this window's HelpMenuItem.
                CommandBinding commandBinding = new CommandBinding(ApplicationCommands.Help);
                commandBinding.Executed += delegate {
                    HelpMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                };
                CommandManager.RegisterClassCommandBinding(typeof(Window), commandBinding);

                #endregion

            }
            catch (Exception ex)
            {
                // On an initialization failure the error is logged with the source file name and
                // line taken from a StackFrame, a modal error box owned by this window is shown,
                // and the constructor returns without restoring the saved window size and
                // position.
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(), "ERROR", "MainWindow: Exception caught - " + ex.Message);
                MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.ERROR, MessageBoxWindow.BoxType.OK);
                messageBox.MessageCaption = App._resources["MainWindowTitle"].ToString();
                messageBox.MessageText = "There was en error initializing Profile Manager's UI components";

                messageBox.Owner = this;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Icon = Icon;
                messageBox.ShowDialog();
                return;
            }

            // When the saved preference is maximized, the stored height, width, top and left are
            // not applied.
            if (App.UserPrefs.Maximized)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                Height = App.UserPrefs.WindowHeight;
                Width = App.UserPrefs.WindowWidth;
                Top = App.UserPrefs.WindowTop;
                Left = App.UserPrefs.WindowLeft;
            }
        }

        /// <summary>
        /// Second initialization step after construction: it creates the view model, makes it the
        /// DataContext and roots the breadcrumb at its NavTree. Each of the New, Copy and Delete
        /// buttons is collapsed when its semantic node is marked Hidden.
        /// </summary>
        public void DelayedInit()
        {
            MainWindowViewModel dc = new MainWindowViewModel();
            this.DataContext = dc;
            breadcrumb.Root = dc.NavTree;

            ContentType newCt = NovaUtil.Instance.GetSemanticNode("management actions/new");
            ContentType copyCt = NovaUtil.Instance.GetSemanticNode("management actions/copy");
            ContentType deleteCt = NovaUtil.Instance.GetSemanticNode("management actions/delete");


            if (newCt.Hidden)
                NewButton.Visibility = Visibility.Collapsed;
            if (copyCt.Hidden)
                CopyButton.Visibility = Visibility.Collapsed;
            if (deleteCt.Hidden)
                DeleteButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        ///  Selects the active profile in the preset list
        /// </summary>
        public void SelectActiveProfile()
        {
            try
            {
                Guid activeGUID = Guid.Empty;
                if (App.ActiveProfile != string.Empty && Guid.TryParse(App.ActiveProfile, out activeGUID))
                {
                    var query = (this.DataContext as MainWindowViewModel).PresetList.Where((p) => { return p.Id == activeGUID; });
                    // When several presets share the Id, the first match in PresetList order is
                    // selected.
                    if (query.Count() > 0)
                    {
                        PresetListBox.SelectedItem = query.ToList()[0];
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                    Path.GetFileName(new StackFrame(true).GetFileName()),
                    new StackFrame(true).GetFileLineNumber(), "ERROR", "SelectActiveProfile: Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Calls DelayedLink on the GuiHandler of each registered view whose TabIndex is above -1;
        /// views at -1 are skipped. An exception ends the loop for the views not yet visited and is
        /// only logged.
        /// </summary>
        public void DelayedLink()
        {
            try
            {
                foreach (NovaView view in NovaUtil.Instance.Views.Values)
                {
                    if (view.TabIndex > -1)
                    {
                        view.GuiHandler.DelayedLink();
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient,
                     Path.GetFileName(new StackFrame(true).GetFileName()),
                     new StackFrame(true).GetFileLineNumber(), "ERROR", "DelayedLink: Error - " + ex.Message);
            }
        }
        #endregion

        #region Visual states
        /// <summary>
        /// Metoda apelata in momentul in care nu se mai lucreaza cu un preset de salvare.
        /// </summary>
        public void StateUnselected()
        {
            NovaStateMachine.Instance.CurrentState.View.GuiHandler.Enable(false);

            NewButton.IsEnabled = true;

            CopyButton.IsEnabled = false;

            DeleteButton.IsEnabled = false;

            SaveButton.IsEnabled = false;
            CancelButton.IsEnabled = false;

            nameFilterBox.IsEnabled = true;
            publicFilterRadioButton.IsEnabled = true;
            privateFilterRadioButton.IsEnabled = true;
            ClearFilterButton.IsEnabled = true;
            ActiveButton.IsEnabled = false;
        }

        /// <summary>
        /// Metoda apelata in cazul selectarii unui preset de salvare daca nu are drepturi de modificare.
        /// </summary>
        public void StateReadOnly()
        {
            NovaStateMachine.Instance.CurrentState.View.GuiHandler.Enable(false);

            NewButton.IsEnabled = true;

            CopyButton.IsEnabled = true;

            DeleteButton.IsEnabled = false;

            SaveButton.IsEnabled = false;
            CancelButton.IsEnabled = false;

            nameFilterBox.IsEnabled = true;
            publicFilterRadioButton.IsEnabled = true;
            privateFilterRadioButton.IsEnabled = true;
            ClearFilterButton.IsEnabled = true;

            // ActiveButton is enabled only when at least one preset is selected; otherwise its
            // previous enabled state is left as it was.
            if (PresetListBox.SelectedItems != null && PresetListBox.SelectedItems.Count > 0)
                EnableActiveButton();
        }

        /// <summary>
        /// Metoda apelata in momentul adaugarii unu nou preset de salvare.
        /// </summary>
        /// <param name="item">Obiectul <see cref="Preset">Preset</see> care reprezinta metadatele profilului nou poentru a fi selectat in lista</param>
        public void StateEditNew(Preset item)
        {
            _addedNew = true;
            if (PresetListBox.Items.Count > 0)
            {
                PresetListBox.SelectedItem = item;
            }

            ScrollUp(item);
            StateEditExisting();
            _changed = false;
        }

        /// <summary>
        /// Metoda apelata in momentul selectarii unui preset de salvare
        /// </summary>
        public void StateSelected()
        {
            NovaStateMachine.Instance.CurrentState.View.GuiHandler.Enable(true);

            NewButton.IsEnabled = true;

            CopyButton.IsEnabled = true;

            DeleteButton.IsEnabled = true;

            SaveButton.IsEnabled = false;
            CancelButton.IsEnabled = false;

            nameFilterBox.IsEnabled = true;
            publicFilterRadioButton.IsEnabled = true;
            privateFilterRadioButton.IsEnabled = true;
            ClearFilterButton.IsEnabled = true;
            
            if(PresetListBox.SelectedItems != null && PresetListBox.SelectedItems.Count > 0)
                EnableActiveButton();
        }

        /// <summary>
        /// Metoda apelata in cazul in care un preset de salvare se editeaza.
        /// </summary>
        public void StateEditExisting()
        {
            NewButton.IsEnabled = false;
            CopyButton.IsEnabled = false;
            DeleteButton.IsEnabled = false;

            SaveButton.IsEnabled = true;
            CancelButton.IsEnabled = true;

            nameFilterBox.IsEnabled = false;
            publicFilterRadioButton.IsEnabled = false;
            privateFilterRadioButton.IsEnabled = false;
            ClearFilterButton.IsEnabled = false;
            ActiveButton.IsEnabled = false;
        }
        #endregion

        /// <summary>
        /// Modifica automat numarul preset-ului pe baza numarului de preset-uri aflate deja in lista si
        /// asigurarea unui nume unic al preset-ului.
        /// </summary>
        /// <param name="preset">Preset-ul nou creat.</param>
        /// <param name="futureName">Numele dorit pentru noul preset in caz ca in system deja exista preset-uri create in system.</param>
        /// <param name="presetList">Lista cu preseturi deja create.</param>
        private void AutoNumberPreset(Preset preset, string futureName, ObservableCollection<Preset> presetList)
        {
            // Saved so the name can be restored when the numbered result is longer than 256
            // characters.
            string oldPresetName = preset.Metadata.Name;
            // Escapes the regex metacharacters that could appear in a preset name so the name is
            // matched literally. The dot is left unescaped, so a dot in
            // futureName still matches any character.
            string regexFutureName = futureName.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").
                                                Replace("+", "\\+").Replace("?", "\\?").
                                                Replace("*", "\\*").Replace("{", "\\{").
                                                Replace("}", "\\}").Replace("[", "\\[").
                                                Replace("]", "\\]").Replace("|", "\\|").
                                                Replace("^", "\\^").Replace("$", "\\$");

            // Collects every existing name that equals futureName exactly or equals futureName
            // followed by a space and a parenthesized number.
            var collection =
                (from p in presetList
                 where Regex.IsMatch(p.Metadata.Name, "^(" + regexFutureName + ")(\\s\\([0-9]+\\))?$")
                 select p.Metadata.Name).ToList();

            // With no such name the preset takes futureName unchanged, with no suffix.
            if (collection.Count() == 0)
            {
                preset.Metadata.Name = futureName;
            }
            else
            {
                List<int> variantCounts = new List<int>();
                foreach (string name in collection)
                {
                    // Splitting "Profile (2)" on both parentheses gives "Profile ", "2" and an
                    // empty string, so the number is the last term but one and the last term must
                    // be empty. A bare "Profile" gives one term and adds no number.
                    string[] terms = name.Split('(', ')');
                    int variant;
                    int nrOfTerms = terms.Count();

                    if (nrOfTerms > 2 && int.TryParse(terms[nrOfTerms - 2], out variant) && terms[nrOfTerms - 1] == string.Empty)
                    {
                        variantCounts.Add(variant);
                    }
                }
                // Takes the smallest number from 2 upward that is not already in use. For example,
                // with "Profile", "Profile (2)" and "Profile (4)" present, the numbers in use are
                // 2 and 4, so the result is "Profile (3)". With only "Profile" present, the result
                // is "Profile (2)".
                for (int i = 2; i < int.MaxValue; i++)
                {
                    if (!variantCounts.Contains(i))
                    {
                        preset.Metadata.Name = futureName + " (" + i.ToString() + ")";
                        break;
                    }
                }
            }

            // A name longer than 256 characters is dropped and the preset keeps the name it had
            // before this call, even if that name is already in use.
            if (preset.Metadata.Name.Length > 256)
            {
                preset.Metadata.Name = oldPresetName;    
            }
        }

        /// <summary>
        /// Metoda apelata in momentul apasarii butonului New.
        /// </summary>
        /// <param name="sender">Obiectul <see cref="Button">Button</see> ce a initiat operatiunea de
        /// adaugare profil de salvare.</param>
        /// <param name="e">Argumentele evenimentului <see cref="RoutedEventArgs">RoutedEventArgs</see>.</param>
        private void NewButton_Click(object sender, RoutedEventArgs e)
        {
            // IsAppLoading makes IsUserInteraction report false while the preset is created, and
            // ApplyFilters is switched off during the addition and on again afterwards.
            IsAppLoading = true;
            ApplyFilters = false;
            CreateNewPresetByComponent(NovaStateMachine.Instance.CurrentState.Component);
            ApplyFilters = true;
            IsAppLoading = false;
        }

        /// <summary>
        /// Metoda apelata in momentul creeri unui preset nou pentru componenta curenta pornind de la valorile default
        /// </summary>
        /// <param name="component">Componenta pentru care se va crea noul preset</param>
        public void CreateNewPresetByComponent(Guid component)
        {
            // fail safe to generate unique new preset name
            Preset newPreset = NovaUtil.CreateNewDefaultBasedPreset(component);
            // New presets start private. The preset is only added to the in-memory list and put
            // into edit state here; unlike Copy, it is not saved at this point.
            newPreset.IsPrivate = true;
            MainWindowViewModel dc = this.DataContext as MainWindowViewModel;
            // Outside vendor mode, a default name that is a key in the resource dictionary is
            // replaced by its localized text before numbering. The description is resolved the
            // same way.
            if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Name))
            {
                AutoNumberPreset(newPreset, App._resources[newPreset.Metadata.Name].ToString(), dc.PresetList);
            }
            else
            {
                AutoNumberPreset(newPreset, newPreset.Metadata.Name, dc.PresetList);
            }


            if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Description))
                newPreset.Metadata.Description = App._resources[newPreset.Metadata.Description].ToString();
            dc.PresetList.Add(newPreset);

            StateEditNew(newPreset);
        }

        /// <summary>
        /// Follows the same steps as CreateNewPresetByComponent, and also returns the created
        /// preset to the caller.
        /// </summary>
        public Preset CreateNewPresetByComponentTest(Guid component)
        {
            // fail safe to generate unique new preset name
            Preset newPreset = NovaUtil.CreateNewDefaultBasedPreset(component);
            newPreset.IsPrivate = true;
            MainWindowViewModel dc = this.DataContext as MainWindowViewModel;
            if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Name))
            {
                AutoNumberPreset(newPreset, App._resources[newPreset.Metadata.Name].ToString(), dc.PresetList);
            }
            else
            {
                AutoNumberPreset(newPreset, newPreset.Metadata.Name, dc.PresetList);
            }


            if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Description))
                newPreset.Metadata.Description = App._resources[newPreset.Metadata.Description].ToString();
            dc.PresetList.Add(newPreset);

            StateEditNew(newPreset);

            return newPreset;
        }

        /// <summary>
        /// Metoda apelata in momentul apasarii butonului Copy.
        /// </summary>
        /// <param name="sender">Obiectul <see cref="Button">Button</see> ce a initiat operatiunea de
        /// adaugare profil de salvare.</param>
        /// <param name="e">Argumentele evenimentului <see cref="RoutedEventArgs">RoutedEventArgs</see>.</param>
        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless a preset is selected. The copy is loaded from the selected
            // preset's Id and named from its localized or raw name plus " - Copy", then numbered
            // against the current list.
            IsAppLoading = true;
            if (PresetListBox.SelectedItems.Count > 0)
            {
                Preset preset = PresetListBox.SelectedItem as Preset;
                Preset newTempPreset = NovaUtil.Instance.LoadPreset(preset.Id, true, true);
                if (!App.VendorMode && App._resources.Contains(newTempPreset.Metadata.Name))
                {
                    AutoNumberPreset(newTempPreset, App._resources[newTempPreset.Metadata.Name].ToString() + " - Copy", (this.DataContext as MainWindowViewModel).PresetList);
                }
                else
                {
                    AutoNumberPreset(newTempPreset, newTempPreset.Metadata.Name + " - Copy", (this.DataContext as MainWindowViewModel).PresetList);
                }

                // The original's privacy is copied only in admin mode; otherwise the copy keeps
                // the IsPrivate value returned by LoadPreset.
                if (NovaUtil.Instance.AdminMode)
                {
                    newTempPreset.IsPrivate = preset.IsPrivate;
                }
                if (!App.VendorMode && App._resources.Contains(newTempPreset.Metadata.Description))
                    newTempPreset.Metadata.Description = App._resources[newTempPreset.Metadata.Description].ToString();
                // The copy is saved at once, the list is refreshed with the copy, and a save
                // message is broadcast, so no edit state or Cancel applies to a copy.
                NovaUtil.Instance.SavePreset(newTempPreset, true);
                RefreshPresetList(newTempPreset);
                NovaUtil.Instance.BroadcastSaveMessage();
            }
            IsAppLoading = false;
        }

    }
}
