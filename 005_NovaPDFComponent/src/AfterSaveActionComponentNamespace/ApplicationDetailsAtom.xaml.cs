/*
 * Code-behind for the WPF panel where the user picks the application to run after saving. Browse
 * expands environment variables and macros in the typed path, then uses the result to seed an
 * open-file dialog. The macro button builds a context menu once. Its items insert macro tokens at
 * the caret. The key-down and text-changed handlers share a flag that separates typed edits from
 * other text changes. Every handler reads GlobalValues through a DataContext cast to
 * AfterSaveActionComponent.
 */
using System;
using System.Windows;
using WAFramework;
using System.IO;
using System.Windows.Input;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
  /// <summary>
  /// Interaction logic for ApplicationDetailsAtom.xaml
  /// </summary>
  public partial class ApplicationDetailsAtom : Atom
  {
    public ApplicationDetailsAtom()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The dialog is seeded one of three ways: an existing full path gives its folder and file
    /// name, a bare name found in the default files folder gives that folder, and anything else
    /// falls back to the user's Personal folder.
    /// </summary>
    private void BrowseClick(object sender, RoutedEventArgs e)
    {
      // Configure open file dialog box 
      Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

      dlg.DefaultExt = ".exe";
      dlg.Filter = "Applications (*.exe)|*.exe|All Files (*.*)|*.*";
      try
      {
        // if there's a file suggest it as the file to load
        if (FileNameBox.Text != null)
        {
          // Environment variables are expanded before the product macros. This uses the oemID,
          // isServer and filesPath entries from GlobalValues.
          string fileName = System.Environment.ExpandEnvironmentVariables(FileNameBox.Text);
          fileName = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(fileName, (this.DataContext as AfterSaveActionComponent).GlobalValues["oemID"].ToString(),
                                                             Convert.ToBoolean((this.DataContext as AfterSaveActionComponent).GlobalValues["isServer"]), (this.DataContext as AfterSaveActionComponent).GlobalValues["filesPath"].ToString());
          if (fileName != string.Empty)
          {
            // Example: "C:\Tools\app.exe" gives i = 8, so the folder is "C:\Tools" and the file
            // name is "app.exe" (length 16 - 8 - 1 = 7).
            int i = fileName.LastIndexOf(@"\");
            // An index of 0 (leading backslash) or -1 (no backslash at all) is handled as a bare
            // file name in the branch below.
            if ((i > 0))
            {
              if (System.IO.File.Exists(fileName))
              {
                  dlg.InitialDirectory = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(fileName.Substring(0, i), 
                                                                      (this.DataContext as AfterSaveActionComponent).GlobalValues["oemID"].ToString(),
                                                                      Convert.ToBoolean((this.DataContext as AfterSaveActionComponent).GlobalValues["isServer"]), (this.DataContext as AfterSaveActionComponent).GlobalValues["filesPath"].ToString());
                dlg.FileName = fileName.Substring(i + 1, fileName.Length - i - 1);
              }
              else
              {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.FileName = string.Empty;
              }
            }
            else
            {
              // A bare name is looked up inside the folder that the DefaultFiles macro expands to.
              string defaultPath = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(NovaPDFUtils.NovaUtil.MacroTemplates.DefaultFiles, 
                                                                  (this.DataContext as AfterSaveActionComponent).GlobalValues["oemID"].ToString(),
                                                                  Convert.ToBoolean((this.DataContext as AfterSaveActionComponent).GlobalValues["isServer"]), (this.DataContext as AfterSaveActionComponent).GlobalValues["filesPath"].ToString());
              if (System.IO.File.Exists(defaultPath + "\\" + fileName))
              {
                dlg.InitialDirectory = defaultPath;
                dlg.FileName = fileName;
              }
              else
              {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.FileName = string.Empty;
              }
            }
          }
          else
          {
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dlg.FileName = string.Empty;
          }
        }
      }
      catch
      {
        // Reached if any lookup above throws, for example a missing GlobalValues key or a
        // DataContext that is not an AfterSaveActionComponent.
        dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        dlg.FileName = string.Empty;
      }
      // Show open file dialog box 
      bool? result = dlg.ShowDialog(); 
      // Process open file dialog box results 
      if (result == true) 
      { 
        FileNameBox.Text = dlg.FileName;
        // Pushes the chosen path into the bound source at once. Setting Text from code alone does
        // not guarantee that under every binding update trigger.
        FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
      }
    }

    /// <summary>
    /// The menu is built on the first click only and cached in RunAppMacroButton.ContextMenu. Later
    /// clicks just reopen it. Only the workstation, user name, domain, printer name and profile
    /// name macros are shown.
    /// </summary>
    private void MacroButton_Click(object sender, RoutedEventArgs e)
    {
      if (RunAppMacroButton.ContextMenu == null)
      {
        MacroContextMenu macroContextMenu = new MacroContextMenu()
        {
          PageIndexVisibility = Visibility.Collapsed,
          PageCountVisibility = Visibility.Collapsed,
          DocumentNameVisibility = Visibility.Collapsed,
          DocumentTitleVisibility = Visibility.Collapsed,
          DocumentSubjectVisibility = Visibility.Collapsed,
          DocumentAuthorVisibility = Visibility.Collapsed,
          DateVisibility = Visibility.Collapsed,
          YearVisibility = Visibility.Collapsed,
          MonthVisibility = Visibility.Collapsed,
          DayVisibility = Visibility.Collapsed,
          TimeVisibility = Visibility.Collapsed,
          HourVisibility = Visibility.Collapsed,
          MinuteVisibility = Visibility.Collapsed,
          SecondVisibility = Visibility.Collapsed,
          CounterVisibility = Visibility.Collapsed,
          WorkstationVisibility = Visibility.Visible,
          UserNameVisibility = Visibility.Visible,
          DomainVisibility = Visibility.Visible,
          PDFFileNameVisibility = Visibility.Collapsed,
          ApplicationNameVisibility = Visibility.Collapsed,
          PrinterNameVisibility = Visibility.Visible,
          ProfileNameVisibility = Visibility.Visible,
        };
        // Custom macro delimiters are applied only when both macroStart and macroEnd exist.
        // Otherwise the menu keeps its own defaults.
        if ((this.DataContext as AfterSaveActionComponent).GlobalValues != null && (this.DataContext as AfterSaveActionComponent).GlobalValues.ContainsKey("macroStart")
          && (this.DataContext as AfterSaveActionComponent).GlobalValues.ContainsKey("macroEnd"))
        {
          macroContextMenu.MacroStart = (this.DataContext as AfterSaveActionComponent).GlobalValues["macroStart"].ToString();
          macroContextMenu.MacroEnd = (this.DataContext as AfterSaveActionComponent).GlobalValues["macroEnd"].ToString();
        }
        // The menu is taken from the MacroContextMenu's resources. Its DataContext is the
        // MacroContextMenu object that holds the visibility and delimiter settings set above.
        RunAppMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as ContextMenu;
        RunAppMacroButton.ContextMenu.DataContext = macroContextMenu;

        // Handlers are attached only while the menu is first built, so each MenuItem gets exactly
        // one Click handler. Entries that are not MenuItems are skipped.
        foreach (var item in RunAppMacroButton.ContextMenu.Items)
        {
          if (item is MenuItem)
            (item as MenuItem).Click += MacroMenuItem_Click;
        }
      }
      if (RunAppMacroButton.ContextMenu != null)
      {
        RunAppMacroButton.ContextMenu.PlacementTarget = RunAppMacroButton;
        RunAppMacroButton.ContextMenu.IsOpen = true;
        (this.DataContext as AfterSaveActionComponent).OnChangedValue(RunAppMacroButton.ContextMenu);
      }
    }

    /// <summary>
    /// A menu item's Tag holds its macro text in square brackets. When both delimiter keys exist,
    /// every "[" and "]" is replaced. For example, "[X]" with start "&lt;" and end "&gt;" becomes
    /// "&lt;X&gt;".
    /// </summary>
    private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
    {
      MenuItem menuItem = sender as MenuItem;

      if (menuItem != null)
      {
        string clickedItem = menuItem.Tag.ToString();

        if ((this.DataContext as AfterSaveActionComponent).GlobalValues != null && (this.DataContext as AfterSaveActionComponent).GlobalValues.ContainsKey("macroStart")
          && (this.DataContext as AfterSaveActionComponent).GlobalValues.ContainsKey("macroEnd"))
        {

          clickedItem = clickedItem.Replace("[", (this.DataContext as AfterSaveActionComponent).GlobalValues["macroStart"].ToString());
          clickedItem = clickedItem.Replace("]", (this.DataContext as AfterSaveActionComponent).GlobalValues["macroEnd"].ToString());
        }
        int caretIndex = FileNameBox.CaretIndex;
        FileNameBox.Text = FileNameBox.Text.Insert(caretIndex, clickedItem);
        FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        // The caret moves past the inserted text: with the caret at 4 and a 6-character macro, it
        // ends at 10.
        FileNameBox.CaretIndex = caretIndex + clickedItem.Length;
      }
    }

    /// <summary>
    /// Set by any key press in the box and cleared by the next TextChanged event. Text changes not
    /// preceded by a key press, such as the code-driven updates from Browse or a macro insertion,
    /// are marked Handled.
    /// </summary>
    bool suggestAutocompletion;
    private void FileNameBox_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      suggestAutocompletion = true;
    }

    private void FileNameBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      if (!suggestAutocompletion)
      {
        e.Handled = true;
      }
      else
      {
        suggestAutocompletion = false;
      }
    }
  }
}
