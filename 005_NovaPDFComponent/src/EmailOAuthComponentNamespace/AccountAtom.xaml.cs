/*
 * Runs a test send and an account sign-in for the account panel whose DataContext is an
 * EmailOAuthComponent. Both actions launch an external OAuth helper executable from the guiPath
 * folder and block until it exits. The test path first validates the preset. It then writes the
 * current email settings, in a fixed line order between BEGIN/END markers, to a temporary Unicode
 * file and hands that file's path to the helper in Test mode. It reports success or failure from
 * the exit code and then deletes the file. The sign-in path runs the helper in Auth mode for the
 * current preset and, on success, reads the account name and image URL that it left in a
 * per-preset file. Both paths read shared settings (printer, host, isServer, oemID, port, guiPath)
 * from the component's GlobalValues dictionary.
 */
using System.Windows.Controls;
using System.Windows;
using WAFramework;
using CustomControls;
using ServiceClient;
using NovaPDFUtils.NovaUtil;
using System.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NovaPDFComponent.EmailMapiComponentNamespace;
using System.Text;
using System.Drawing;
using System.Reflection;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for AccountAtom.xaml
    /// </summary>
    public partial class AccountAtom : Atom
    {

        public AccountAtom()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        #region EVENTS
        /// <summary>
        /// Builds the test job file, runs the helper in Test mode and reports the outcome.
        /// Validation failure stops the method before any file is created or process started.
        /// </summary>
        private void TestEmailButton_Click(object sender, RoutedEventArgs e)
        {
            // Each step is traced through this monitor, and every log call records its own source
            // file name and line number taken from a StackFrame.
            LogRegistryMonitor monitor = (this.DataContext as EmailOAuthComponent).logMonitor;
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: start");
            EmailOAuthComponent component = this.DataContext as EmailOAuthComponent;
            // Message texts such as TestResultSuccess, TestResultError and the validation warnings
            // come from this resource dictionary of the MAPI email component.
            ResourceDictionary resources = new ResourceDictionary() { Source = new Uri(@"/NovaPDFComponent;component/EmailMapiComponent/emailmapiresources.xaml", UriKind.RelativeOrAbsolute) };
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: before getting main window");
            // The main window is the owner, caption source and icon source for every message box
            // shown here and in ValidateEmail.
            Window mainWindow = component.GlobalValues["MainWindow"] as Window;
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after getting main window");
            bool? emailValid = ValidateEmail(resources, mainWindow);
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after validate email preset");
            // ValidateEmail returns null only after it has already shown a warning, so the method
            // just returns here.
            if (!emailValid.HasValue)
            {
                return;
            }
            MacroPreviewConverter previewConverter = new MacroPreviewConverter();
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: before getting macro feature value");
            // Macros are expanded unless GlobalValues holds "noMacroFeature" whose string form is
            // exactly "1". For example, a missing key gives true, "0" gives true and "1" gives
            // false.
            bool macroFeature = !component.GlobalValues.ContainsKey("noMacroFeature") || component.GlobalValues["noMacroFeature"].ToString() != "1" ;
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after getting macro feature");
            // Resolves the default files folder for this OEM and server mode. The sample.pdf
            // appended below is the document the helper sends in the test.
            string expandedPath = MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles, component.GlobalValues["oemID"].ToString(),
                Convert.ToBoolean(component.GlobalValues["isServer"]), component.GlobalValues["filesPath"].ToString());
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after expanding default files path");
            // Opens a new file at the path GetTempFileName returns. The stream's Name is later
            // passed to the helper and used to delete the file.
            FileStream file = File.Create(Path.GetTempFileName());
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after creating temp file");
            // The helper must read the file as UTF-16 (Encoding.Unicode), and it reads lines by
            // position. Reordering, adding or removing any WriteLine below changes the meaning of
            // every later line.
            StreamWriter writer = new StreamWriter(file, Encoding.Unicode);
            // Header lines in order are: blank, preset id, blank, sample PDF path, OAuth email
            // type index, then the account mode code.
            writer.WriteLine();
            writer.WriteLine(component.CurrentPreset.Id);
            writer.WriteLine();
            writer.WriteLine(expandedPath + @"\sample.pdf");
            writer.WriteLine(component.OAuthEmailTypeView.Index);
            // Account mode codes are 0 for the same account, 2 for a reused account and 1
            // otherwise. SameAccountView is checked first, so it wins if both flags are set.
            if (component.SameAccountView)
            {
                writer.WriteLine(0);
            }
            else if (component.ReuseAccountView)
            {
                writer.WriteLine(2);
            }
            else
            {
                writer.WriteLine(1);
            }
            writer.WriteLine("BEGIN EMAIL");
            writer.WriteLine("BEGIN TEMPLATE");
            writer.WriteLine("BEGIN SUBJECT");
            // When macros are on, MacroPreviewConverter resolves the subject against GlobalValues,
            // so the helper receives preview text instead of raw macro tokens.
            if(macroFeature)
            {
                writer.WriteLine(previewConverter.Convert(new object[] { component.SubjectView, component.GlobalValues }, null, null, null).ToString());
            }
            else
            {
                writer.WriteLine(component.SubjectView);
            }
            writer.WriteLine("END SUBJECT");
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after writing subject");
            writer.WriteLine("BEGIN BODY");
            // The body follows the same rule as the subject: it is expanded only when the macro
            // feature is on.
            if (macroFeature)
            {
                writer.WriteLine(previewConverter.Convert(new object[] { component.BodyView, component.GlobalValues }, null, null, null).ToString());
            }
            else
            {
                writer.WriteLine(component.BodyView);
            }
            writer.WriteLine("END BODY");
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after writing body");
            // The other-files list is written as entered and is never macro-expanded.
            writer.WriteLine("BEGIN OTHER");
            writer.WriteLine(component.OtherFilesView);
            writer.WriteLine("END OTHER");
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after writing other files");
            // Flags are written as "1"/"0" in this fixed order: attach PDF, attach other files,
            // change extension, extension text, password protection, zip password, compress, send
            // as text.
            writer.WriteLine(component.AttachPDFView ? "1" : "0");
            writer.WriteLine(component.AttachOtherFilesView ? "1" : "0");
            writer.WriteLine(component.ChangeExtensionView ? "1" : "0");
            writer.WriteLine(component.ExtensionTextView);
            writer.WriteLine(component.PasswordProtectionView ? "1" : "0");
            // The zip password is written in its encrypted form produced by NovaCryptUtil, not as
            // typed.
            writer.WriteLine(CryptUtil.NovaCryptUtil.EncryptString(component.ZipPasswordView, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));
            writer.WriteLine(component.CompressView ? "1" : "0");
            writer.WriteLine(component.SendAsTextView ? "1" : "0");
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after writing flags");
            writer.WriteLine("END TEMPLATE");
            writer.WriteLine("BEGIN RECIPIENTS");
            // To, CC and BCC share one line separated by backslashes, so each field keeps its
            // position even when empty. For example, To "a@x", CC empty and BCC "c@y" give
            // a@x\\c@y.
            if (macroFeature)
            {
                writer.WriteLine(previewConverter.Convert(new object[] { component.ToAddressView, component.GlobalValues }, null, null, null).ToString() + "\\" +
                                 previewConverter.Convert(new object[] { component.CCAddressView, component.GlobalValues }, null, null, null).ToString() + "\\" +
                                 previewConverter.Convert(new object[] { component.BCCAddressView, component.GlobalValues }, null, null, null).ToString());
            }
            else
            {
                writer.WriteLine(component.ToAddressView + "\\" + component.CCAddressView + "\\" + component.BCCAddressView);
            }
            writer.WriteLine("END RECIPIENTS");
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after writing recipients");
            writer.WriteLine("END EMAIL");
            // Closing flushes the writer and releases the file so that the helper, started next,
            // reads the complete content.
            writer.Close();
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: before running outlook email exe");
            // On a non-server install the printer is addressed through the host as a UNC name. For
            // example, host "pc1" and printer "P" give \\pc1\P.
            string printer = component.GlobalValues["printer"].ToString();
            if (!Convert.ToBoolean(component.GlobalValues["isServer"].ToString()))
            {
                printer = "\\\\" + component.GlobalValues["host"].ToString() + "\\" + printer;
            }
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = component.GlobalValues["guiPath"].ToString() + "OAuthGmail.exe";
            // Arguments are space-separated *key=value tokens. Test mode adds *file, while the
            // Auth call below uses *preset instead.
            info.Arguments = "*file=" + file.Name +
                          " *oem=" + component.GlobalValues["oemID"].ToString() +
                          " *port=" + component.GlobalValues["port"].ToString() +
                          " *printer=" + printer +
                          " *mode=Test" +
                          " *toolCall";
            info.UseShellExecute = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            Process proc = Process.Start(info);
            // WaitForExit blocks the UI thread until the helper finishes, so the result box and
            // file deletion happen only after the send attempt ends.
            proc.WaitForExit();
            int retCode = proc.ExitCode;
            MessageBoxWindow box = null;
            // Exit code 0 means the test succeeded. Any other code produces the warning box.
            if (retCode == 0)
            {
                box = new MessageBoxWindow(MessageBoxWindow.MessageType.Info, MessageBoxWindow.BoxType.Ok) { MessageCaption = mainWindow.Title,
                    MessageText = resources["TestResultSuccess"].ToString()
                };

            }
            else
            {
                box = new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok) { MessageCaption = mainWindow.Title,
                    MessageText = resources["TestResultError"].ToString()
                };

            }
            box.Owner = mainWindow;
            box.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            box.Icon = mainWindow.Icon;
            box.ShowDialog();
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after returning from outlook email exe with code:" + retCode);
            // The temp file is removed only after the user closes the result box.
            File.Delete(file.Name);
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "TestEmailButton_Click: after deleting outlook file");
        }

        /// <summary>
        /// Checks that the preset can be sent, showing a warning box for the first failed check. It
        /// returns null on failure and true otherwise; it never returns false.
        /// </summary>
        private bool? ValidateEmail(ResourceDictionary resources, Window mainWindow)
        {
            EmailOAuthComponent component = this.DataContext as EmailOAuthComponent;
            // Password protection turned on with an empty zip password is rejected before the
            // recipient check runs.
            if (component.PasswordProtectionView && string.IsNullOrEmpty(component.ZipPasswordView))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                {
                    MessageText = resources["EmptyEmailAttachPassword"].ToString(),
                    MessageCaption = mainWindow.Title,
                    Owner = mainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = mainWindow.Icon
                };
                messageBoxWindow.ShowDialog();
                return null;
            }
            // The recipient check reads ToAddress from the preset object, not from ToAddressView.
            // With a DifferentAccountReuse account type it shows an account-specific message.
            if (String.IsNullOrEmpty((component.CurrentPreset as EmailOAuthPreset).ToAddress))
            {
                MessageBoxWindow messageBoxWindow = new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.Ok)
                {
                    MessageText = (component.CurrentPreset as EmailOAuthPreset).AccountType == AccountUsageType.DifferentAccountReuse ? resources["EmptyAccountToAddressError"].ToString() : resources["EmptyToAddressError"].ToString(),
                    MessageCaption = mainWindow.Title,
                    Owner = mainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = mainWindow.Icon
                };
                messageBoxWindow.ShowDialog();
                return null;
            }
            return true;
        }

        /// <summary>
        /// Runs the helper in Auth mode for the current preset and then refreshes the displayed
        /// account name and image from what the helper saved.
        /// </summary>
        private void ChooseAccountButton_Click(object sender, RoutedEventArgs e)
        {
            LogRegistryMonitor monitor = (this.DataContext as EmailOAuthComponent).logMonitor;
            Utils.WriteLog(monitor.LogModules, monitor.ModuleID, monitor.IsEnabled, Utils.LogClient,
                Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(),
                "TRACE", "ChooseAccountButton_Click: start");
            EmailOAuthComponent component = this.DataContext as EmailOAuthComponent;
            string printer = component.GlobalValues["printer"].ToString();
            // Uses the same UNC printer rule as the test send.
            if (!Convert.ToBoolean(component.GlobalValues["isServer"].ToString()))
            {
                printer = "\\\\" + component.GlobalValues["host"].ToString() + "\\" + printer;
            }
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = component.GlobalValues["guiPath"].ToString() + "OAuthGmail.exe";
            // Auth mode passes no job file; the preset id tells the helper which account entry to
            // sign in.
            info.Arguments = "*oem=" + component.GlobalValues["oemID"].ToString() +
                          " *port=" + component.GlobalValues["port"].ToString() +
                          " *printer=" + printer +
                          " *mode=Auth" +
                          " *preset=" + component.CurrentPreset.Id.ToString() +
                          " *toolCall";
            info.UseShellExecute = false;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            Process proc = Process.Start(info);
            proc.WaitForExit();
            int retCode = proc.ExitCode;
            // The account fields change only when the helper exits with 0 and GetUserInfo finds
            // the saved file. Otherwise the current values stay as they are.
            if (retCode == 0)
            {
                var user = GetUserInfo();
                if (user.HasValue)
                {
                    component.AccountNameView = user.Value.Key;
                    component.AccountImageURLView = user.Value.Value.ToString();
                }
            }
        }

        /// <summary>
        /// Reads the account name and image URL the helper saved for the current preset, returning
        /// null when none is available.
        /// </summary>
        private KeyValuePair<string, string>? GetUserInfo()
        {
            try
            {
                EmailOAuthComponent component = this.DataContext as EmailOAuthComponent;
                // A server install reads tokens under "localhost"; otherwise it uses the
                // configured host name.
                string machineName = "localhost";
                if (!Convert.ToBoolean(component.GlobalValues["isServer"].ToString()))
                {
                    machineName = component.GlobalValues["host"].ToString();
                }
                // The folder is under the user's roaming AppData and is keyed by the entry
                // assembly's major version, the OEM id and machine_port. For example, machine
                // "pc1" and port "9100" give a pc1_9100 folder.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                    @"\Softland\novaPDF " +
                    Assembly.GetEntryAssembly().GetName().Version.Major +
                    @"\" + component.GlobalValues["oemID"].ToString() + @"\" +
                    machineName + "_" + component.GlobalValues["port"].ToString() + @"\Tokens\";
                string tempPath = path + component.CurrentPreset.Id.ToString() + "_temp.txt";
                if (File.Exists(tempPath))
                {
                    string[] content = File.ReadAllLines(tempPath);
                    string username = content[0];
                    string url = content[1];
                    return new KeyValuePair<string, string>(username, url);
                }
                // A missing file means the helper saved no account, so null is returned.
                return null;
            }
            catch
            {
                // Any failure, such as a file with fewer than two lines or a missing GlobalValues
                // key, also yields null.
                return null;
            }
        }
        #endregion
    }
}
