/*
 * Lets the user edit proxy settings for the activation web service and test them with a
 * GetActivationInfo call. The window's DataContext is a ProxySettingsViewModel, and Save accepts
 * it by setting DialogResult to true. The connection test uses the parent MainWindow's service
 * clients and creates them if they are missing. It tries the main client first, then the HTTP
 * client when UseHttpConnection is set. When a proxy is configured and both fail, it retries
 * without the proxy, so the message can say whether a direct connection works. The outcome in
 * responseType, response and error is turned into a localized message.
 */
using System;
using System.Windows;
using CustomControls;
using Ops;
using ServiceClient;
using ServiceClient.ActivationWebService;
using ServiceClient.WAFService;
using System.Diagnostics;
using System.IO;

namespace ActivationClientLibrary
{
    public partial class ProxySettings : Window
    {
        /// <summary>
        /// Owns the shared activationClient and httpActivationClient and the SetProxy helper that
        /// the connection test uses.
        /// </summary>
        private MainWindow parentWindow;
        /// <summary>
        /// Message of the last exception caught during a connection attempt; it is inserted into
        /// the failure messages.
        /// </summary>
        private string error = string.Empty;
        private ActivationViewModel activationViewModel;
        /// <summary>
        /// Result of the last CheckConnection run; it selects which resource message is shown.
        /// </summary>
        ResponseType responseType;
        /// <summary>
        /// Last GetActivationInfo result, or null when every attempt failed or threw.
        /// </summary>
        public string response;
        public ProxySettings(MainWindow parentWindow, ActivationViewModel activationViewModel)
        {
            InitializeComponent();

            // The title, text and link are filled from resources and the view model, because the
            // XAML text holds a placeholder for the product name.
            Title = MainWindow._resources["ProxySettingsButton"].ToString();
            this.parentWindow = parentWindow;
            this.activationViewModel = activationViewModel;
            ConnectionMessageStart.Text = string.Format(ConnectionMessageStart.Text, MainWindow.ProductName);
            HyperlinkH.NavigateUri = new Uri(activationViewModel.WebServiceURL);
            HyperlinkTextBlock.Text = activationViewModel.WebServiceURL;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            ProxySettingsViewModel vm = DataContext as ProxySettingsViewModel;
            // A proxy with no server is rejected with a warning, and the window stays open; the
            // port and credentials are not checked here.
            if (vm.UseProxy && string.IsNullOrEmpty(vm.Server))
            {
                MessageBoxWindow mb = new MessageBoxWindow(MessageBoxWindow.MessageType.warning, MessageBoxWindow.BoxType.Ok);
                mb.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), MainWindow.ProductName, MainWindow.MajorVersion); ;
                mb.MessageText = MainWindow._resources["EmptyServerPassword"].ToString();
                mb.Owner = this;
                mb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                mb.Icon = this.Icon;
                mb.ShowDialog();
            }
            else
            {
                // Setting DialogResult to true ends ShowDialog for the caller, which can then read
                // the edited DataContext.
                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>A PasswordBox can't be bound, so its text is copied to the view model as it is typed.</summary>
        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ProxySettingsViewModel).Pass = PasswordTextBox.Password;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void TestConnection_Click(object sender, RoutedEventArgs e)
        {
            CheckConnection(true);
        }

