/*
 * Runs the activation window's licence jobs and the buttons and links of its pages, with the
 * ActivationViewModel in DataContext as the shared state. Online activation can start from
 * activation.ini (TryActivateLicense), from the licence already installed (TryReactivateAppOnline)
 * or from the pages (ActivateButton_Click). Each of these creates the service clients and asks
 * GetActivationServiceResponse, and every response it gets goes to ActivateApp. ActivateApp
 * accepts a response only when it is signed, writes the OEM's .act file, recomputes the state with
 * CheckState and tells the running programs through BroadcastLicenseMessage. ShowResult reports
 * every outcome, and SilentRun, ShowError, IsVisible, closed and reportWhenHidden decide whether
 * the result is a page, a message box, a shown window or just the ToBeClosed mark. SetPage shows
 * exactly one of the window's eight grids at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CryptUtil;
using CustomControls;
using DeactivationClientLibrary;
using Ops;
using ServiceClient;
using ServiceClient.WAFService;
using Telemetry;

namespace ActivationClientLibrary
{
    /// <summary>
    /// The window's jobs: the trial, online activation, reactivation and deactivation (answered by
    /// the activation web service), loading an activation response, and the pages' buttons and
    /// links (OnInitialized wires them).
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        /// <summary>When the window is not shown, a result is reported in a message box unless this is off.</summary>
        private bool reportWhenHidden = true;

        #region Jobs the programs start

        public void ShowFirstPage()
        {
            SetPage(StateGrid);
        }

        /// <summary>Copies the licence the installation brought (e.g. a Lite edition's trial licence) into the OEM's folder.</summary>
        public void TryCopyLiteTrial()
        {
            // TryCopyLicFile needs the product name, which only LoadCTMData fills in, so it is
            // loaded once when it is still empty.
            if (string.IsNullOrEmpty(ProductName))
                LoadCTMData();
            // DataContext must hold an ActivationViewModel; with anything else the as cast gives
            // null and reading Oem throws.
            UtilOps.TryCopyLicFile(ProductName, (DataContext as ActivationViewModel).Oem);
        }

        /// <summary>
        /// Activates online, without asking, the product key the installation left in activation.ini
        /// ([Activation] Key, Quantity, registration; [Proxy] the proxy). The file goes once the
        /// activation succeeded.
        /// </summary>
        public void TryActivateLicense()
        {
            if (string.IsNullOrEmpty(ProductName))
                LoadCTMData();
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // The file name is appended with no separator, so OemFolder has to end with one.
            string iniPath = OemFolder + ActivationCodes.INI_FILE_NAME;
            // With no activation.ini there is nothing to activate, and the method returns without
            // showing anything.
            if (!File.Exists(iniPath))
                return;
            // Passing true makes the parser read the settings the installation wrote.
            IniParser ini = new IniParser(iniPath, true);
            string tag = ActivationCodes.INI_ACTIVATION_TAG;
            // GetSetting gives null for a missing key, and the ProductKey setter turns that into
            // an empty string, so a missing key is caught by the IsNullOrEmpty check below.
            avm.ProductKey = ini.GetSetting(tag, ActivationCodes.INI_PRODUCT_KEY);
            int quantity;
            // A missing or non-numeric Quantity leaves the view model's value unchanged (1 unless
            // something set it).
            if (int.TryParse(ini.GetSetting(tag, ActivationCodes.INI_QUANTITY), out quantity))
                avm.Quantity = quantity;
            // Missing registration values arrive as null and are stored as empty strings by the
            // setters.
            avm.FirstName = ini.GetSetting(tag, ActivationCodes.INI_FIRST_NAME);
            avm.LastName = ini.GetSetting(tag, ActivationCodes.INI_LAST_NAME);
            avm.Email = ini.GetSetting(tag, ActivationCodes.INI_EMAIL);
            avm.Company = ini.GetSetting(tag, ActivationCodes.INI_COMPANY);
            avm.Comments = ini.GetSetting(tag, ActivationCodes.INI_COMMENTS);
            // The key is checked only after the registration fields were copied, so those fields
            // stay filled even when no activation follows.
            if (string.IsNullOrEmpty(avm.ProductKey))
                return;

            // The clients must exist before SetProxy and GetActivationServiceResponse use them.
            CreateActivationClients();
            // Only the exact value 1 turns the proxy on; any other value, or none, leaves the
            // clients as CreateActivationClients made them.
            if (ini.GetSetting(ActivationCodes.INI_PROXY_TAG, ActivationCodes.INI_USE_PROXY) == "1")
            {
                int port;
                // A port that does not parse stays 0.
                int.TryParse(ini.GetSetting(ActivationCodes.INI_PROXY_TAG, ActivationCodes.INI_PORT), out port);
                ProxyData proxyData = new ProxyData
                {
                    UseProxy = true,
                    Server = ini.GetSetting(ActivationCodes.INI_PROXY_TAG, ActivationCodes.INI_SERVER),
                    Port = port,
                    RequireAuthentication = ini.GetSetting(ActivationCodes.INI_PROXY_TAG, ActivationCodes.INI_USE_AUTH) == "1",
                    Username = ini.GetSetting(ActivationCodes.INI_PROXY_TAG, ActivationCodes.INI_USERNAME),
                    Password = ini.GetSetting(ActivationCodes.INI_PROXY_TAG, ActivationCodes.INI_PASSWORD)
                };
                // Both clients get the proxy, but unlike ProxySettingsButton_Click it is not
                // stored with Client.SetProxySettings, so it holds only for this run.
                SetProxy(activationClient, proxyData);
                SetProxy(httpActivationClient, proxyData);
            }
            // The flag is raised only around this one request and lowered as soon as it returns.
            OnlineAutoActivation = true;
            string response = GetActivationServiceResponse(UtilOps.GetHardwareId(), UtilOps.GetSystemDescription(), UtilOps.GetProductVersion());
            OnlineAutoActivation = false;
            // The ini file is deleted only after ActivateApp accepted the response, so a refused
            // or failed attempt finds the same file on the next call.
            if (response != null && ActivateApp(response, false))
                DeleteFile(iniPath);
        }

        /// <summary>
        /// Renews the activation of the installed product key online. The result page (or box) is
        /// shown when showResult is set; a silent run shows only an error, and only with /showError,
        /// by showing the window (ErrorReactivation); otherwise it marks the window ToBeClosed.
        /// </summary>
        public void TryReactivateAppOnline(bool showResult, bool silent)
        {
            if (string.IsNullOrEmpty(ProductName))
                LoadCTMData();
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // Both flags are cleared first so an earlier run's outcome cannot carry into this one.
            ErrorReactivation = ToBeClosed = false;
            // When a key of that type is found for the OEM it replaces ProductKey; otherwise the
            // key already in the view model is sent.
            string key = UtilOps.GetKey(avm.Oem, "KLK", FileType.License);
            if (!string.IsNullOrEmpty(key))
                avm.ProductKey = key;
            // RetryOnlineButton_Click reads this flag to repeat a reactivation rather than a first
            // activation; OnlineButton_Click clears it again.
            Reactivation = true;
            CreateActivationClients();
            // Cleared so that after the request it tells whether a connection error was shown
            // during this request.
            shownMessage = false;
            string response = GetActivationServiceResponse(UtilOps.GetHardwareId(), UtilOps.GetSystemDescription(), UtilOps.GetProductVersion());
            if (response == null)
            {
                // The connection failed: ShowConnectionError has turned to the offline activation page.
                if (silent && ShowError && shownMessage && !IsVisible && !closed)
                {
                    // Only a silent run with /showError whose connection error was shown, while
                    // the window is hidden and not closed, opens the window; any other silent
                    // failure just marks it ToBeClosed, and an interactive run leaves both flags
                    // false.
                    ErrorReactivation = true;
                    Show();
                }
                else
                    ToBeClosed = silent;
                return;
            }
            // The time of this attempt is stored encrypted as a UTC file time before the response
            // is checked, so a refused renewal also updates it.
            UtilOps.AddRegistryInfo("Activation", NovaCryptUtil.EncryptString(DateTime.UtcNow.ToFileTimeUtc().ToString(), NovaCryptUtil.FILE_ENCRYPTION_PASSWORD));
            // showResult holds only for this ActivateApp call and is restored afterwards. For
            // example, with (false, false) on a hidden window the result page is still set, but no
            // message box appears.
            reportWhenHidden = showResult;
            ActivateApp(response, false);
            reportWhenHidden = true;
        }

        /// <summary>
        /// Acts on an activation response (online, or the file loaded on the offline page): a refusal
        /// is recorded in activation.desc and shown; an accepted one is written as the OEM's
        /// activation file only when it is signed with the maker's key.
        /// </summary>
        public bool ActivateApp(string response, bool manual)
        {
            if (string.IsNullOrEmpty(ProductName))
                LoadCTMData();
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // Besides the code, ReadActivationResponse sets ActivationFile and
            // ActivationSignature, which the signature check and the write below use.
            int code = avm.ReadActivationResponse(response);
            if (code != (int)ActivationResponses.SUCCESS)
            {
                // -1 means the text was no activation response at all; any other code is shown
                // with its enum name and number, e.g. a refusal code 3 fills both placeholders
                // from 3.
                string message = code < 0 ? _resources["InvalidActivationFileMessage"].ToString()
                    : string.Format(_resources["ActivationRefused"].ToString(), (ActivationResponses)code, code);
                // Only positive codes are recorded, and only when the OEM folder exists, so -1
                // never reaches activation.desc.
                if (code > 0 && Directory.Exists(OemFolder))
                    SaveRegDescription(code.ToString(), ((ActivationResponses)code).ToString());
                ShowResult(message, false);
                return false;
            }
            // Code 0 alone is not enough: a response without File or Signature, or one whose
            // signature does not match the built-in key, is reported as an invalid file.
            if (!avm.ActivationFileVerifies())
            {
                ShowResult(_resources["InvalidActivationFileMessage"].ToString(), false);
                return false;
            }
            // The file is named after the OEM with .act, holds two UTF-16 lines (the file, then
            // its signature), and is the same name that DeactivateButton_Click deletes and
            // ShowResult checks.
            File.WriteAllLines(OemFolder + avm.Oem + ".act", new[] { avm.ActivationFile, avm.ActivationSignature }, Encoding.Unicode);
            // manual is set for a response loaded on the offline page; only then is the
            // reactivation start date removed.
            if (manual)
                Client.DeleteReactivationStartDate(avm.Oem);
            UtilOps.UpdateZipLicFile(avm.Oem, true);
            // The state is recomputed and the other programs are told before the success is shown,
            // so the state page already reflects the new activation.
            CheckState(true);
            BroadcastLicenseMessage(WM_LICENSE_CHANGED);
            ShowResult(_resources["ActivationDone"].ToString(), true);
            return true;
        }

        /// <summary>Releases this computer's activation online; on success the licence and activation files go.</summary>
        public void DeactivateButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ProductName))
                LoadCTMData();
            ActivationViewModel avm = DataContext as ActivationViewModel;
            CreateActivationClients();
            string response;
            try
            {
                // The sticker code comes from the activation file; the HTTP client is tried only
                // when the first one returned null and the user ticked the HTTP option.
                string stickerCode = UtilOps.GetKey(avm.Oem, ActivationKeyType.StickerCode, FileType.ACT);
                response = activationClient.Deactivate(stickerCode, avm.Oem, UtilOps.GetHardwareId());
                if (response == null && avm.UseHttpConnection)
                    response = httpActivationClient.Deactivate(stickerCode, avm.Oem, UtilOps.GetHardwareId());
            }
            catch (Exception ex)
            {
                // An exception from either client is reported as a connection failure, and the
                // licence files stay untouched.
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "DeactivateButton_Click: " + ex.Message);
                ShowResult(string.Format(_resources["ConnectionFailed"].ToString(), ex.Message), false);
                return;
            }
            // A null response (neither client answered) reads as -1 and is reported as a refusal
            // with that code.
            int code = avm.ReadActivationResponse(response);
            if (code != (int)ActivationResponses.SUCCESS)
            {
                ShowResult(string.Format(_resources["DeactivationRefused"].ToString(), (ActivationResponses)code, code), false);
                return;
            }
            // Both the activation file and the licence file are removed, then the zipped licence
            // data and the state are refreshed.
            DeleteFile(OemFolder + avm.Oem + ".act");
            DeleteFile(OemFolder + avm.Oem + ".lic");
            UtilOps.UpdateZipLicFile(avm.Oem, true);
            CheckState(true);
            BroadcastLicenseMessage(WM_LICENSE_DEACTIVATED);
            ShowResult(_resources["DeactivationDone"].ToString(), true);
        }

        #endregion

        #region Pages

        private void SetPage(UIElement page)
        {
            // Every page must be in this array; a page left out would never be hidden, and an
            // unlisted page passed in leaves all eight collapsed.
            foreach (UIElement grid in new UIElement[] { StateGrid, TrialGrid, OnlineActivationGrid1, OnlineActivationGrid2, OnlineActivationGrid3, ResultGrid, ManualActivationGrid2, ManualActivationGrid3 })
                grid.Visibility = grid == page ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The result page. A window not shown yet reports it in a message box; a silent run shows
        /// only an error, and only with /showError (the window then opens on this page).
        /// </summary>
        private void ShowResult(string message, bool success)
        {
            // error keeps the last failure's message and is emptied by a success.
            error = success ? string.Empty : message;
            ResultTextBlock.Text = message;
            SetVisible(RestartApplicationsButton, success);
            SetVisible(ActionButton, !success);
            // Deactivation is offered only after a failure and only while an activation file
            // exists.
            SetVisible(ActionDeactivateButton, !success && File.Exists(OemFolder + (DataContext as ActivationViewModel).Oem + ".act"));
            SetVisible(ActionOnlineActivationButton, !success);
            SetPage(ResultGrid);
            // A visible window already shows the result page, and a closed one must not be
            // reopened.
            if (IsVisible || closed)
                return;
            if (SilentRun)
            {
                // In a silent run the window opens only for an error with /showError; a success,
                // or an error without it, just marks the window to be closed.
                if (ShowError && !success)
                {
                    ErrorReactivation = true;
                    Show();
                }
                else
                    ToBeClosed = true;
            }
            else if (reportWhenHidden)
                ShowMessage(message, success ? MessageBoxWindow.MessageType.Information : MessageBoxWindow.MessageType.Error);
        }

        #endregion

        #region State page

        private void Window_Closed(object sender, EventArgs e)
        {
            // ShowResult and TryReactivateAppOnline read this flag so that a closed window is
            // never shown again.
            closed = true;
            announcements?.SaveShownAnnouncements();
            singleClient?.releaseMutex();
        }

        /// <summary>The licence text can be selected and copied, not changed.</summary>
        private void LicenseInfoTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+C and Ctrl+A pass; the range PageUp to Down covers the paging, Home, End and
            // arrow keys.
            bool copy = Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.C || e.Key == Key.A);
            bool move = e.Key >= Key.PageUp && e.Key <= Key.Down;
            // Every other key, including typing, Delete and Ctrl+V, is marked handled and never
            // reaches the box.
            e.Handled = !copy && !move;
        }

        /// <summary>Opens the trial page; in the Lite (magazine) states the button asks for a key instead.</summary>
        public void TrialButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // In the two magazine states the trial button opens the buy page instead of the trial
            // page.
            if (avm.State == States.UnlicensedMagazine || avm.State == States.MagazineWithOtherActiveTrial)
            {
                OpenLink("BuyNowLink");
                return;
            }
            TrialQuantityTextBox.Text = avm.Quantity.ToString();
            SetPage(TrialGrid);
        }

        private void OnlineButton_Click(object sender, RoutedEventArgs e)
        {
            Reactivation = false;
            SetPage(OnlineActivationGrid1);
            KeyBox.Focus();
        }

        private void ReactivateButton_Click(object sender, RoutedEventArgs e)
        {
            TryReactivateAppOnline(true, false);
        }

        private void AlreadyHaveActivationFileLink_Click(object sender, RoutedEventArgs e)
        {
            SetPage(ManualActivationGrid3);
        }

        private void BuyNowButton_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("BuyNowLink");
        }

        /// <summary>Opens the system's list of installed programs, where the product is removed.</summary>
        private void UninstallButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("appwiz.cpl");
            }
            catch (Exception ex)
            {
                Utils.WriteLog(LogMonitor.LogModules, LogMonitor.ModuleID, LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "UninstallButton_Click: " + ex.Message);
            }
        }

        private void SalesSupportHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("ContactLink");
        }

        private void AddExtraLicenses_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("AddExtraLicencesLink");
        }

        private void UpgradeLicencesLink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("UpgradeLicencesLink");
        }

        private void BuyMoreLicencesLink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("BuyMoreLicencesLink");
        }

        private void RegisterOnlineLink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("RegisterOnlineLink");
        }

        private void ViewLicenseAgreementLink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("LicenseAgreementLink");
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Trial page

        private void FeaturesMatrixHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp((int)HelpConstants.features_matrix);
        }

        private void LicenseTypesLink_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp((int)HelpConstants.license_types);
        }

        private void ComputerFloatingRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // Whichever of the three buttons is checked sets the edition; with none checked the
            // edition keeps its value.
            if (ComputerFloatingRadioButton.IsChecked == true)
                avm.LicenseEdition = LicenseEdition.ComputerFloating;
            else if (UserFixedRadioButton.IsChecked == true)
                avm.LicenseEdition = LicenseEdition.UserFixed;
            else if (UserFloatingRadioButton.IsChecked == true)
                avm.LicenseEdition = LicenseEdition.UserFloating;
        }

        /// <summary>The trial and server quantity boxes: the number typed is the quantity asked for.</summary>
        private void QtyBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            int quantity;
            // Text that is not a number, or is negative, is ignored and the previous quantity
            // stays; 0 is accepted. For example, typing 12 in the server box sets both Quantity
            // and SelectedServerQuantity to 12.
            if (int.TryParse((sender as System.Windows.Controls.TextBox).Text, out quantity) && quantity >= 0)
            {
                avm.Quantity = quantity;
                if (sender == ServerLicenseQuantityTextBlock)
                    avm.SelectedServerQuantity = quantity;
            }
        }

        /// <summary>Starts the trial in the WAF service (its trial data sets the trial's end), with the quantity chosen.</summary>
        private void StartTrialButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // -1 from TryAddTrialData means the trial data could not be written; then only an
            // error is shown and the quantity is not set.
            if (Client.TryAddTrialData(avm.Oem, ProductName) == -1)
            {
                ShowMessage(_resources["FileErrorMessage"].ToString(), MessageBoxWindow.MessageType.Error);
                return;
            }
            // The quantity is stored after the trial data exists, then the state and the running
            // programs are refreshed.
            Client.SetTrialQuantity(avm.Oem, avm.Quantity);
            CheckState(true);
            BroadcastLicenseMessage(WM_LICENSE_REFRESH);
            ShowFirstPage();
        }

        #endregion

        #region Online activation pages

        private void OnlineActivationBackButton1_Click(object sender, RoutedEventArgs e)
        {
            ShowFirstPage();
        }

        private void KeyBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // Trimming on leaving the box keeps pasted spaces out of the key that is sent.
            avm.ProductKey = avm.ProductKey.Trim();
        }

        /// <summary>The "activate offline" links: the activation request page.</summary>
        private void ActivationHyperlink_Click(object sender, RoutedEventArgs e)
        {
            SetPage(ManualActivationGrid2);
        }

        private void OnlineActivationNextButton1_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            // A key of only spaces is refused here as well.
            if (string.IsNullOrWhiteSpace(avm.ProductKey))
            {
                ShowMessage(_resources["NoProductKey"].ToString(), MessageBoxWindow.MessageType.Warning);
                return;
            }
            // The server quantity box starts from the quantity already chosen.
            ServerLicenseQuantityTextBlock.Text = avm.Quantity.ToString();
            SetPage(OnlineActivationGrid2);
        }

        private void ManageLicensesOnline_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("ManageLicensesLink");
        }

        private void LicenseFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ReadLicenseFilePath(true);
        }

        private void OnlineActivationBackButton2_Click(object sender, RoutedEventArgs e)
        {
            SetPage(OnlineActivationGrid1);
        }

        private void OnlineActivationNextButton2_Click(object sender, RoutedEventArgs e)
        {
            SetPage(OnlineActivationGrid3);
        }

        private void PrivacyPolicyHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("PrivacyPolicyLink");
        }

        private void OnlineActivationBackButton3_Click(object sender, RoutedEventArgs e)
        {
            SetPage(OnlineActivationGrid2);
        }

        /// <summary>Sends the product key, quantity and registration to the activation web service and acts on its answer.</summary>
        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            CreateActivationClients();
            // Marks this request as one the user started, not an automatic one.
            OnlineAutoActivation = false;
            shownMessage = false;
            string response = GetActivationServiceResponse(UtilOps.GetHardwareId(), UtilOps.GetSystemDescription(), UtilOps.GetProductVersion());
            // A null response means the connection failed and the connection error has already
            // been handled, so nothing more happens here.
            if (response != null)
                ActivateApp(response, false);
        }

        #endregion

        #region Offline activation and result pages

        private void RetryOnlineButton_Click(object sender, RoutedEventArgs e)
        {
            // The Reactivation flag set by the last online job decides which request is repeated.
            if (Reactivation)
                TryReactivateAppOnline(true, false);
            else
                ActivateButton_Click(sender, e);
        }

        private void UseHTTPConnectionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ActivationViewModel).UseHttpConnection = UseHTTPConnectionCheckBox.IsChecked == true;
        }

        /// <summary>Edits the proxy the activation web service is reached through; the WAF service keeps it.</summary>
        private void ProxySettingsButton_Click(object sender, RoutedEventArgs e)
        {
            ActivationViewModel avm = DataContext as ActivationViewModel;
            CreateActivationClients();
            // When no proxy is saved, an empty ProxyData fills the dialog with its defaults.
            ProxyData saved = Client.GetProxySettings(avm.Oem) ?? new ProxyData();
            ProxySettingsViewModel proxyViewModel = new ProxySettingsViewModel
            {
                UseProxy = saved.UseProxy,
                Server = saved.Server ?? string.Empty,
                Port = saved.Port,
                RequireAuthentication = saved.RequireAuthentication,
                Username = saved.Username ?? string.Empty,
                Pass = saved.Password ?? string.Empty
            };
            ProxySettings dialog = new ProxySettings(this, avm) { DataContext = proxyViewModel, Owner = this, Icon = Icon };
            // The password box is filled by hand, since its Password is not bound to the view
            // model.
            dialog.PasswordTextBox.Password = proxyViewModel.Pass;
            // A cancelled dialog changes neither the stored proxy nor the clients.
            if (dialog.ShowDialog() != true)
                return;
            ProxyData proxyData = new ProxyData
            {
                UseProxy = proxyViewModel.UseProxy,
                Server = proxyViewModel.Server,
                Port = proxyViewModel.Port,
                RequireAuthentication = proxyViewModel.RequireAuthentication,
                Username = proxyViewModel.Username,
                Password = proxyViewModel.Pass
            };
            // The proxy is stored for the OEM and applied to both clients at once, so the next
            // request already uses it.
            Client.SetProxySettings(avm.Oem, proxyData);
            SetProxy(activationClient, proxyData);
            SetProxy(httpActivationClient, proxyData);
        }

        /// <summary>The link of the request page: the maker's offline activation page.</summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenLink("ManualActivationLink");
        }

        private void BackButton5_Click(object sender, RoutedEventArgs e)
        {
            SetPage(OnlineActivationGrid1);
        }

        private void BackButton6_Click(object sender, RoutedEventArgs e)
        {
            SetPage(ManualActivationGrid2);
        }

        /// <summary>The result page's action: activate offline instead.</summary>
        private void ErrorButton_Click(object sender, RoutedEventArgs e)
        {
            SetPage(ManualActivationGrid2);
        }

        private void ChangeProductKeyButton_Click(object sender, RoutedEventArgs e)
        {
            SetPage(OnlineActivationGrid1);
        }

        /// <summary>Tells the suite's running programs to read the licence again, then closes.</summary>
        private void RestartApplicationsButton_Click(object sender, RoutedEventArgs e)
        {
            // The running programs are told to reload the licence before the window closes.
            BroadcastLicenseMessage(WM_LICENSE_REFRESH);
            Close();
        }

        private void MoreInformationLink_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp((int)HelpConstants.online_activation);
        }

        #endregion
    }
}
