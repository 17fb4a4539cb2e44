/*
 * Runs a test send for the email action. It checks the settings, then writes the job and email
 * fields as lines in a UTF-16 temporary file. It passes that file's path to a helper executable in
 * the printer driver folder and deletes the file when it is done. ValidateEmail decides first
 * whether to stop, to show the recipient dialog, or to send directly. GetValue puts "<null>" in
 * place of empty strings so that each field still takes its own line. Every setting is read from
 * the EmailMapiComponent that is the DataContext, and its GlobalValues also supply the owner
 * window, the paths and the macro values.
 */
using CustomControls;
using Microsoft.Win32;
using NovaPDFUtils.NovaUtil;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
	/// <summary>
	/// Interaction logic for SendActionAtom.xaml
	/// </summary>
	public partial class SendActionAtom : Atom
	{
		public SendActionAtom()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Builds the file in a fixed order: job data first, then the email block between BEGIN
		/// EMAIL and END EMAIL with nested TEMPLATE and RECIPIENTS sections. It then runs one
		/// helper executable and, if needed, the second one. The temporary file is removed on each
		/// path that gets as far as creating it.
		/// </summary>
		private void TestOutlookButton_Click(object sender, RoutedEventArgs e)
		{
			EmailMapiComponent component = DataContext as EmailMapiComponent;
			// The message texts and button labels used below come from this resource dictionary,
			// not from the atom's own resources.
			ResourceDictionary resources = new ResourceDictionary()
			{
				Source = new Uri("/NovaPDFComponent;component/EmailMapiComponent/emailmapiresources.xaml", UriKind.RelativeOrAbsolute)
			};
			Window mainWindow = component.GlobalValues["MainWindow"] as Window;

            // A null result means a validation message has already been shown, so nothing is
            // written. True means the recipient dialog is shown before sending, and false means
            // the stored addresses are used as they are.
            bool? showSendEmail = ValidateEmail(resources, mainWindow);
            if (showSendEmail == null)
            {
                return;
            }

            // set file arguments

            MacroPreviewConverter macroConverter = new MacroPreviewConverter();

            // The document count below is "1" unless GlobalValues holds "noMacroFeature" whose
            // text is exactly "1". A missing key counts as attached.
            bool isPDFAttached = !component.GlobalValues.ContainsKey("noMacroFeature") || component.GlobalValues["noMacroFeature"].ToString() != "1";
            // Stays true unless a 64-bit operating system reports a registry Bitness value of
            // "x64". That choice decides which helper runs first.
            bool is32bit = true;
            int exitCode = 0;

            // expand the default macro templates
            string path = MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles, component.GlobalValues["oemID"].ToString(),
                Convert.ToBoolean(component.GlobalValues["isServer"]), component.GlobalValues["filesPath"].ToString());

            // Path.GetTempFileName creates an empty file, and File.Create reopens it for writing.
            // The StreamWriter writes Unicode (UTF-16), so each WriteLine adds exactly one field
            // line.
            FileStream tempFile = File.Create(Path.GetTempFileName());
            StreamWriter fileBuilder = new StreamWriter(tempFile, Encoding.Unicode);
            // add the PDF path to the arguments
            fileBuilder.WriteLine(path + "\\sample.pdf");
            // add the computer name
            fileBuilder.WriteLine(System.Environment.MachineName);
            // add the user domain name
            fileBuilder.WriteLine(System.Environment.UserDomainName);
            // add the logged in user name
            fileBuilder.WriteLine(System.Environment.UserName);
            // add the profile name
            fileBuilder.WriteLine(macroConverter.Convert(new object[] { MacroTemplates.Profile, component.GlobalValues }, null, null, null));
            // add the doc title
            fileBuilder.WriteLine(macroConverter.Convert(new object[] { MacroTemplates.DocumentTitle, component.GlobalValues }, null, null, null));
            // add doc subject
            fileBuilder.WriteLine(macroConverter.Convert(new object[] { MacroTemplates.DocumentSubject, component.GlobalValues }, null, null, null));
            // add doc author
            fileBuilder.WriteLine(macroConverter.Convert(new object[] { MacroTemplates.DocumentAuthor, component.GlobalValues }, null, null, null));
            // add printer name
            fileBuilder.WriteLine(component.GlobalValues["printer"].ToString());
            // add application name
            fileBuilder.WriteLine(macroConverter.Convert(new object[] { MacroTemplates.Application, component.GlobalValues }, null, null, null));
            // add the doc numbers
            fileBuilder.WriteLine(isPDFAttached ? "1" : "0");
            // add the PMD file name
            fileBuilder.WriteLine("<null>");
            // add the HTML file name
            fileBuilder.WriteLine("<null>");
            // add the images count
            fileBuilder.WriteLine("1");
            // Written after the count of 1 as the name of that single entry. It matches the
            // sample.pdf path written first.
            fileBuilder.WriteLine("sample.pdf");
            // add the email fields
            fileBuilder.WriteLine("BEGIN EMAIL");
            // add the email component enabled flag
            fileBuilder.WriteLine(component.OpenDefaultClientView ? "1" : "0");
            // add the MAPI enabled flag
            fileBuilder.WriteLine("1");
            // add the email template marker
            fileBuilder.WriteLine("BEGIN TEMPLATE");
            // add the email template fields
            fileBuilder.WriteLine("BEGIN SUBJECT");
            // GetValue makes an empty subject take the one line between its markers as "<null>".
            fileBuilder.WriteLine(GetValue(component.SubjectView));
            fileBuilder.WriteLine("END SUBJECT");
            // split the body in multiple lines
            fileBuilder.WriteLine("BEGIN BODY");
            // An empty body still writes one "<null>" line, so the BODY section is never empty.
            if (string.IsNullOrEmpty(component.BodyView))
            {
                fileBuilder.WriteLine("<null>");
            }
            else
            {
                // The body is split on '\r' and '\n' separately. For example, "a\r\nb" gives "a",
                // "", "b", and the empty entry is written as "<null>", which gives three lines.
                string[] lines = component.BodyView.Split(new[] { '\r', '\n' });
                foreach (string line in lines)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        fileBuilder.WriteLine("<null>");
                    }
                    else
                    {
                        fileBuilder.WriteLine(line);
                    }
                }
            }
            fileBuilder.WriteLine("END BODY");
            fileBuilder.WriteLine("BEGIN OTHER");
            fileBuilder.WriteLine(GetValue(component.OtherFilesView));
            fileBuilder.WriteLine("END OTHER");
            // The flags that follow are each written as "1" or "0" in a fixed order, mixed with
            // the extension text and the password. Adding or moving a line shifts every field
            // after it.
            fileBuilder.WriteLine(component.LookupAddressView ? "1" : "0");
            fileBuilder.WriteLine("0");
            fileBuilder.WriteLine(component.AttachPDFView ? "1" : "0");
            fileBuilder.WriteLine(component.AttachOtherFilesView ? "1" : "0");
            fileBuilder.WriteLine(component.ChangeExtensionView ? "1" : "0");
            fileBuilder.WriteLine(GetValue(component.ExtensionTextView));
            fileBuilder.WriteLine(component.PasswordProtectionView ? "1" : "0");
            // The zip password is written only in encrypted form, using the shared string key from
            // CryptUtil.
            fileBuilder.WriteLine(GetValue(CryptUtil.NovaCryptUtil.EncryptString(component.ZipPasswordView, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD))); 
            fileBuilder.WriteLine(component.CompressView ? "1" : "0");
            fileBuilder.WriteLine("1");
            fileBuilder.WriteLine("END TEMPLATE");
            // add the recipients (from, to, cc, bcc)
            fileBuilder.WriteLine("BEGIN RECIPIENTS");
            // Only this branch can change the addresses. The dialog starts with the stored To, CC
            // and BCC values, and the user's edits are what get written.
            if (showSendEmail == true)
            {
                EmailDataWindow emailDataWindow = new EmailDataWindow(component.SendDefaultClientView)
                {
                    Icon = mainWindow.Icon,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = mainWindow,
                };

                EmailDataViewModel emailDataModel = emailDataWindow.DataContext as EmailDataViewModel;
                emailDataModel.ToAddress = component.ToAddressView;
                emailDataModel.CCAddress = component.CCAddressView;
                emailDataModel.BCCAddress = component.BCCAddressView;
                emailDataModel.EnableFromAddress = false;
                // RecipientsLabel holds a format placeholder, which is filled with the current
                // preset's name.
                emailDataModel.RecipientsLabel = string.Format(emailDataModel.RecipientsLabel, component.CurrentPreset.Metadata.Name);
                emailDataModel.SendEmailLabel = component.OpenDefaultClientView ? resources["OpenEmailLabel"].ToString() : resources["SendEmailLabel"].ToString();

                // show the email dialog for user to enter data
                showSendEmail = emailDataWindow.ShowDialog();
                // On cancel or close, the half-written file is closed and deleted before
                // returning, so no temporary file is left and no helper runs.
                if (showSendEmail != true)
                {
                    fileBuilder.Close();
                    File.Delete(tempFile.Name);
                    return;
                }

                // The four addresses go on one line in the order From, To, CC, BCC, separated by
                // backslashes. For example, an empty From, a To of "a@x" and an empty CC and BCC
                // give "<null>\a@x\<null>\<null>".
                fileBuilder.WriteLine(GetValue(component.FromAddressView) + "\\" + GetValue(emailDataModel.ToAddress) + "\\" + GetValue(emailDataModel.CCAddress) + "\\" + GetValue(emailDataModel.BCCAddress));
            }
            else
            {
                fileBuilder.WriteLine(GetValue(component.FromAddressView) + "\\" + GetValue(component.ToAddressView) + "\\" + GetValue(component.CCAddressView) + "\\" + GetValue(component.BCCAddressView));
            }

            fileBuilder.WriteLine("END RECIPIENTS");
            // add the email closing marker
            fileBuilder.WriteLine("END EMAIL");
            fileBuilder.Close();

            // From here on, path is the driver folder under the system directory:
            // spool\drivers\x64\3\ on 64-bit Windows, otherwise spool\drivers\w32x86\3\.
            path = Environment.SystemDirectory + @"\spool\drivers\" + (Environment.Is64BitOperatingSystem ? @"x64" : @"w32x86") + @"\3\";

            // check is Outlook is 32 or 64 bit version
            if (Environment.Is64BitOperatingSystem)
            {
                string localMachineLocation = @"SOFTWARE\MICROSOFT\OFFICE\16.0\OUTLOOK";
                RegistryKey localMachine = Registry.LocalMachine.OpenSubKey(localMachineLocation);
                // A missing key or any Bitness value other than "x64" keeps the 32-bit choice.
                if (localMachine != null && Convert.ToString(localMachine.GetValue("Bitness")).Equals("x64"))
                {
                    is32bit = false;
                }
            }

            // start the encapsulation process to send the email
            if (is32bit)
            {
                ProcessStartInfo encapMessage = new ProcessStartInfo();
                // The executable name is built from the entry assembly's major version number. The
                // only argument is the temporary file's path.
                encapMessage.FileName = path + @"novaem" + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @".exe";
                encapMessage.Arguments = tempFile.Name;
                encapMessage.UseShellExecute = false;
                encapMessage.WorkingDirectory = path;
                encapMessage.WindowStyle = ProcessWindowStyle.Hidden;
                Process exeProcess = Process.Start(encapMessage);
                // WaitForExit blocks this click handler until the helper finishes. The exit code
                // is read only after that.
                exeProcess.WaitForExit();

                exitCode = exeProcess.ExitCode;
            }

            // The second helper runs when the first was skipped because Bitness reported x64, or
            // when the first returned a nonzero exit code. It is started through the shell.
            if (!is32bit || exitCode != 0)
            {
                ProcessStartInfo encapMessage = new ProcessStartInfo();
                encapMessage.FileName = path + @"novaemex" + Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + @".exe";
                encapMessage.Arguments = tempFile.Name;
                encapMessage.UseShellExecute = true;
                encapMessage.WorkingDirectory = path;
                encapMessage.WindowStyle = ProcessWindowStyle.Hidden;
                Process exeProcess = Process.Start(encapMessage);
                exeProcess.WaitForExit();

                exitCode = exeProcess.ExitCode;
                // An error message is shown only when the second helper returns a nonzero exit
                // code. A failure of the first helper alone shows nothing, because it leads to a
                // retry here.
                if (exitCode != 0)
                {
                    // show the send error
                    new MessageBoxWindow()
                    {
                        MessageCaption = mainWindow.Title,
                        MessageText = resources["ErrorSendingMessage"].ToString(),
                        Owner = mainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                        Icon = mainWindow.Icon
                    }.ShowDialog();
                }
            }

            // Reached after either helper has run, whatever the exit code was.
            File.Delete(tempFile.Name);
        }

        /// <summary>
        /// Turns null or empty into "&lt;null&gt;", so an empty field still takes one line and is
        /// not mistaken for a missing one.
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
        /// Returns null after showing an error, or otherwise whether the recipient dialog should be
        /// shown. That choice comes from the Action preset that matches GlobalValues["action"], and
        /// it defaults to true.
        /// </summary>
        private bool? ValidateEmail(ResourceDictionary resources, Window mainWindow)
        {
            bool showSendEmail = true;
            EmailMapiComponent mapiComponent = DataContext as EmailMapiComponent;

            // check if the password is set for the attachment
            if (mapiComponent.PasswordProtectionView && string.IsNullOrEmpty(mapiComponent.ZipPasswordView))
            {
                new MessageBoxWindow()
                {
                    MessageCaption = mainWindow.Title,
                    MessageText = resources["EmptyEmailAttachPassword"].ToString(),
                    Owner = mainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = mainWindow.Icon
                }.ShowDialog();

                return null;
            }

            // check if the empty address is allowed
            object action = mapiComponent.GlobalValues["action"];
            if (action != null)
            {
                // Each Action reference is compared with the action id. If more than one matches,
                // the last match sets the flag.
                foreach (Preset actionPreset in mapiComponent.CurrentPreset.References[Semantics.ACTION])
                {
                    if (actionPreset.Id.Equals(action))
                    {
                        showSendEmail = (actionPreset as NovaPDFComponent.ActionComponentNamespace.ActionPreset).ShowSettingsDlg;
                    }
                }
            }

            // Sending directly through the default client with no To address is refused only when
            // no dialog would let the user enter one. The check uses the preset's stored
            // ToAddress, not the view value.
            if ((mapiComponent.CurrentPreset as EmailMapiPreset).SendAction == SendEmailAction.SendDefaultClient && string.IsNullOrEmpty((mapiComponent.CurrentPreset as EmailMapiPreset).ToAddress) && !showSendEmail)
            {
                new MessageBoxWindow()
                {
                    MessageCaption = mainWindow.Title,
                    MessageText = resources["EmptyEmailError"].ToString(),
                    Owner = mainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Icon = mainWindow.Icon
                }.ShowDialog();

                return null;
            }

            return showSendEmail;
        }
    }
}