        private void CheckConnection(bool showResult)
        {
            response = null;
            // The clients are created together, so a null activationClient means the HTTP client
            // is also replaced.
            if (parentWindow.activationClient == null)
            {
                parentWindow.activationClient = new ActivationAPIService();
                parentWindow.httpActivationClient = new ServiceClient.HttpActivationWebService.ActivationAPIService();
            }
            ProxySettingsViewModel vm = DataContext as ProxySettingsViewModel;
            string hardwareId = UtilOps.GetHardwareId();
            // The view model's install id is used when present; otherwise one comes from
            // UtilOps.GetInstallationUniqueGuid(false).
            string installId = string.IsNullOrEmpty(activationViewModel.InstallId) ? UtilOps.GetInstallationUniqueGuid(false) : activationViewModel.InstallId;
            // Without a proxy, the main client is tried, then the HTTP client if enabled; the
            // result is Success or NoProxyUnSuccessfulSetConnection.
            if (!vm.UseProxy)
            {
                parentWindow.activationClient.Proxy = null;
                try
                {
                    response = parentWindow.activationClient.GetActivationInfo(activationViewModel.ProductKey, activationViewModel.Oem, hardwareId, installId);
                }
                catch (Exception e)
                {
                    response = null;
                    error = e.Message;
                }
                if (response == null && activationViewModel.UseHttpConnection)
                {
                    parentWindow.httpActivationClient.Proxy = null;
                    try
                    {
                        response = parentWindow.httpActivationClient.GetActivationInfo(activationViewModel.ProductKey, activationViewModel.Oem, hardwareId, installId);
                    }
                    catch (Exception e)
                    {
                        response = null;
                        error = e.Message;
                    }
                }
                responseType = response != null ? ResponseType.Success : ResponseType.NoProxyUnSuccessfulSetConnection;
            }
            else
            {
                // The view model's values are copied into ProxyData for SetProxy; Pass is current
                // because the PasswordChanged handler keeps it updated.
                ProxyData proxyData = new ProxyData();
                proxyData.Server = vm.Server;
                proxyData.Port = vm.Port;
                proxyData.RequireAuthentication = vm.RequireAuthentication;
                proxyData.Password = vm.Pass;
                proxyData.UseProxy = vm.UseProxy;
                proxyData.Username = vm.Username;

                parentWindow.SetProxy(parentWindow.activationClient, proxyData);
                try
                {
                    response = parentWindow.activationClient.GetActivationInfo(activationViewModel.ProductKey, activationViewModel.Oem, hardwareId, installId);
                    // Success is set before the null check, so a null result without an exception
                    // still reaches the direct retry below, which overwrites it.
                    responseType = ResponseType.Success;
                }
                catch (Exception exx)
                {
                    response = null;
                    error = exx.Message;
                }
                if (response == null && activationViewModel.UseHttpConnection)
                {
                    parentWindow.SetProxy(parentWindow.httpActivationClient, proxyData);
                    try
                    {
                        response = parentWindow.httpActivationClient.GetActivationInfo(activationViewModel.ProductKey, activationViewModel.Oem, hardwareId, installId);
                        responseType = ResponseType.Success;
                    }
                    catch (Exception ex)
                    {
                        response = null;
                        error = ex.Message;
                    }
                }
                // Every proxied attempt failed, so the connection is retried without a proxy.
                // Because vm.UseProxy is true in this branch, each failure here yields
                // NoProxyUnSuccessfulCheckConnection.
                if (response == null)
                {
                    // This clears the proxy on the parent window's shared client, and it stays
                    // cleared after the test.
                    parentWindow.activationClient.Proxy = null;
                    try
                    {
                        try
                        {
                            response = parentWindow.activationClient.GetActivationInfo(activationViewModel.ProductKey, activationViewModel.Oem, hardwareId, installId);
                        }
                        catch (Exception exd)
                        {
                            response = null;
                            error = exd.Message;
                        }
                        if (response != null)
                            responseType = ResponseType.NoProxySuccessfulConnection;
                        else
                        {
                            if (activationViewModel.UseHttpConnection)
                            {
                                parentWindow.httpActivationClient.Proxy = null;
                                // This call has no inner try, so an exception from it goes to the
                                // outer catch, which records the error and the failure type.
                                response = parentWindow.httpActivationClient.GetActivationInfo(activationViewModel.ProductKey, activationViewModel.Oem, hardwareId, installId);
                                if (response != null)
                                    responseType = ResponseType.NoProxySuccessfulConnection;
                                else
                                    responseType = vm.UseProxy ? ResponseType.NoProxyUnSuccessfulCheckConnection : ResponseType.NoProxyUnSuccessfulSetConnection;
                            }
                            else
                                responseType = vm.UseProxy ? ResponseType.NoProxyUnSuccessfulCheckConnection : ResponseType.NoProxyUnSuccessfulSetConnection;
                        }

                    }
                    catch (Exception e)
                    {
                        response = null;
                        error = e.Message;
                        responseType = vm.UseProxy ? ResponseType.NoProxyUnSuccessfulCheckConnection : ResponseType.NoProxyUnSuccessfulSetConnection;
                    }
                }
            }

            // The message is shown whenever the test was requested, and always when it failed.
            if (showResult || responseType != ResponseType.Success)
            {
                string resultMessage = MainWindow._resources["SuccessfulConnection"].ToString();
                if (responseType == ResponseType.NoProxySuccessfulConnection)
                {
                    resultMessage = MainWindow._resources["NoProxySuccessfulConnection"].ToString();
                }
                else if (responseType == ResponseType.NoProxyUnSuccessfulSetConnection)
                {
                    // Braces in the error are doubled because resultMessage goes through
                    // string.Format again below. For example, "a{b}" becomes "a{{b}}", stays that
                    // way as a format argument, and is printed as "a{b}" by the second Format.
                    resultMessage = string.Format(MainWindow._resources["NoProxyUnSuccessfulSetConnection"].ToString(), error.Replace("{", "{{").Replace("}", "}}"));
                }
                else if (responseType == ResponseType.NoProxyUnSuccessfulCheckConnection)
                {
                    resultMessage = string.Format(MainWindow._resources["NoProxyUnSuccessfulCheckConnection"].ToString(), error.Replace("{", "{{").Replace("}", "}}"));
                }

                // The Yes button is relabeled as "change again" and No as "close".
                MessageBoxWindow msbx = new MessageBoxWindow(MessageBoxWindow.MessageType.question, MessageBoxWindow.BoxType.YesNo);
                msbx.MessageCaption = string.Format(MainWindow._resources["ApplicationTitle"].ToString(), MainWindow.ProductName, MainWindow.MajorVersion);
                msbx.MessageText = string.Format(resultMessage, MainWindow.ProductName);
                try
                {
                    msbx.Icon = this.Icon;
                    msbx.Owner = this;
                    msbx.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    msbx.SetYes1ButtonContent(MainWindow._resources["ChangeAgainButton"].ToString());
                    msbx.SetNo1ButtonContent(MainWindow._resources["CloseButton"].ToString());
                }
                catch { }
                // Any result other than Yes, including closing the box, closes this settings
                // window with DialogResult false.
                if (msbx.ShowDialog() != true)
                {
                    this.DialogResult = false;
                    this.Close();
                }
            }
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty((sender as System.Windows.Documents.Hyperlink).NavigateUri.ToString()))
            {
                try
                {
                    // Process.Start hands the URI to the system's default handler; a failure is
                    // logged as a warning with this file's name and line and does not propagate.
                    Process.Start((sender as System.Windows.Documents.Hyperlink).NavigateUri.ToString());
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(MainWindow.LogMonitor.LogModules, MainWindow.LogMonitor.ModuleID, MainWindow.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "Hyperlink_Click: error starting link - " + ex.Message);
                }
            }
        }
    }
}
