/*
 * Code-behind for an overlay file picker made of a text box holding a PDF path, a browse button
 * and a macro button. BrowseClick expands environment variables and macros in the current text to
 * pick the open-file dialog's start folder and file. Macro expansion uses the oemID, isServer and
 * filesPath entries of the OverlaysComponent's GlobalValues. MacroClick builds a macro context
 * menu and MacroMenuItem_Click inserts the chosen macro at the caret. Both write the new text to
 * the binding source themselves, and the key-down and text-changed handlers share one flag.
 */
using NovaPDFUtils.NovaUtil;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using WAFramework;
using NovaPDFUtils.AutoCompletion;

namespace NovaPDFComponent.OverlaysComponentNamespace
{
    /// <summary>
    /// Interaction logic for OverlayFileAtom.xaml
    /// </summary>
    public partial class OverlayFileAtom : Atom
    {
        //helper variable
        private bool suggestAutocompletion;
        public OverlayFileAtom()
        {
            InitializeComponent();
        }

        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.DefaultExt = ".pdf";
            fileDialog.Filter = "PDF documents (.pdf)|*.pdf";

            try
            {
                // Every branch below sets the dialog's InitialDirectory and FileName. When no
                // usable existing file is found, they fall back to the user's Personal folder with
                // an empty name.
                if (FileNameBox.Text!=null)
                {
                    // Environment variables are expanded first, then macros, so the result can be
                    // checked with File.Exists. It needs the DataContext to be an
                    // OverlaysComponent whose GlobalValues supplies all three keys.
                    string filePath = System.Environment.ExpandEnvironmentVariables(FileNameBox.Text);
                    filePath = MacroTemplates.ExpandMacro(filePath,
                                                      (DataContext as OverlaysComponent).GlobalValues["oemID"].ToString(),
                                                      Convert.ToBoolean((DataContext as OverlaysComponent).GlobalValues["isServer"]),
                                                      (DataContext as OverlaysComponent).GlobalValues["filesPath"].ToString());
                    if (filePath != string.Empty)
                    {
                        // The last backslash splits folder from name: for "C:\Docs\a.pdf" the
                        // index is 7, giving folder "C:\Docs" and name "a.pdf". An index of -1 or
                        // 0 takes the else branch below.
                        int index = filePath.LastIndexOf("\\");
                        if (index > 0)
                        {
                            if (File.Exists(filePath))
                            {
                                fileDialog.InitialDirectory = MacroTemplates.ExpandMacro(filePath.Substring(0, index),
                                                                                        (DataContext as OverlaysComponent).GlobalValues["oemID"].ToString(),
                                                                                        Convert.ToBoolean((DataContext as OverlaysComponent).GlobalValues["isServer"]),
                                                                                        (DataContext as OverlaysComponent).GlobalValues["filesPath"].ToString());

                                fileDialog.FileName = filePath.Substring(index + 1, filePath.Length - index - 1);
                            }
                            else
                            {
                                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                fileDialog.FileName = string.Empty;
                            }
                        }
                        else
                        {
                            // A path with no backslash past its first character is treated as a
                            // bare name inside the expanded MacroTemplates.DefaultFiles folder.
                            string defaultDir = MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles,
                                                                                        (DataContext as OverlaysComponent).GlobalValues["oemID"].ToString(),
                                                                                        Convert.ToBoolean((DataContext as OverlaysComponent).GlobalValues["isServer"]),
                                                                                        (DataContext as OverlaysComponent).GlobalValues["filesPath"].ToString());
                            if (File.Exists(defaultDir + "\\" + filePath))
                            {
                                fileDialog.InitialDirectory = defaultDir;
                                fileDialog.FileName = filePath;
                            }
                            else
                            {
                                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                fileDialog.FileName = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        fileDialog.FileName = string.Empty;
                    }
                }
            }
            catch
            {
                // Any exception while reading the text box, GlobalValues or the file system ends
                // here, so the dialog still opens at the Personal folder.
                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                fileDialog.FileName = string.Empty;
            }

            if (fileDialog.ShowDialog() == true)
            {
                FileNameBox.Text = fileDialog.FileName;
                // Pushes the chosen path to the bound source at once instead of waiting for the
                // binding's own update trigger.
                FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }      

        private void FileNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag is set by PreviewKeyDown, so a change that follows a key press is left
            // unhandled and resets the flag. Any other change is marked handled, which stops the
            // TextChanged event from bubbling further.
            if (suggestAutocompletion) { suggestAutocompletion = false; return; }
            e.Handled = true;
        }

