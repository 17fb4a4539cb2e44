/*
 * Backs a settings panel whose button runs a test send. The handler checks the bound component's
 * settings, writes them to a tagged, line-based temp file, and passes that file to an external
 * executable, waiting for it to exit. It first calls ValidateEmail, which returns null to stop,
 * true to let the user edit recipients in a dialog, or false to use the configured addresses as
 * they are. Both methods read the component from DataContext, along with its GlobalValues
 * dictionary and current preset. They log trace steps using the component's logMonitor settings.
 */
using System.Windows;
using System.Windows.Controls;
using CustomControls;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
  public partial class ShowWindowAtom : Atom
  {
    public ShowWindowAtom()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Flag lines between the BEGIN and END markers carry no labels, so their meaning rests on
    /// their order alone. Adding, removing or reordering a WriteLine shifts the meaning of every
    /// later value in the file.
    /// </summary>
    private void TestOutlookButton_Click(object sender, RoutedEventArgs e)
    {
      // DataContext must be an EmailOutlookComponent; with any other context the as-cast yields
      // null and this dereference throws.
      var mapiData = (DataContext as EmailOutlookComponent).logMonitor;
      // Each trace call builds StackFrame objects with file info to report this source file and
      // line; without debug symbols those come back null and zero.
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: start");
      EmailOutlookComponent atomComponent = DataContext as EmailOutlookComponent;
      ResourceDictionary res = new ResourceDictionary();
      // This dictionary supplies the message and label strings used below:
      // EmptyEmailAttachPassword, EmptyEmailError, OpenEmailLabel and SendEmailLabel.
      res.Source = new System.Uri("/NovaPDFComponent;component/EmailMapiComponent/emailmapiresources.xaml", System.UriKind.RelativeOrAbsolute); ;
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: before getting main window");
      // Every dialog is owned by this window, and its Icon and Title are read later, so the
      // "MainWindow" entry must hold a Window.
      var mainWindow = atomComponent.GlobalValues["MainWindow"] as Window;
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after getting main window");

      var valid = ValidateEmail(res, mainWindow);
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after validate email preset");

      // Null means ValidateEmail has already shown an error box. True and false both continue, but
      // they choose how recipients are gathered further down.
      if (valid == null)
        return;

      MacroPreviewConverter converter = new MacroPreviewConverter();
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: before getting macro feature value");

      // Macros are expanded unless "noMacroFeature" exists and its string form is exactly "1". A
      // missing key, "0" or "true" all leave macroFeature true.
      var macroFeature = (!atomComponent.GlobalValues.ContainsKey("noMacroFeature") || atomComponent.GlobalValues["noMacroFeature"].ToString() != "1");
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after getting macro feature");
      // The expanded default-files folder prefixes sample.pdf, which is written as the first line
      // of the file, before BEGIN EMAIL.
      var defaultFilesPath = MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles, atomComponent.GlobalValues["oemID"].ToString(), System.Convert.ToBoolean(atomComponent.GlobalValues["isServer"]), atomComponent.GlobalValues["filesPath"].ToString());
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after expanding default files path");

      // GetTempFileName creates an empty, uniquely named file and File.Create reopens it
      // truncated. Its Name is later passed to the executable and deleted after that process
      // exits.
      System.IO.FileStream emailStream = System.IO.File.Create(System.IO.Path.GetTempFileName());
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after creating temp file");
      // Encoding.Unicode is UTF-16 little-endian, and the writer emits its byte order mark at the
      // start of the empty stream, before the first path line.
      System.IO.StreamWriter emailWriter = new System.IO.StreamWriter(emailStream, System.Text.Encoding.Unicode);
      emailWriter.WriteLine(defaultFilesPath + "\\sample.pdf");
      emailWriter.WriteLine("BEGIN EMAIL");

      // The first value inside the email block is the show-window flag; booleans are written as
      // "1" or "0" throughout.
      emailWriter.WriteLine(atomComponent.ShowWindowView ? "1" : "0");
      emailWriter.WriteLine("BEGIN TEMPLATE");
      emailWriter.WriteLine("BEGIN SUBJECT");
      // With macros on, Convert receives the raw text and GlobalValues as a two-item array, with
      // the other arguments null, and its result is written in place of the raw text.
      if (macroFeature)
        emailWriter.WriteLine(converter.Convert(new object[] { atomComponent.SubjectView, atomComponent.GlobalValues }, null, null, null));
      else
        emailWriter.WriteLine(atomComponent.SubjectView);
      emailWriter.WriteLine("END SUBJECT");
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after writing subject");
      // Body text containing line breaks spans several file lines, and only the END BODY marker
      // ends it.
      emailWriter.WriteLine("BEGIN BODY");
      if (macroFeature)
        emailWriter.WriteLine(converter.Convert(new object[] { atomComponent.BodyView, atomComponent.GlobalValues }, null, null, null));
      else
        emailWriter.WriteLine(atomComponent.BodyView);
      emailWriter.WriteLine("END BODY");

      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after writing body");
      emailWriter.WriteLine("BEGIN OTHER");
      emailWriter.WriteLine(atomComponent.OtherFilesView);
      emailWriter.WriteLine("END OTHER");

      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after writing other files");
      // The fixed order from here to END TEMPLATE is: lookup address, attach PDF, attach other
      // files, change extension, extension text, password protection, zip password, compress, send
      // as text, category, importance, sensitivity, default signature, delivery receipt, read
      // receipt, no forward, no reply, no reply all, delete after send.
      emailWriter.WriteLine(atomComponent.LookupAddressView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.AttachPDFView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.AttachOtherFilesView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.ChangeExtensionView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.ExtensionTextView);
      emailWriter.WriteLine(atomComponent.PasswordProtectionView ? "1" : "0");
      // The zip password is encrypted with the shared string-encryption constant, so the plain
      // password is not written to the file.
      emailWriter.WriteLine(CryptUtil.NovaCryptUtil.EncryptString(atomComponent.ZipPasswordView, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));
      emailWriter.WriteLine(atomComponent.CompressView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.SendAsTextView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.CategoryView);
      // Importance and sensitivity are written as their Index numbers, not as text.
      emailWriter.WriteLine(atomComponent.ImportanceView.Index);
      emailWriter.WriteLine(atomComponent.SensitivityView.Index);
      emailWriter.WriteLine(atomComponent.AddDefaultSignatureView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.RequestDeliveryReceiptView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.RequestReadReceiptView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.NoForwardView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.NoReplyView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.NoReplyAllView ? "1" : "0");
      emailWriter.WriteLine(atomComponent.DeleteAfterSendView ? "1" : "0");
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after writing flags");

      emailWriter.WriteLine("END TEMPLATE");
      emailWriter.WriteLine("BEGIN RECIPIENTS");
      // valid is true when no action is set, or when the matching action preset asks for its
      // settings dialog. In that case the user can edit To, CC and BCC before the send.
      if (valid == true)
      {
        // The dialog receives the inverse of ShowWindowView, and it takes mainWindow's icon and
        // centres over it.
        EmailDataWindow win = new EmailDataWindow(!atomComponent.ShowWindowView)
        {
          Icon = mainWindow.Icon,
          WindowStartupLocation = WindowStartupLocation.CenterOwner,
          Owner = mainWindow
        };
        EmailDataViewModel dataContext = win.DataContext as EmailDataViewModel;
        dataContext.ToAddress = atomComponent.ToAddressView;
        dataContext.CCAddress = atomComponent.CCAddressView;
        dataContext.BCCAddress = atomComponent.BCCAddressView;
        // The From field is disabled in the dialog; the From value always comes from
        // FromAddressView.
        dataContext.EnableFromAddress = false;
        // RecipientsLabel serves as a format string whose placeholder receives the current
        // preset's name.
        dataContext.RecipientsLabel = string.Format(dataContext.RecipientsLabel, atomComponent.CurrentPreset.Metadata.Name);
        dataContext.SendEmailLabel = atomComponent.ShowWindowView ? res["OpenEmailLabel"].ToString() : res["SendEmailLabel"].ToString();
        // If the dialog is cancelled or closed (ShowDialog returns false or null), the handler
        // returns here. END RECIPIENTS is not written and the executable does not start.
        if (win.ShowDialog() != true)
          return;
        // All four addresses go on one line joined by single backslashes. For example, From "a@x",
        // To "b@y" and empty CC and BCC give "a@x\b@y\\". When macros are on, each part is
        // expanded on its own.
        if (macroFeature)
          emailWriter.WriteLine(converter.Convert(new object[] { atomComponent.FromAddressView, atomComponent.GlobalValues }, null, null, null) + "\\" + converter.Convert(new object[] { dataContext.ToAddress, atomComponent.GlobalValues }, null, null, null) + "\\" + converter.Convert(new object[] { dataContext.CCAddress, atomComponent.GlobalValues }, null, null, null) + "\\" + converter.Convert(new object[] { dataContext.BCCAddress, atomComponent.GlobalValues }, null, null, null));
        else
          emailWriter.WriteLine(atomComponent.FromAddressView + "\\" + dataContext.ToAddress + "\\" + dataContext.CCAddress + "\\" + dataContext.BCCAddress);
      }
      else
      {
        // Without the dialog, the stored To, CC and BCC view values are written in the same
        // four-part layout.
        if (macroFeature)
          emailWriter.WriteLine(converter.Convert(new object[] { atomComponent.FromAddressView, atomComponent.GlobalValues }, null, null, null) + "\\" + converter.Convert(new object[] { atomComponent.ToAddressView, atomComponent.GlobalValues }, null, null, null) + "\\" + converter.Convert(new object[] { atomComponent.CCAddressView, atomComponent.GlobalValues }, null, null, null) + "\\" + converter.Convert(new object[] { atomComponent.BCCAddressView, atomComponent.GlobalValues }, null, null, null));
        else
          emailWriter.WriteLine(atomComponent.FromAddressView + "\\" + atomComponent.ToAddressView + "\\" + atomComponent.CCAddressView + "\\" + atomComponent.BCCAddressView);
      }
      emailWriter.WriteLine("END RECIPIENTS");
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after writing recipients");

      emailWriter.WriteLine("END EMAIL");
      // Close flushes the buffered text and releases the file before the executable opens it.
      emailWriter.Close();

      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: before running outlook email exe");
      // When isServer is false, the printer is given a host prefix. For example, host "PC1" and
      // printer "P" give \\PC1\P; on a server the bare printer name is kept.
      string printer = atomComponent.GlobalValues["printer"].ToString();
      if (!System.Convert.ToBoolean(atomComponent.GlobalValues["isServer"].ToString()))
        printer = "\\\\" + atomComponent.GlobalValues["host"].ToString() + "\\" + printer;
      System.Diagnostics.ProcessStartInfo pri = new System.Diagnostics.ProcessStartInfo();
      // guiPath is joined by plain concatenation, so it must already end with a path separator.
      pri.FileName = atomComponent.GlobalValues["guiPath"].ToString() + "OutlookEmail.exe";
      // Arguments are space-separated *name=value pairs: the temp file path, oemID, port and the
      // printer name computed above.
      pri.Arguments = "*file=" + emailStream.Name + " *oem=" + atomComponent.GlobalValues["oemID"].ToString() + " *port=" + atomComponent.GlobalValues["port"].ToString() + " *printer=" + printer;
      pri.UseShellExecute = true;
      pri.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
      System.Diagnostics.Process ex = System.Diagnostics.Process.Start(pri);

      // WaitForExit blocks this UI handler until the process ends, so the temp file is not deleted
      // while it may still be read. The exit code is only logged.
      ex.WaitForExit();
      var exitCode = ex.ExitCode;

      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after returning from outlook email exe with code:" + exitCode.ToString());
      System.IO.File.Delete(emailStream.Name);
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "TestOutlookButton_Click: after deleting outlook file");
    }

    /// <summary>
    /// Shows an error box and returns null when the settings cannot be sent. Otherwise it returns
    /// showSettings, which the click handler uses to decide whether to show the recipients dialog.
    /// </summary>
    private bool? ValidateEmail(ResourceDictionary resources, Window mainWindow)
    {
      var mapiData = (DataContext as EmailOutlookComponent).logMonitor;
      var showSettings = true;
      EmailOutlookComponent atomComponent = DataContext as EmailOutlookComponent;
      // An attachment with password protection needs a non-empty zip password. This check reads
      // the view values, not the stored preset.
      if (atomComponent.PasswordProtectionView && string.IsNullOrEmpty(atomComponent.ZipPasswordView))
      {
        var messageBox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Message, CustomControls.MessageBoxWindow.BoxType.Ok)
        {
          MessageCaption = mainWindow.Title,
          MessageText = resources["EmptyEmailAttachPassword"].ToString(),
          Owner = mainWindow,
          WindowStartupLocation = WindowStartupLocation.CenterOwner,
          Icon = mainWindow.Icon
        };
        messageBox.ShowDialog();
        return null;
      }

      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "ValidateEmail: before getting action global value");
      // The "action" global is compared with Equals against the Id of each referenced action
      // preset.
      var action = atomComponent.GlobalValues["action"];
      ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "ValidateEmail: after getting action global value");
      if (action != null)
      {
        ServiceClient.Utils.WriteLog(mapiData.LogModules, mapiData.ModuleID, mapiData.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName((new System.Diagnostics.StackFrame(true)).GetFileName()), (new System.Diagnostics.StackFrame(true)).GetFileLineNumber(), "TRACE", "ValidateEmail: action value is not null");
        // Every match overwrites showSettings, so with duplicate ids the last match wins; with no
        // match it stays true. A matching preset must be an ActionPreset, since the cast result is
        // dereferenced.
        foreach (Preset preset in atomComponent.CurrentPreset.References[Semantics.ACTION])
        {
          if (preset.Id.Equals(action))
            showSettings = (preset as NovaPDFComponent.ActionComponentNamespace.ActionPreset).ShowSettingsDlg;
        }
      }

      // This check reads the stored preset, not the view values. It fails only when the preset
      // neither opens the email window nor has a To address and the action suppresses the settings
      // dialog, so no recipient would be supplied.
      if (!(atomComponent.CurrentPreset as EmailOutlookPreset).ShowWindow && string.IsNullOrEmpty((atomComponent.CurrentPreset as EmailOutlookPreset).ToAddress) && !showSettings)
      {
        var messageBox = new CustomControls.MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Message, CustomControls.MessageBoxWindow.BoxType.Ok)
        {
          MessageCaption = mainWindow.Title,
          MessageText = resources["EmptyEmailError"].ToString(),
          Owner = mainWindow,
          WindowStartupLocation = WindowStartupLocation.CenterOwner,
          Icon = mainWindow.Icon
        };
        messageBox.ShowDialog();
        return null;
      }
      return showSettings;
    }
  }
}
