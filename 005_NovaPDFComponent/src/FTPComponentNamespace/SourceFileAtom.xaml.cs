/*
 * Edits the source file path of the bound FTPComponent through a text box, a macro picker and a
 * file browser. The macro button builds its context menu once and reuses it, inserting the chosen
 * macro at the caret with delimiters taken from the component's global values. The text box pushes
 * every change to its binding, moves the caret to the end on its first change, and lets a change
 * travel on only when a key press preceded it. Browsing expands environment variables and macros
 * in the current text to choose the dialog's starting folder and file name, and writes a confirmed
 * selection back to the box and its binding.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using WAFramework;
using NovaPDFUtils.AutoCompletion;
using NovaPDFUtils.NovaUtil;
namespace NovaPDFComponent.FTPComponentNamespace
{
    /// <summary>
    /// Interaction logic for SourceFileAtom.xaml
    /// </summary>
    public partial class SourceFileAtom : Atom
    {
        /// <summary>
        /// Set by the first TextChanged, so the caret is moved to the end of the text only once.
        /// </summary>
        private bool _isCursorPositionForFileTextBoxInitialized = false;
        /// <summary>
        /// One-shot flag raised by PreviewKeyDown and cleared by the next TextChanged; while it is
        /// false, text changes are marked handled.
        /// </summary>
        private bool suggestAutocompletion = false;
        public SourceFileAtom() : base()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Verifies if MacroContextMenu was intitialize else initialize the menu and place it
        /// according to MacroButton 
        /// </summary>
        /// <param name="sender">Object that invoked the event</param>
        /// <param name="e"></param>
        private void MacroClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike the BCC address menu, this one also shows document name, the date and time
            // parts, PDF file name and application name; page index, page count, title, subject,
            // author and counter stay collapsed.
            if (this.FTPSourceMacroButton.ContextMenu == null)
            {
                NovaPDFUtils.NovaUtil.MacroContextMenu macroContextMenu = new NovaPDFUtils.NovaUtil.MacroContextMenu()
                {
                    PageIndexVisibility = System.Windows.Visibility.Collapsed,
                    PageCountVisibility = System.Windows.Visibility.Collapsed,
                    DocumentNameVisibility = System.Windows.Visibility.Visible,
                    DocumentTitleVisibility = System.Windows.Visibility.Collapsed,
                    DocumentSubjectVisibility = System.Windows.Visibility.Collapsed,
                    DocumentAuthorVisibility = System.Windows.Visibility.Collapsed,
                    DateVisibility = System.Windows.Visibility.Visible,
                    YearVisibility = System.Windows.Visibility.Visible,
                    MonthVisibility = System.Windows.Visibility.Visible,
                    DayVisibility = System.Windows.Visibility.Visible,
                    TimeVisibility = System.Windows.Visibility.Visible,
                    HourVisibility = System.Windows.Visibility.Visible,
                    MinuteVisibility = System.Windows.Visibility.Visible,
                    SecondVisibility = System.Windows.Visibility.Visible,
                    CounterVisibility = System.Windows.Visibility.Collapsed,
                    WorkstationVisibility = System.Windows.Visibility.Visible,
                    UserNameVisibility = System.Windows.Visibility.Visible,
                    DomainVisibility = System.Windows.Visibility.Visible,
                    PDFFileNameVisibility = System.Windows.Visibility.Visible,
                    ApplicationNameVisibility = System.Windows.Visibility.Visible,
                    PrinterNameVisibility = System.Windows.Visibility.Visible,
                    ProfileNameVisibility = System.Windows.Visibility.Visible
                };
                if ((this.DataContext as FTPComponent).GlobalValues != null && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart = (this.DataContext as FTPComponent).GlobalValues["macroStart"].ToString();
                    macroContextMenu.MacroEnd = (this.DataContext as FTPComponent).GlobalValues["macroEnd"].ToString();
                }
                this.FTPSourceMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as System.Windows.Controls.ContextMenu;
                this.FTPSourceMacroButton.ContextMenu.DataContext = macroContextMenu;
                // Handlers are attached only during this one-time build, so repeated clicks do not
                // stack them.
                foreach (var item in this.FTPSourceMacroButton.ContextMenu.Items)
                {
                    if (item is System.Windows.Controls.MenuItem)
                    {
                        (item as System.Windows.Controls.MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }
            if (this.FTPSourceMacroButton.ContextMenu != null)
            {
                this.FTPSourceMacroButton.ContextMenu.PlacementTarget = this.FTPSourceMacroButton as System.Windows.UIElement;
                this.FTPSourceMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as FTPComponent).OnChangedValue(this.FTPSourceMacroButton.ContextMenu);
            }
        }
        /// <summary>
        /// Macro selection event - inserts selected field inside textBox at cursor position
        /// </summary>
        /// <param name="sender">Object that invoked the event</param>
        /// <param name="e"></param>
        private void MacroMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem obj = sender as System.Windows.Controls.MenuItem;
            if (obj != null)
            {
                // Each '[' and ']' in the item's Tag is swapped for macroStart and macroEnd when
                // both keys exist. The result is then inserted at the caret, and the caret is
                // moved past it.
                string str = obj.Tag.ToString();
                if ((this.DataContext as FTPComponent).GlobalValues != null && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    str = str.Replace("[", (this.DataContext as FTPComponent).GlobalValues["macroStart"].ToString());
                    str = str.Replace("]", (this.DataContext as FTPComponent).GlobalValues["macroEnd"].ToString());
                }
                int index = this.SourceFileTextBox.CaretIndex;
                this.SourceFileTextBox.Text = this.SourceFileTextBox.Text.Insert(index, str);
                this.SourceFileTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
                // Example: "C:\out.pdf" with the caret at 3 and "<X>" inserted becomes
                // "C:\<X>out.pdf", with the caret at 6.
                this.SourceFileTextBox.CaretIndex = index + str.Length;
            }
        }

        private void SourceFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change, typed or programmatic, is written to the bound property at once,
            // before the handled check below. The binding therefore stays current even when the
            // event is stopped.
            this.SourceFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // The first change in this box's lifetime moves the caret to the end of its text;
            // later changes leave the caret where it is.
            if (!_isCursorPositionForFileTextBoxInitialized)
            {
                this.SourceFileTextBox.CaretIndex = this.SourceFileTextBox.Text.Length;
                _isCursorPositionForFileTextBoxInitialized = true;
            }

            // Without a preceding key press, the event is marked handled so handlers further along
            // the route ignore it. The flag is then cleared, so each key press admits only one
            // change.
            if (!suggestAutocompletion)
            {
                e.Handled = true;
                return;
            }

            suggestAutocompletion = false;
        }
        private void BrowseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // A Windows Forms dialog is used here. Every failure path ends with the Personal
            // folder and an empty file name, including a DataContext that is not an FTPComponent
            // or an absent oemID or filesPath value.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            try
            {
                if (this.DataContext != null)
                {
                    try
                    {
                        if (this.SourceFileTextBox.Text != null)
                        {
                            // Example: in "%USERPROFILE%\out.pdf" the environment variables are
                            // expanded first, and then ExpandMacro resolves macros using the
                            // component's oemID, isServer and filesPath values.
                            string source = Environment.ExpandEnvironmentVariables(this.SourceFileTextBox.Text);
                            source = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(source, (this.DataContext as FTPComponent).GlobalValues["oemID"].ToString(), Convert.ToBoolean((this.DataContext as FTPComponent).GlobalValues["isServer"]), (this.DataContext as FTPComponent).GlobalValues["filesPath"].ToString());
                            if (source != String.Empty)
                            {
                                // The last backslash splits the folder from the file name. Because
                                // index must be above 0, a bare name (-1) or a path whose only
                                // backslash is its first character (0) takes the default-files
                                // branch.
                                int index = source.LastIndexOf("\\");
                                if (index > 0)
                                {
                                    if (System.IO.File.Exists(source))
                                    {
                                        dlg.InitialDirectory = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(source.Substring(0, index), (this.DataContext as FTPComponent).GlobalValues["oemID"].ToString(), Convert.ToBoolean((this.DataContext as FTPComponent).GlobalValues["isServer"]), (this.DataContext as FTPComponent).GlobalValues["filesPath"].ToString());
                                        // Length - index - 1 is the number of characters after the
                                        // backslash. For "C:\d\out.pdf" (length 12, index 4), the
                                        // dialog starts in "C:\d" with the name "out.pdf".
                                        dlg.FileName = source.Substring(index + 1, source.Length - index - 1);
                                    }
                                    else
                                    {
                                        // A path with a folder part whose file does not exist
                                        // falls back to Personal and an empty name, not to its own
                                        // folder.
                                        dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                        dlg.FileName = String.Empty;
                                    }
                                }
                                else
                                {
                                    // A bare file name is looked up in the expanded
                                    // MacroTemplates.DefaultFiles folder, and the dialog starts
                                    // there only if the file exists in that folder.
                                    string defaultFiles = NovaPDFUtils.NovaUtil.MacroTemplates.ExpandMacro(NovaPDFUtils.NovaUtil.MacroTemplates.DefaultFiles, (this.DataContext as FTPComponent).GlobalValues["oemID"].ToString(), Convert.ToBoolean((this.DataContext as FTPComponent).GlobalValues["isServer"]), (this.DataContext as FTPComponent).GlobalValues["filesPath"].ToString());

                                    if (System.IO.File.Exists(defaultFiles + "\\" + source))
                                    {
                                        dlg.InitialDirectory = defaultFiles;
                                        dlg.FileName = source;
                                    }
                                    else
                                    {
                                        dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                        dlg.FileName = String.Empty;
                                    }
                                }
                            }
                            else
                            {
                                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                                dlg.FileName = String.Empty;
                            }
                        }
                    }
                    catch
                    {
                        dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        dlg.FileName = String.Empty;
                    }
                }
                else
                {
                    dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    dlg.FileName = String.Empty;
                }
            }
            catch
            {
                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                dlg.FileName = String.Empty;
            }
            // Only an OK result changes the box. Setting Text raises TextChanged, which also
            // pushes to the binding but, with no key press before it, marks that event handled.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.SourceFileTextBox.Text = dlg.FileName;
                this.SourceFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        /// <summary>
        /// Any key press, even one that changes no text, arms the flag for the next TextChanged.
        /// </summary>
        private void SourceFileTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }
    }
}
