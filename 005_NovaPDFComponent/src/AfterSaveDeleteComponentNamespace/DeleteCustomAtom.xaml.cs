/*
 * Code-behind for a WPF atom where the user names a custom file by typing a path that may contain
 * macros, inserting macros from a context menu, or choosing a file in an Open File dialog. Each
 * handler reaches the owning AfterSaveDeleteComponent through DataContext and reads its
 * GlobalValues dictionary for the macro delimiters and for the "oemID", "isServer" and "filesPath"
 * values that macro expansion needs. Any text written into CustomFileTextBox is pushed to its
 * bound source straight away. Two flags work with the text box: one puts the caret at the end on
 * the first text change, and the other is set by a key press and cleared by the next text change.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NovaPDFUtils.AutoCompletion;
using NovaPDFUtils.NovaUtil;
using WAFramework;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace NovaPDFComponent.AfterSaveDeleteComponentNamespace
{
    /// <summary>
    /// Interaction logic for DeleteCustomAtom.xaml
    /// </summary>
    public partial class DeleteCustomAtom : Atom
    {
        #region ctors and members

        /// <summary>
        /// initialize the component
        /// </summary>
        public DeleteCustomAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// defines if the cursor position from the TextBox "File Name" was initialized
        /// </summary>
        private bool _isCursorPositionForFolderTextBoxInitialized = false;

        /// <summary>
        /// defines if autocompletion for the folder text box will be suggested
        /// </summary>
        private bool suggestAutocompletion = false;

        #endregion ctors and members

        #region event methods

        #region UI events

        /// <summary>
        /// "Macros" button clicked. Display macros context menu
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">event parameters</param>
        void MacroClick(object sender, RoutedEventArgs e)
        {
            // build the macro context menu
            if (DeleteCustomMacroButton.ContextMenu == null)
            {
                // The menu is built only on the first click and stored in the button's
                // ContextMenu, so later clicks reuse it. Document name, the date and time parts,
                // workstation, user, domain, PDF file name, application, printer and profile
                // macros are shown, while author, page index, page count, title, subject and
                // counter are hidden.
                MacroContextMenu macroMenu = new MacroContextMenu
                {
                    DocumentAuthorVisibility = Visibility.Collapsed,
                    PageIndexVisibility = Visibility.Collapsed,
                    PageCountVisibility = Visibility.Collapsed,
                    DocumentNameVisibility = Visibility.Visible,
                    DocumentTitleVisibility = Visibility.Collapsed,
                    DocumentSubjectVisibility = Visibility.Collapsed,
                    DateVisibility = Visibility.Visible,
                    YearVisibility = Visibility.Visible,
                    MonthVisibility = Visibility.Visible,
                    DayVisibility = Visibility.Visible,
                    TimeVisibility = Visibility.Visible,
                    HourVisibility = Visibility.Visible,
                    MinuteVisibility = Visibility.Visible,
                    SecondVisibility = Visibility.Visible,
                    CounterVisibility = Visibility.Collapsed,
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,
                    PDFFileNameVisibility = Visibility.Visible,
                    ApplicationNameVisibility = Visibility.Visible,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };
                if (((AfterSaveDeleteComponent) DataContext).GlobalValues != null)
                {
                    // The delimiters are replaced only when both keys exist, so a lone
                    // "macroStart" or "macroEnd" is ignored and the menu keeps its own values.
                    if (((AfterSaveDeleteComponent) DataContext).GlobalValues.ContainsKey("macroStart") &&
                        ((AfterSaveDeleteComponent) DataContext).GlobalValues.ContainsKey("macroEnd"))
                    {
                        macroMenu.MacroStart =
                            ((AfterSaveDeleteComponent) DataContext).GlobalValues["macroStart"].ToString();
                        macroMenu.MacroEnd = ((AfterSaveDeleteComponent) DataContext).GlobalValues["macroEnd"].ToString();
                    }
                }
                // The menu comes from macroMenu's resources, and macroMenu becomes its DataContext
                // so the menu's bindings to the visibility and delimiter settings resolve against
                // it.
                DeleteCustomMacroButton.ContextMenu = macroMenu.FindResource("macroContextMenu") as ContextMenu;
                DeleteCustomMacroButton.ContextMenu.DataContext = macroMenu;
                // Only MenuItem entries get the click handler and any other item is skipped.
                // Because this block runs once, each item gets exactly one handler.
                foreach (var item in DeleteCustomMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                        (item as MenuItem).Click += MacroMenuItem_Click;
                }
            }
            // Reached on every click, whether the menu was just built or reused.
            if (DeleteCustomMacroButton.ContextMenu != null)
            {
                DeleteCustomMacroButton.ContextMenu.PlacementTarget = DeleteCustomMacroButton;
                // The component is told about the opened menu through OnChangedValue.
                DeleteCustomMacroButton.ContextMenu.IsOpen = true;
                (DataContext as AfterSaveDeleteComponent).OnChangedValue(DeleteCustomMacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// custom macro menu item clicked
        /// update the file text box with the inserted macro
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">event parameters</param>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // Each item's Tag holds its macro written with square brackets.
                string macro = item.Tag.ToString();
                if (((AfterSaveDeleteComponent) DataContext).GlobalValues != null)
                {
                    if (((AfterSaveDeleteComponent) DataContext).GlobalValues.ContainsKey("macroStart")
                        && ((AfterSaveDeleteComponent) DataContext).GlobalValues.ContainsKey("macroEnd"))
                    {
                        // Every "[" and "]" is swapped for the configured delimiters. For example,
                        // with "<" and ">" as delimiters, a Tag of "[X]" becomes "<X>".
                        macro = macro.Replace("[",
                                              ((AfterSaveDeleteComponent) DataContext).GlobalValues["macroStart"]
                                                                                          .ToString());
                        macro = macro.Replace("]",
                                              ((AfterSaveDeleteComponent) DataContext).GlobalValues["macroEnd"]
                                                                                          .ToString());
                    }
                }
                // The macro goes in at the caret, and the caret is then moved past it. For
                // example, caret 3 and a 6-character macro leave the caret at 9.
                int pos = CustomFileTextBox.CaretIndex;
                CustomFileTextBox.Text = CustomFileTextBox.Text.Insert(pos, macro);
                // Writes the new text to the bound property now rather than waiting for the
                // binding's own update trigger.
                CustomFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                CustomFileTextBox.CaretIndex = pos + macro.Length;
            }
        }

        /// <summary>
        /// "Custom file..." browse button clicked
        /// show the Open File dialog box and initialize the text box if one is present
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">event parameters</param>
        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            // A Windows Forms dialog is used, so its result is checked against
            // System.Windows.Forms.DialogResult.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            // Any exception during setup leaves the dialog opening in the Personal folder with no
            // file name.
            try
            {
                if (DataContext != null)
                {
                    try
                    {
                        if (CustomFileTextBox.Text != null)
                        {
                            // Environment variables are expanded first, and then macros are
                            // expanded. A missing GlobalValues key throws, and the inner catch
                            // handles it.
                            string val = Environment.ExpandEnvironmentVariables(CustomFileTextBox.Text);
                            val = MacroTemplates.ExpandMacro(val,
                                                             ((AfterSaveDeleteComponent) DataContext).
                                                                 GlobalValues["oemID"].ToString(),
                                                             Convert.ToBoolean(((AfterSaveDeleteComponent) DataContext).GlobalValues["isServer"]),
                                                             ((AfterSaveDeleteComponent) DataContext).GlobalValues["filesPath"].ToString());
                            if (val != String.Empty)
                            {
                                //check if contain at least a path separator
                                int indexOfPre = val.LastIndexOf("\\");
                                // A backslash after the first character splits the value into
                                // folder and file. For example, "C:\out\a.pdf" gives index 6,
                                // folder "C:\out" and file "a.pdf". A value with no backslash, or
                                // with one only at index 0, is treated as a bare name.
                                if (indexOfPre > 0)
                                {
                                    // The dialog preselects the file only if it exists. Otherwise
                                    // it falls back to the Personal folder.
                                    if (File.Exists(val))
                                    {
                                        dialog.InitialDirectory = MacroTemplates.ExpandMacro(
                                            val.Substring(0, indexOfPre),
                                            ((AfterSaveDeleteComponent) DataContext).
                                                GlobalValues["oemID"].ToString(),
                                            Convert.ToBoolean(((AfterSaveDeleteComponent) DataContext).GlobalValues["isServer"]),
                                            ((AfterSaveDeleteComponent) DataContext).GlobalValues["filesPath"].ToString());
                                        dialog.FileName = val.Substring(indexOfPre + 1,
                                                                        val.Length - indexOfPre - 1);
                                    }
                                    else
                                    {
                                        dialog.InitialDirectory =
                                            Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                        dialog.FileName = String.Empty;
                                    }
                                }
                                else
                                {
                                    // A bare name is looked up in the folder given by the expanded
                                    // DefaultFiles template.
                                    string path =
                                        MacroTemplates.ExpandMacro(
                                            MacroTemplates.DefaultFiles,
                                            ((AfterSaveDeleteComponent) DataContext).
                                                GlobalValues["oemID"].ToString(),
                                            Convert.ToBoolean(((AfterSaveDeleteComponent) DataContext).GlobalValues["isServer"]),
                                            ((AfterSaveDeleteComponent) DataContext).GlobalValues["filesPath"].ToString());
                                    // Only an existing file in that folder is preselected.
                                    if (File.Exists(path + "\\" + val))
                                    {
                                        dialog.InitialDirectory = path;
                                        dialog.FileName = val;
                                    }
                                    else
                                    {
                                        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder
                                                                                                       .Personal);
                                        dialog.FileName = String.Empty;
                                    }
                                }
                            }
                            else
                            {
                                // Empty text after expansion also falls back to the Personal
                                // folder.
                                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                dialog.FileName = String.Empty;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Covers failures in reading GlobalValues, converting "isServer", or
                        // expanding macros.
                        dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        dialog.FileName = String.Empty;
                    }
                }
                else
                {
                    // With no DataContext the macro values can't be read, so the dialog uses the
                    // default location.
                    dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    dialog.FileName = String.Empty;
                }
            }
            catch (Exception)
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.FileName = String.Empty;
            }
            // Cancelling leaves the text box and its bound value unchanged.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The dialog returns a full path, so any macros the user typed are replaced by
                // that literal path.
                CustomFileTextBox.Text = dialog.FileName;
                CustomFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        #endregion UI events

        #region custom autocompletion events
        
        /// <summary>
        /// text has been changed in the custom file text box
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event parameters</param>
        private void  CustomFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change, whether typed or set in code, is written to the bound source.
            CustomFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // initialize the position of the cursor on first load
            if (_isCursorPositionForFolderTextBoxInitialized == false)
            {
                // Runs only on the first change, so the text loaded into the box starts with the
                // caret at the end.
                CustomFileTextBox.CaretIndex = CustomFileTextBox.Text.Length;
                _isCursorPositionForFolderTextBoxInitialized = true;
            }
            // A change with no key press before it, such as a macro insertion or a browse result,
            // is marked handled, which stops the routed TextChanged event from bubbling to parent
            // elements.
            if (suggestAutocompletion == false)
            {
                e.Handled = true;
                return;
            }
            // Clearing the flag means the next change must again follow a key press to pass
            // through unhandled.
            suggestAutocompletion = false;
        }

        /// <summary>
        /// the key was pressed or hold and released so the autosuggest autocompletion is true.
        /// use the autocompletion.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event parameters</param>
        private void CustomFileTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Arms the next TextChanged so it is left unhandled.
            suggestAutocompletion = true;
        }
        #endregion autocompletion events

        #endregion
    }
}
