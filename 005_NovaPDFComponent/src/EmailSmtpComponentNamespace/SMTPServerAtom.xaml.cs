/*
 * Code-behind for the SMTP server panel. It fills the server, port and security fields from a
 * predefined menu, and marks server text changes as handled unless a key press came first. It also
 * runs a test send from the current settings. The test handler first calls ValidateEmail, whose
 * null result stops everything. It then writes the document, template, SMTP and recipient settings
 * as lines in a UTF-16 temporary file, optionally letting the user edit the recipients in a dialog
 * first. The file's path is passed to a helper executable in the system spool drivers folder, with
 * a second helper run when the first is skipped or fails, and the file is deleted afterwards.
 */
using CryptUtil;
using CustomControls;
using NovaPDFUtils.AutoCompletion;
using NovaPDFUtils.NovaUtil;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WAFramework;
using System.Net.Mail;
using Microsoft.Win32;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Contains the SMTP server information inputted by the user.
    /// There are also hints for common free SMTP server configuration data.
    /// </summary>
    public partial class SMTPServerAtom : Atom
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SMTPServerAtom()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set by each PreviewKeyDown in the server box and cleared by the next TextChanged, so
        /// each key press allows exactly one text change to pass unhandled.
        /// </summary>
        private bool suggestAutocompletion = false;  

        /// <summary>
        /// Clicked when the predefined SMTP servers button is clicked.
        /// This will display a ContextMenu with a collection of predefined servers.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PredefinedSMTPs_Click(object sender, RoutedEventArgs e)
        {
            // The menu is fetched from resources only on the first click and kept on the button,
            // so later clicks reuse the same instance.
            if (this.PredefinedSMTPs.ContextMenu == null)
            {
                this.PredefinedSMTPs.ContextMenu = FindResource("predefinedSMTPContextMenu") as ContextMenu;
            }

            if (this.PredefinedSMTPs.ContextMenu != null)
            {
                // Setting the placement target anchors the menu to the button rather than to
                // wherever the mouse was.
                this.PredefinedSMTPs.ContextMenu.PlacementTarget = this.PredefinedSMTPs;
                this.PredefinedSMTPs.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Data pick action from the predefined SMTP servers menu.
        /// The selected server's data will be placed in the server, port and security fields.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as EmailSmtpComponent).ServerView = (this.DataContext as EmailSmtpComponent).PredefinedSMTPServers[(sender as MenuItem).Tag.ToString()].Server;
            (this.DataContext as EmailSmtpComponent).PortView = (this.DataContext as EmailSmtpComponent).PredefinedSMTPServers[(sender as MenuItem).Tag.ToString()].Port;
            // The clicked item's Tag is the key into PredefinedSMTPServers; a Security code of 0,
            // 1 or 2 turns on the no-security, SSL or TLS flag, and any other code leaves the
            // security flags as they were.
            switch ((this.DataContext as EmailSmtpComponent).PredefinedSMTPServers[(sender as MenuItem).Tag.ToString()].Security)
            {
                case 0:
                    (this.DataContext as EmailSmtpComponent).NoSecurityView = true;
                    break;
                case 1:
                    (this.DataContext as EmailSmtpComponent).RequiresSSLView = true;
                    break;
                case 2:
                    (this.DataContext as EmailSmtpComponent).RequiresTLSView = true;
                    break;
            }
        }

        /// <summary>
        /// Event handler for the server TextBox, which checks if the server autocompletion should be triggered.
        /// this.suggestAutocompletion is set at the TextBox.PreviewKeyDown event with the value of true.
        /// If it is not set, the event is marked as handled so that no list of predefined strings is proposed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServerBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A change that was not preceded by a PreviewKeyDown in this box is marked handled.
            if (!suggestAutocompletion)
            {
                e.Handled = true;
            }
            // Reset after every change so that the next change must again follow a key press.
            suggestAutocompletion = false;
        }

        /// <summary>
        /// Event handler for triggering text suggestion to be proposed after the PreviewKeyDow event is triggered.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ServerBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }

        /// <summary>
        /// Writes the current settings to a temporary file and runs a helper process on it. The
        /// file has no field labels inside its blocks, so the order of the WriteLine calls below
        /// defines each value's meaning.
        /// </summary>
        private void TestOutlookButton_Click(object sender, RoutedEventArgs e)
        {
            EmailSmtpComponent preset = this.DataContext as EmailSmtpComponent;
            ResourceDictionary emailResources = new ResourceDictionary();
            // Message strings for this test come from the resource dictionary of the email
            // component at this URI, not from this control's own resources.
            emailResources.Source = new Uri("/NovaPDFComponent;component/EmailMapiComponent/emailmapiresources.xaml", UriKind.RelativeOrAbsolute);
            Window window = (preset.GlobalValues["MainWindow"] as Window);
            // Null means ValidateEmail has already shown an error, so the handler returns before
            // any file is created. True or false decides whether the recipient dialog is shown
            // later.
            bool? settingsResult = ValidateEmail(emailResources, window);
            if (settingsResult == null)
            {
                return;
            }
            MacroPreviewConverter converter = new MacroPreviewConverter();
            bool documentNameEnabled = false;
            // The document-name flag is on unless GlobalValues holds a "noMacroFeature" entry
            // whose text is exactly "1".
            if (!preset.GlobalValues.ContainsKey("noMacroFeature") || preset.GlobalValues["noMacroFeature"].ToString() != "1")
            {
                documentNameEnabled = true;
            }
            bool regkey = true;
            int exitcode = 0;
            // Expands the DefaultFiles template with the oemID, isServer and filesPath global
            // values; the sample document path written next is this folder plus "\sample.pdf".
            string installPath = MacroTemplates.ExpandMacro(@MacroTemplates.DefaultFiles, preset.GlobalValues["oemID"].ToString(), Convert.ToBoolean(preset.GlobalValues["isServer"]), preset.GlobalValues["filesPath"].ToString());

            // GetTempFileName creates an empty file and File.Create reopens it, truncated, so the
            // path stays unique and the stream owns the file until the writer is closed.
            FileStream dataFile = File.Create(Path.GetTempFileName());
            StreamWriter dataWriter = new StreamWriter(dataFile, Encoding.Unicode);
            dataWriter.WriteLine(installPath + "\\sample.pdf"); // file name
            dataWriter.WriteLine(Environment.MachineName); // computer name
            dataWriter.WriteLine(Environment.UserDomainName); // domain
            dataWriter.WriteLine(Environment.UserName); // login name
            // Each converter call turns a macro template into its preview text using GlobalValues,
            // which fills in the profile, title, subject, author and application lines.
            dataWriter.WriteLine(converter.Convert(new object[] { MacroTemplates.Profile, preset.GlobalValues }, null, null, null)); // profile name

            dataWriter.WriteLine(converter.Convert(new object[] { MacroTemplates.DocumentTitle, preset.GlobalValues }, null, null, null)); // doc title
            dataWriter.WriteLine(converter.Convert(new object[] { MacroTemplates.DocumentSubject, preset.GlobalValues }, null, null, null)); // doc subject

            dataWriter.WriteLine(converter.Convert(new object[] { MacroTemplates.DocumentAuthor, preset.GlobalValues }, null, null, null)); // doc author

            dataWriter.WriteLine(preset.GlobalValues["printer"].ToString()); // printer name
            dataWriter.WriteLine(converter.Convert(new object[] { MacroTemplates.Application, preset.GlobalValues }, null, null, null)); // app name
            dataWriter.WriteLine(documentNameEnabled ? "1" : "0"); // document name enable(1| 0)
            // The literal "<null>" stands in for an empty value on a line.
            dataWriter.WriteLine("<null>"); // document name
            dataWriter.WriteLine("<null>"); // document number

            // One document is declared, and the next line gives its path.
            dataWriter.WriteLine("1"); //number of documents
            dataWriter.WriteLine("sample.pdf"); // document path

            // Begin email block (1)
            dataWriter.WriteLine("BEGIN EMAIL");

            dataWriter.WriteLine("2"); // number of messages

            // Begin template block (2)
            dataWriter.WriteLine("1"); // template property of message

            // The template block runs from here to END TEMPLATE: subject, body and other-files
            // sections, then single-line flags and values.
            dataWriter.WriteLine("BEGIN TEMPLATE"); // begin template

            dataWriter.WriteLine("BEGIN SUBJECT");
            dataWriter.WriteLine(GetValue(preset.SubjectView));
            dataWriter.WriteLine("END SUBJECT");

            dataWriter.WriteLine("BEGIN BODY");
            // An empty body is written as a single "<null>" line.
            if (string.IsNullOrEmpty(preset.BodyView))
            {
                dataWriter.WriteLine("<null>");
            }
            else
            {
                // Splitting on both '\r' and '\n' turns "a\r\nb" into "a", "" and "b", so each
                // Windows line break adds a "<null>" line between the text lines.
                string[] lines = preset.BodyView.Split(new char[] { '\n', '\r' });
                foreach (string line in lines)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        dataWriter.WriteLine("<null>");
                    }
                    else
                    {
                        dataWriter.WriteLine(line);
                    }
                }
            }
            dataWriter.WriteLine("END BODY");

            dataWriter.WriteLine("BEGIN OTHER");
            dataWriter.WriteLine(GetValue(preset.OtherFilesView));
            dataWriter.WriteLine("END OTHER");

            // Each flag from here on is written as "1" or "0" on its own line.
            dataWriter.WriteLine(preset.LookupAddressView ? "1" : "0");
            dataWriter.WriteLine("0");

            dataWriter.WriteLine(preset.AttachPDFView ? "1" : "0");

            dataWriter.WriteLine(preset.AttachOtherFilesView ? "1" : "0");

            dataWriter.WriteLine(preset.ChangeExtensionView ? "1" : "0");
            
            dataWriter.WriteLine(GetValue(preset.ExtensionTextView));

            // The attachment password on the following line is passed through EncryptString with
            // the library's constant key, and the result goes through GetValue.
            dataWriter.WriteLine(preset.PasswordProtectionView ? "1" : "0");
            
            // PDF password
            dataWriter.WriteLine(GetValue(NovaCryptUtil.EncryptString(preset.ZipPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD)));
            
            dataWriter.WriteLine(preset.CompressView ? "1" : "0");
            
            //email is sent as text and the document is not attached
            dataWriter.WriteLine(preset.SendAsTextView ? "1" : "0");

            dataWriter.WriteLine("END TEMPLATE"); // end template
            // End template block (2)

            dataWriter.WriteLine("BEGIN SMTP");
            // The SMTP block has seven lines in this order: server, port, authentication flag,
            // account, password, SSL flag and TLS flag. The flag lines are never empty, so
            // GetValue leaves them unchanged.
            dataWriter.WriteLine(GetValue(preset.ServerView));
            dataWriter.WriteLine(GetValue(preset.PortView.ToString()));
            dataWriter.WriteLine(GetValue(preset.AuthenticationRequiredView ? "1" : "0"));
            dataWriter.WriteLine(GetValue(preset.AccountView));
            dataWriter.WriteLine(GetValue(preset.PasswordView));
            dataWriter.WriteLine(GetValue(preset.RequiresSSLView ? "1" : "0"));
            dataWriter.WriteLine(GetValue(preset.RequiresTLSView ? "1" : "0"));
            dataWriter.WriteLine("END SMTP");

            // Begin recipients block (2)
            dataWriter.WriteLine("BEGIN RECIPIENTS");
            // When ValidateEmail returned true, the user can review and edit the addresses in a
            // dialog before they are written; when it returned false, the stored preset addresses
            // are used as they are.
            if (settingsResult == true)
            {
                EmailDataWindow emailDataWindow = new EmailDataWindow(true);
                emailDataWindow.Icon = window.Icon;
                emailDataWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                emailDataWindow.Owner = window;
                EmailDataViewModel emailDataModel = emailDataWindow.DataContext as EmailDataViewModel;
                emailDataModel.FromAddress = preset.FromAddressView;
                emailDataModel.ToAddress = preset.ToAddressView;
                emailDataModel.CCAddress = preset.CCAddressView;
                emailDataModel.BCCAddress = preset.BCCAddressView;
                // The dialog's label text is a format string that receives the current preset's
                // name.
                emailDataModel.RecipientsLabel = string.Format(emailDataModel.RecipientsLabel, preset.CurrentPreset.Metadata.Name);
                emailDataModel.SendEmailLabel = emailResources["SendSMTPLabel"].ToString();
                // Both false and null from ShowDialog count as cancel. The writer is closed before
                // the delete because the open stream still holds the file.
                if (emailDataWindow.ShowDialog() != true)
                {
                    dataWriter.Close();
                    File.Delete(dataFile.Name);
                    return;
                }
                // The four addresses share one line separated by backslashes, with empty ones as
                // "<null>": from "a@x", to "b@y" and no CC or BCC give "a@x\b@y\<null>\<null>".
                dataWriter.WriteLine(GetValue(emailDataModel.FromAddress) + "\\" + GetValue(emailDataModel.ToAddress) + "\\" + GetValue(emailDataModel.CCAddress) + "\\" + GetValue(emailDataModel.BCCAddress));
            }
            else
            {
                dataWriter.WriteLine(GetValue(preset.FromAddressView) + "\\" + GetValue(preset.ToAddressView) + "\\" + GetValue(preset.CCAddressView) + "\\" + GetValue(preset.BCCAddressView));
            }
            dataWriter.WriteLine("END RECIPIENTS");
            // End recipients block (2)
            dataWriter.WriteLine("END EMAIL");
            // End email block (1)
            dataWriter.Close();
            // The driver subfolder name depends on whether the operating system is 64-bit.
            string platform = Environment.Is64BitOperatingSystem ? "x64" : "w32x86";
            // Builds the path SystemDirectory\spool\drivers\<platform>\3\novaem<N>.exe, where N is
            // the major version of the entry assembly.
            string helper = Environment.SystemDirectory + "\\spool\\drivers\\" + platform + "\\3\\" + "novaem" + Assembly.GetEntryAssembly().GetName().Version.Major + ".exe";
            // The first helper is skipped only on a 64-bit system where this HKLM key exists and
            // its "Bitness" value is exactly "x64".
            if (Environment.Is64BitOperatingSystem)
            {
                string regKey = "SOFTWARE\\MICROSOFT\\OFFICE\\16.0\\OUTLOOK";
                RegistryKey outlook = Registry.LocalMachine.OpenSubKey(regKey);
                if (outlook != null && Convert.ToString(outlook.GetValue("Bitness")).Equals("x64"))
                {
                    regkey = false;
                }
            }

            if (regkey)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = helper;
                startInfo.Arguments = dataFile.Name;
                startInfo.UseShellExecute = false;
                // The working directory is the helper's own folder, found by cutting the path at
                // its last backslash.
                startInfo.WorkingDirectory = helper.Substring(0, helper.LastIndexOf('\\'));
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process helperProcess = Process.Start(startInfo);
                // WaitForExit blocks this UI handler until the helper ends, which also keeps the
                // temporary file in place while the helper uses it.
                helperProcess.WaitForExit();
                exitcode = helperProcess.ExitCode;
            }

            // The alternative helper in the same folder runs when the first was skipped or exited
            // with a nonzero code, and it is started through the shell.
            if (!regkey || exitcode != 0)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Environment.SystemDirectory + "\\spool\\drivers\\" + platform + "\\3\\" + "novaemex" + Assembly.GetEntryAssembly().GetName().Version.Major + ".exe";
                startInfo.Arguments = dataFile.Name;
                startInfo.UseShellExecute = true;
                startInfo.WorkingDirectory = (Environment.SystemDirectory + "\\spool\\drivers\\" + platform + "\\3\\");
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                Process helperProcess = Process.Start(startInfo);
                helperProcess.WaitForExit();
                exitcode = helperProcess.ExitCode;
                // The error message is shown only when the alternative helper also returns
                // nonzero. A failure of the first helper alone stays silent if the alternative
                // succeeds.
                if (exitcode != 0)
                {
                    MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok);
                    messageBox.MessageCaption = window.Title;
                    messageBox.MessageText = emailResources["ErrorSendingMessage"].ToString();
                    messageBox.Owner = window;
                    messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    messageBox.Icon = window.Icon;
                    messageBox.ShowDialog();
                }
            }
            // Deleted only after the helpers have exited.
            File.Delete(dataFile.Name);
            
        }

        /// <summary>
        /// Maps null or empty to the literal "&lt;null&gt;" so that every field takes exactly one
        /// non-empty line in the data file.
        /// </summary>
        private string GetValue(string existing)
        {
            if (string.IsNullOrEmpty(existing))
            {
                return "<null>";
            }
            return existing;
        }

        /// <summary>
        /// Returns null after showing one message for the first check that fails. Otherwise it
        /// returns the chosen action's ShowSettingsDlg value, or true when no action is set or none
        /// matches.
        /// </summary>
        private bool? ValidateEmail(ResourceDictionary resources, Window mainWindow)
        {
            bool showSettingsDialog = true;
            EmailSmtpComponent preset = this.DataContext as EmailSmtpComponent;

            // Password protection turned on with an empty password is rejected first.
            if (preset.PasswordProtectionView && string.IsNullOrEmpty(preset.ZipPasswordView))
            {
                MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok);
                messageBox.MessageCaption = mainWindow.Title;
                messageBox.MessageText = resources["EmptyEmailAttachPassword"].ToString();
                messageBox.Owner = mainWindow;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Icon = mainWindow.Icon;
                messageBox.ShowDialog();
                return null;
            }

            // The "action" global value is compared by Id with each action preset that the current
            // preset references. When several match, the last one decides.
            object actionId = preset.GlobalValues["action"];
            if (actionId != null)
            {
                foreach (Preset actionPreset in preset.CurrentPreset.References[Semantics.ACTION])
                {
                    if (actionPreset.Id.Equals(actionId))
                    {
                        showSettingsDialog = (actionPreset as ActionComponentNamespace.ActionPreset).ShowSettingsDlg;
                    }
                }
            }

            // This check applies only when the settings dialog would be shown, and it reads Server
            // from the stored preset rather than the view field.
            if (showSettingsDialog && string.IsNullOrEmpty((preset.CurrentPreset as EmailSmtpPreset).Server))
            {
                MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok);
                messageBox.MessageCaption = mainWindow.Title;
                messageBox.MessageText = resources["EmptySMTPServerError"].ToString();
                messageBox.Owner = mainWindow;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Icon = mainWindow.Icon;
                messageBox.ShowDialog();
                return null;
            }

            // At this point Server can be empty only when the dialog is off, and in that case a To
            // address is also required, because no dialog will ask for it.
            if (string.IsNullOrEmpty((preset.CurrentPreset as EmailSmtpPreset).Server) || !showSettingsDialog && (string.IsNullOrEmpty((preset.CurrentPreset as EmailSmtpPreset).ToAddress) || string.IsNullOrEmpty((preset.CurrentPreset as EmailSmtpPreset).ToAddress)))
            {
                MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.Ok);
                messageBox.MessageCaption = mainWindow.Title;
                messageBox.MessageText = resources["EmptySMTPEmailError"].ToString();
                messageBox.Owner = mainWindow;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Icon = mainWindow.Icon;
                messageBox.ShowDialog();
                return null;
            }

            // True sends the caller into the recipient dialog; false makes it use the preset's
            // addresses directly.
            return showSettingsDialog;
        }

    }
}
