/*
 * Code-behind for a WPF Atom that edits a destination folder in CustomDestinationFolderTextBox,
 * offering macro insertion and a folder browser. The macro button builds a MacroContextMenu on its
 * first click, copying the macroStart and macroEnd delimiters from the AfterSaveCopyComponent's
 * GlobalValues when both keys are present, and keeps the ContextMenu on the button for reuse. A
 * chosen menu item's Tag is inserted at the caret with brackets replaced by those delimiters. The
 * browse button expands environment variables and macros in the current text to pick the dialog's
 * starting folder and writes the chosen path back. Each text change is pushed to the binding
 * source, and PreviewKeyDown sets a flag that decides whether TextChanged is marked handled.
 */
using System.Windows.Controls;
using NovaPDFUtils.AutoCompletion;
using System.Windows;
using WAFramework;
using System;
using System.IO;
using System.Windows.Input;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.AfterSaveCopyComponentNamespace
{
    /// <summary>
    /// Interaction logic for CustomDestinationFolderAtom.xaml
    /// </summary>
    public partial class CustomDestinationFolderAtom : Atom
    {
        /// <summary>
        /// Becomes true on the first TextChanged, so the caret jumps to the end of the text only
        /// once for each instance of the control.
        /// </summary>
        bool _isCursorPositionForFolderTextBoxInitialized = false;

        public CustomDestinationFolderAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Building happens only while the button has no ContextMenu, so click handlers are
            // attached to the menu items a single time.
            if (this.CopyDestFolderMacroButton.ContextMenu == null)
            {
                MacroContextMenu menu = new MacroContextMenu();
                // Hidden entries are page index, page count and the document title, subject and
                // author; all other entries set here are visible.
                menu.PageIndexVisibility = Visibility.Hidden;
                menu.PageCountVisibility = Visibility.Hidden;
                menu.DocumentNameVisibility = Visibility.Visible;
                menu.DocumentTitleVisibility = Visibility.Hidden;
                menu.DocumentSubjectVisibility = Visibility.Hidden;
                menu.DocumentAuthorVisibility = Visibility.Hidden;
                menu.DateVisibility = Visibility.Visible;
                menu.YearVisibility = Visibility.Visible;
                menu.MonthVisibility = Visibility.Visible;
                menu.DayVisibility = Visibility.Visible;
                menu.TimeVisibility = Visibility.Visible;
                menu.HourVisibility = Visibility.Visible;
                menu.MinuteVisibility = Visibility.Visible;
                menu.SecondVisibility = Visibility.Visible;
                menu.CounterVisibility = Visibility.Visible;
                menu.WorkstationVisibility = Visibility.Visible;
                menu.UserNameVisibility = Visibility.Visible;
                menu.DomainVisibility = Visibility.Visible;
                menu.PDFFileNameVisibility = Visibility.Visible;
                menu.ApplicationNameVisibility = Visibility.Visible;
                menu.PrinterNameVisibility = Visibility.Visible;
                menu.ProfileNameVisibility = Visibility.Visible;

                // Delimiters are copied only when GlobalValues is present and contains both
                // macroStart and macroEnd.
                if (((this.DataContext as AfterSaveCopyComponent).GlobalValues != null))
                {
                    if (((this.DataContext as AfterSaveCopyComponent).GlobalValues).ContainsKey("macroStart") &&
                        ((this.DataContext as AfterSaveCopyComponent).GlobalValues).ContainsKey("macroEnd"))
                    {
                        menu.MacroStart = ((this.DataContext as AfterSaveCopyComponent).GlobalValues)["macroStart"].ToString();
                        menu.MacroEnd = ((this.DataContext as AfterSaveCopyComponent).GlobalValues)["macroEnd"].ToString();
                    }
                }

                // The ContextMenu comes from the menu object's resources and is given that object
                // as DataContext, which carries the settings made above.
                this.CopyDestFolderMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                this.CopyDestFolderMacroButton.ContextMenu.DataContext = menu;

                foreach (UIElement element in this.CopyDestFolderMacroButton.ContextMenu.Items)
                {
                    // Items that are not MenuItem are skipped and get no handler.
                    if (element is System.Windows.Controls.MenuItem)
                        (element as System.Windows.Controls.MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                }

            }
            if (this.CopyDestFolderMacroButton.ContextMenu != null)
            {
                // Executed on each click, opening the cached menu anchored to the button.
                this.CopyDestFolderMacroButton.ContextMenu.PlacementTarget = this.CopyDestFolderMacroButton;
                this.CopyDestFolderMacroButton.ContextMenu.IsOpen = true;

                (DataContext as AfterSaveCopyComponent).OnChangedValue(this.CopyDestFolderMacroButton.ContextMenu);
            }

        }

        /// <summary>
        /// Set by a key press in the text box and reset by the following TextChanged, recording
        /// whether a change came from typing.
        /// </summary>
        bool suggestAutocompletion = false;

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // All "[" and "]" characters are swapped; with macroStart "{" and macroEnd "}", a
                // tag "[X]" is inserted as "{X}".
                string txt = menuItem.Tag.ToString();

                if (((this.DataContext as AfterSaveCopyComponent).GlobalValues != null))
                {
                    if (((this.DataContext as AfterSaveCopyComponent).GlobalValues).ContainsKey("macroStart") &&
                        ((this.DataContext as AfterSaveCopyComponent).GlobalValues).ContainsKey("macroEnd"))
                    {
                        txt = txt.Replace("[", ((this.DataContext as AfterSaveCopyComponent).GlobalValues)["macroStart"].ToString());
                        txt = txt.Replace("]", ((this.DataContext as AfterSaveCopyComponent).GlobalValues)["macroEnd"].ToString());

                    }
                }

                // Assigning Text moves the caret, so the old position is kept and the caret is
                // restored after the insert, e.g. caret 3 plus 5 characters gives 8.
                int cPosition = CustomDestinationFolderTextBox.CaretIndex;
                CustomDestinationFolderTextBox.Text = CustomDestinationFolderTextBox.Text.Insert(CustomDestinationFolderTextBox.CaretIndex, txt);

                CustomDestinationFolderTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                CustomDestinationFolderTextBox.CaretIndex = cPosition + txt.Length;
            }
        }

        /// <summary>
        /// Opens a folder dialog that starts in the folder the text box currently names, after
        /// expansion, and stores the user's choice back in the box.
        /// </summary>
        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog f = new System.Windows.Forms.FolderBrowserDialog();
            try
            {
                if (DataContext != null)
                {
                    // Any exception while resolving the current text, such as a DataContext that
                    // is not an AfterSaveCopyComponent or a missing oemID, isServer or filesPath
                    // key, lands in the catch and falls back to the Personal folder.
                    try
                    {
                        // When DataContext is set but Text is null, no SelectedPath is assigned
                        // and the dialog keeps its own default.
                        if (CustomDestinationFolderTextBox.Text != null)
                        {
                            // Environment variables are expanded before macros, so a text like
                            // "%USERPROFILE%\Out" becomes a full path before ExpandMacro is
                            // applied to it.
                            string fileFolder = System.Environment.ExpandEnvironmentVariables(CustomDestinationFolderTextBox.Text);
                            fileFolder = MacroTemplates.ExpandMacro(fileFolder, (DataContext as AfterSaveCopyComponent).GlobalValues["oemID"].ToString(), Convert.ToBoolean((DataContext as AfterSaveCopyComponent).GlobalValues["isServer"]), (DataContext as AfterSaveCopyComponent).GlobalValues["filesPath"].ToString());

                            // The expanded path is used only if it is non-empty and names an
                            // existing directory; anything else starts the dialog in the Personal
                            // folder.
                            if (fileFolder != String.Empty && System.IO.Directory.Exists(fileFolder))
                            {
                                f.SelectedPath = fileFolder;
                            }
                            else
                            {
                                f.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }

                        }
                    }
                    catch
                    {
                        f.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    }
                }
                else
                {
                    // With no DataContext there are no GlobalValues to expand macros with, so the
                    // Personal folder is used.
                    f.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            catch
            {
                // Anything escaping the inner handling also falls back to the Personal folder, so
                // the dialog still opens.
                f.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // The text box changes only when the dialog returns OK; cancelling leaves the current
            // value untouched.
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Assigning Text raises TextChanged without a preceding key press, so that event
                // is marked handled; the explicit UpdateSource pushes the chosen path to the bound
                // property.
                CustomDestinationFolderTextBox.Text = f.SelectedPath;
                CustomDestinationFolderTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        private void CustomDestinationFolderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomDestinationFolderTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (!_isCursorPositionForFolderTextBoxInitialized)
            {
                // The first change, which may be the binding filling the box, moves the caret to
                // the end; later changes keep the caret where it is.
                CustomDestinationFolderTextBox.CaretIndex = CustomDestinationFolderTextBox.Text.Length;
                _isCursorPositionForFolderTextBoxInitialized = true;
            }

            if (!suggestAutocompletion)
            {
                // A change not preceded by a key press, such as a browse result, macro insert or
                // binding update, has its bubbling TextChanged marked handled, hiding it from
                // ancestor handlers that skip handled events.
                e.Handled = true;
            }
            else
            {
                suggestAutocompletion = false;
            }
        }

        private void CustomDestinationFolderTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }
    }
}
