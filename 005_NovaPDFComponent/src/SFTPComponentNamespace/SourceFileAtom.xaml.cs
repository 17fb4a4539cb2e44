/*
 * A WPF control for editing a source file path. The user can type into the text box, insert macros
 * from a context menu that is built on first use, or pick a file in a Windows Forms open dialog.
 * Every text change is written back to the binding source at once. The handlers read macro
 * delimiters and path-expansion settings from the GlobalValues dictionary of the DataContext, cast
 * to SFTPComponent.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using WAFramework;
using System.IO;
using NovaPDFUtils.NovaUtil;
using NovaPDFUtils.AutoCompletion;

namespace NovaPDFComponent.SFTPComponentNamespace
{
    /// <summary>
    /// Interaction logic for SourceFileAtom.xaml
    /// </summary>
    public partial class SourceFileAtom : Atom
    {
        /// <summary>
        /// Becomes true after the first TextChanged has moved the caret to the end of the text, so
        /// later changes leave the caret where the user put it.
        /// </summary>
        private bool _isCursorPositionForFileTextBoxInitialized;
        /// <summary>
        /// Set by PreviewKeyDown and cleared by the next TextChanged. It tells a keystroke edit
        /// apart from changes made in code, such as a macro insert or a browsed file.
        /// </summary>
        private bool suggestAutocompletion;

        /// <summary>
        /// This constructor will initialize also the design components of the control
        /// </summary>
        public SourceFileAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu is built only while the button has no ContextMenu, so click handlers are
        /// attached once and later clicks just reopen the same menu.
        /// </summary>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            if (SourceFileMacroButton.ContextMenu == null)
            {
                MacroContextMenu newMacroContextMenu = new MacroContextMenu();
                // The page, counter and document title, subject and author macros are hidden. The
                // document name, date and time parts, workstation, user, domain, file,
                // application, printer and profile macros are shown.
                newMacroContextMenu.PageIndexVisibility = Visibility.Collapsed;
                newMacroContextMenu.PageCountVisibility = Visibility.Collapsed;
                newMacroContextMenu.DocumentNameVisibility = Visibility.Visible;
                newMacroContextMenu.DocumentTitleVisibility = Visibility.Collapsed;
                newMacroContextMenu.DocumentSubjectVisibility = Visibility.Collapsed;
                newMacroContextMenu.DocumentAuthorVisibility = Visibility.Collapsed;
                newMacroContextMenu.DateVisibility = Visibility.Visible;
                newMacroContextMenu.YearVisibility = Visibility.Visible;
                newMacroContextMenu.MonthVisibility = Visibility.Visible;
                newMacroContextMenu.DayVisibility = Visibility.Visible;
                newMacroContextMenu.TimeVisibility = Visibility.Visible;
                newMacroContextMenu.HourVisibility = Visibility.Visible;
                newMacroContextMenu.MinuteVisibility = Visibility.Visible;
                newMacroContextMenu.SecondVisibility = Visibility.Visible;
                newMacroContextMenu.CounterVisibility = Visibility.Collapsed;
                newMacroContextMenu.WorkstationVisibility = Visibility.Visible;
                newMacroContextMenu.UserNameVisibility = Visibility.Visible;
                newMacroContextMenu.DomainVisibility = Visibility.Visible;
                newMacroContextMenu.PDFFileNameVisibility = Visibility.Visible;
                newMacroContextMenu.ApplicationNameVisibility = Visibility.Visible;
                newMacroContextMenu.PrinterNameVisibility = Visibility.Visible;
                newMacroContextMenu.ProfileNameVisibility = Visibility.Visible;

                // Custom delimiters are copied only when both macroStart and macroEnd keys exist;
                // otherwise MacroStart and MacroEnd are not set here.
                if ((this.DataContext as SFTPComponent).GlobalValues != null)
                    if ((this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        newMacroContextMenu.MacroStart = (this.DataContext as SFTPComponent).GlobalValues["macroStart"].ToString();
                        newMacroContextMenu.MacroEnd = (this.DataContext as SFTPComponent).GlobalValues["macroEnd"].ToString();
                    }

                // The menu is taken from the resources of the MacroContextMenu object, and that
                // object becomes the menu's DataContext, so the properties set above are reachable
                // from the menu.
                SourceFileMacroButton.ContextMenu = newMacroContextMenu.FindResource("macroContextMenu") as ContextMenu;
                SourceFileMacroButton.ContextMenu.DataContext = newMacroContextMenu;

                // Only MenuItem entries get the click handler; any other element in the menu is
                // skipped.
                foreach (UIElement item in SourceFileMacroButton.ContextMenu.Items)
                {
                    if (item is System.Windows.Controls.MenuItem)
                    {
                        (item as System.Windows.Controls.MenuItem).Click += new System.Windows.RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }
            if (SourceFileMacroButton.ContextMenu != null)
            {
                SourceFileMacroButton.ContextMenu.PlacementTarget = SourceFileMacroButton;
                SourceFileMacroButton.ContextMenu.IsOpen = true;
                (DataContext as SFTPComponent).OnChangedValue(SourceFileMacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// Inserts the clicked item's Tag text at the caret and pushes the new text to the binding
        /// source.
        /// </summary>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem m = sender as System.Windows.Controls.MenuItem;
            if (m != null)
            {
                string insertText = m.Tag.ToString();

                if ((this.DataContext as SFTPComponent).GlobalValues != null)
                    if ((this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        // The Tag text uses square brackets as delimiters, and each bracket is
                        // swapped for the configured one. With macroStart "<" and macroEnd ">",
                        // "[Date]" becomes "<Date>".
                        insertText = insertText.Replace("[", (this.DataContext as SFTPComponent).GlobalValues["macroStart"].ToString());
                        insertText = insertText.Replace("]", (this.DataContext as SFTPComponent).GlobalValues["macroEnd"].ToString());
                    }

                // Example: with text "C:\out\" and the caret at 7, inserting "[User]" gives
                // "C:\out\[User]", and the caret is put back at 7 + 6 = 13.
                int pos = SourceFileTextBox.CaretIndex;
                SourceFileTextBox.Text = SourceFileTextBox.Text.Insert(pos, insertText);
                SourceFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Assigning Text moves the caret, so it is placed right after the inserted text.
                SourceFileTextBox.CaretIndex = pos + insertText.Length;
            }

        }

        private void SourceFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each change goes to the bound source immediately, without waiting for the binding's
            // own update trigger.
            SourceFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();


            // Runs only on the first TextChanged: the caret is moved to the end of whatever text
            // is there, and the flag keeps this from happening again.
            if (!this._isCursorPositionForFileTextBoxInitialized)
            {
                SourceFileTextBox.CaretIndex = SourceFileTextBox.Text.Length;
                this._isCursorPositionForFileTextBoxInitialized = true;
            }

            // A change without a preceding key press is marked handled. A keystroke-driven change
            // passes through once and resets the flag for the next one.
            if (!this.suggestAutocompletion)
            {
                e.Handled = true;
                return;
            }

            this.suggestAutocompletion = false;
        }

        /// <summary>
        /// Opens a file dialog placed at the current path when it resolves to an existing file, and
        /// otherwise at the user's Documents folder. A file picked with OK replaces the text.
        /// </summary>
        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog OpenFile = new System.Windows.Forms.OpenFileDialog();
            try
            {
                if (this.DataContext != null)
                {
                    try
                    {
                        if (SourceFileTextBox.Text != null)
                        {
                            // Environment variables are expanded first, then macros, using oemID,
                            // isServer and filesPath. If any of these keys is missing, an
                            // exception is thrown and the catch below falls back to Documents.
                            string sourceFileMacroString = System.Environment.ExpandEnvironmentVariables(SourceFileTextBox.Text);

                            sourceFileMacroString = MacroTemplates.ExpandMacro(sourceFileMacroString,
                                                                               (this.DataContext as SFTPComponent).GlobalValues["oemID"].ToString(),
                                                                               Convert.ToBoolean((this.DataContext as SFTPComponent).GlobalValues["isServer"]),
                                                                               (this.DataContext as SFTPComponent).GlobalValues["filesPath"].ToString());

                            if (sourceFileMacroString != string.Empty)
                            {
                                // Example: for "C:\Docs\a.pdf", separator is 7, giving the
                                // directory "C:\Docs" and the file name of 13 - 7 - 1 = 5
                                // characters, "a.pdf". A backslash only at index 0, or none at
                                // all, goes to the else branch, which treats the text as a bare
                                // file name.
                                int separator = sourceFileMacroString.LastIndexOf("\\");
                                if (separator > 0)
                                {
                                    if (File.Exists(sourceFileMacroString))
                                    {
                                        // Only the directory part is passed through macro
                                        // expansion a second time.
                                        OpenFile.InitialDirectory = MacroTemplates.ExpandMacro(sourceFileMacroString.Substring(0, separator),
                                                                                               (this.DataContext as SFTPComponent).GlobalValues["oemID"].ToString(),
                                                                                               Convert.ToBoolean((this.DataContext as SFTPComponent).GlobalValues["isServer"]),
                                                                                               (this.DataContext as SFTPComponent).GlobalValues["filesPath"].ToString());
                                        OpenFile.FileName = sourceFileMacroString.Substring(separator + 1, sourceFileMacroString.Length - separator - 1);
                                    }
                                    else
                                    {
                                        OpenFile.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                        OpenFile.FileName = string.Empty;
                                    }
                                }
                                else
                                {
                                    // A bare name is looked for in the DefaultFiles location,
                                    // expanded with the same settings. It is preselected only if
                                    // the joined path exists.
                                    string sourceFilePath = MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles,
                                                                                       (this.DataContext as SFTPComponent).GlobalValues["oemID"].ToString(),
                                                                                       Convert.ToBoolean((this.DataContext as SFTPComponent).GlobalValues["isServer"]),
                                                                                       (this.DataContext as SFTPComponent).GlobalValues["filesPath"].ToString());
                                    if (File.Exists(sourceFilePath + "\\" + sourceFileMacroString))
                                    {
                                        OpenFile.InitialDirectory = sourceFilePath;
                                        OpenFile.FileName = sourceFileMacroString;
                                    }
                                    else
                                    {
                                        OpenFile.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                        OpenFile.FileName = string.Empty;
                                    }
                                }
                            }
                            else
                            {
                                OpenFile.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                OpenFile.FileName = string.Empty;
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while resolving the path leaves the dialog at Documents with
                        // no file name.
                        OpenFile.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        OpenFile.FileName = string.Empty;
                    }
                }
                else
                {
                    OpenFile.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    OpenFile.FileName = string.Empty;
                }
            }
            catch
            {
                OpenFile.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                OpenFile.FileName = string.Empty;
            }
            // Cancelling the dialog leaves the text box unchanged.
            if (OpenFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SourceFileTextBox.Text = OpenFile.FileName;
                SourceFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private void SourceFileTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Fires before the key changes the text, so the TextChanged that follows sees the flag
            // set.
            this.suggestAutocompletion = true;
        }
    }
}