        private void FileNameBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks the next TextChanged as coming from typing; see FileNameBox_TextChanged.
            suggestAutocompletion = true;
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            OverlaysComponent component = DataContext as OverlaysComponent;

            // The menu is built once and cached on the button, so later clicks reuse it and the
            // item Click handlers below are attached only once.
            if (OverlayFileMacroButton.ContextMenu == null)
            {
                MacroContextMenu macroContextMenu = new MacroContextMenu();

                #region MacroContextMenu Visibility properties
                macroContextMenu.PageIndexVisibility = Visibility.Collapsed;
                macroContextMenu.PageCountVisibility = Visibility.Collapsed;
                macroContextMenu.DocumentNameVisibility = Visibility.Visible;
                macroContextMenu.DocumentTitleVisibility = Visibility.Collapsed;
                macroContextMenu.DocumentSubjectVisibility = Visibility.Collapsed;
                macroContextMenu.DocumentAuthorVisibility = Visibility.Collapsed;
                macroContextMenu.DateVisibility = Visibility.Visible;
                macroContextMenu.YearVisibility = Visibility.Visible;
                macroContextMenu.MonthVisibility = Visibility.Visible;
                macroContextMenu.DayVisibility = Visibility.Visible;
                macroContextMenu.TimeVisibility = Visibility.Visible;
                macroContextMenu.HourVisibility = Visibility.Visible;
                macroContextMenu.MinuteVisibility = Visibility.Visible;
                macroContextMenu.SecondVisibility = Visibility.Visible;
                macroContextMenu.CounterVisibility = Visibility.Collapsed;
                macroContextMenu.WorkstationVisibility = Visibility.Visible;
                macroContextMenu.UserNameVisibility = Visibility.Visible;
                macroContextMenu.DomainVisibility = Visibility.Visible;
                macroContextMenu.PDFFileNameVisibility = Visibility.Collapsed;
                macroContextMenu.ApplicationNameVisibility = Visibility.Visible;
                macroContextMenu.PrinterNameVisibility = Visibility.Visible;
                macroContextMenu.ProfileNameVisibility = Visibility.Visible;
                #endregion
                // Custom macro delimiters are applied only when both start and end are configured;
                // otherwise the menu keeps its own defaults.
                if (component.GlobalValues != null &&
                    component.GlobalValues.ContainsKey("macroStart") &&
                    component.GlobalValues.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart = (component.GlobalValues)["macroStart"].ToString();
                    macroContextMenu.MacroEnd = (component.GlobalValues)["macroEnd"].ToString();
                }

                // The ContextMenu comes from a resource of the MacroContextMenu object and takes
                // that object as DataContext, so it can bind to the visibility and delimiter
                // settings above.
                OverlayFileMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as System.Windows.Controls.ContextMenu;
                OverlayFileMacroButton.ContextMenu.DataContext = macroContextMenu;
                foreach (UIElement element in OverlayFileMacroButton.ContextMenu.Items)
                {
                    MenuItem item = element as MenuItem;
                    if (item != null)
                    {
                        // Only MenuItem entries get the handler; other elements such as separators
                        // are skipped.
                        item.Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
               
            }

            if (OverlayFileMacroButton.ContextMenu != null)
            {
                OverlayFileMacroButton.ContextMenu.PlacementTarget = OverlayFileMacroButton;
                OverlayFileMacroButton.ContextMenu.IsOpen = true;
                // Notifies the component that the menu was opened.
                component.OnChangedValue(OverlayFileMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The item's Tag holds the macro text written with square brackets.
                string header = item.Tag.ToString();
                OverlaysComponent component = DataContext as OverlaysComponent;
                if (component.GlobalValues != null &&
                   component.GlobalValues.ContainsKey("macroStart") &&
                   component.GlobalValues.ContainsKey("macroEnd"))
                {
                    // Every "[" and "]" is swapped for the configured delimiters: with start "<"
                    // and end ">", "[X]" becomes "<X>".
                    header = header.Replace("[", component.GlobalValues["macroStart"].ToString());
                    header = header.Replace("]", component.GlobalValues["macroEnd"].ToString());
                }

                int position = FileNameBox.CaretIndex;
                // The macro goes in at the caret: text "ab" with caret 1 and header "<X>" gives
                // "a<X>b".
                FileNameBox.Text = FileNameBox.Text.Insert(position, header);

                FileNameBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // Places the caret just after the inserted macro, position 4 in the example above.
                // This must come after the Text assignment, which moves the caret.
                FileNameBox.CaretIndex = position + header.Length;
            }
        }
    }
}
