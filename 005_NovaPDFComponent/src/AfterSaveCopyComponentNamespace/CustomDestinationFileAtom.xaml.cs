/*
 * Code-behind for a WPF Atom that edits a destination file name in CustomDestinationFileTextBox,
 * with a button that opens a menu of macro placeholders. The first button click builds a
 * MacroContextMenu, copies the macroStart and macroEnd delimiters from the
 * AfterSaveCopyComponent's GlobalValues into it when both exist, and caches the resulting
 * ContextMenu on the button. Choosing an item inserts its Tag text at the caret, with square
 * brackets swapped for those delimiters, and pushes the new text to the binding source. Every text
 * change is pushed to the source too, and a flag set by PreviewKeyDown decides whether TextChanged
 * is marked handled.
 */
using System.Windows.Controls;
using NovaPDFUtils.AutoCompletion;
using System.Windows;
using WAFramework;
using System;
using System.Windows.Input;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.AfterSaveCopyComponentNamespace
{
    /// <summary>
    /// Interaction logic for CustomDestinationFileAtom.xaml
    /// </summary>
    public partial class CustomDestinationFileAtom : Atom
    {
        /// <summary>
        /// Becomes true on the first TextChanged, so the caret is moved to the end of the text only
        /// once for each instance of the control.
        /// </summary>
        bool _isCursorPositionForFileTextBoxInitialized = false;

        public CustomDestinationFileAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built and wired only while the button has no ContextMenu; later clicks
            // reuse the stored one, so each MenuItem gets the click handler once.
            if (this.CopyDestFileMacroButton.ContextMenu == null)
            {
                MacroContextMenu menu = new MacroContextMenu();
                // Page index, page count and the document title, subject and author entries are
                // hidden; every other entry set here is visible.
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

                // MacroStart and MacroEnd are set only when GlobalValues exists and holds both
                // keys; otherwise this method leaves them unset.
                if (((this.DataContext as AfterSaveCopyComponent).GlobalValues != null))
                {
                    if (((this.DataContext as AfterSaveCopyComponent).GlobalValues).ContainsKey("macroStart") &&
                        ((this.DataContext as AfterSaveCopyComponent).GlobalValues).ContainsKey("macroEnd"))
                    {
                        menu.MacroStart = ((this.DataContext as AfterSaveCopyComponent).GlobalValues)["macroStart"].ToString();
                        menu.MacroEnd = ((this.DataContext as AfterSaveCopyComponent).GlobalValues)["macroEnd"].ToString();
                    }
                }

                // The ContextMenu is taken from the menu object's resources, and that same object
                // becomes its DataContext, carrying the visibility and delimiter values set above.
                this.CopyDestFileMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                this.CopyDestFileMacroButton.ContextMenu.DataContext = menu;

                foreach (UIElement element in this.CopyDestFileMacroButton.ContextMenu.Items)
                {
                    // Only MenuItem entries get the click handler; any other item in the menu is
                    // skipped.
                    if (element is System.Windows.Controls.MenuItem)
                        (element as System.Windows.Controls.MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                }

            }
            if (this.CopyDestFileMacroButton.ContextMenu != null)
            {
                // Runs on every click, opening the cached menu anchored to the button.
                this.CopyDestFileMacroButton.ContextMenu.PlacementTarget = this.CopyDestFileMacroButton;
                this.CopyDestFileMacroButton.ContextMenu.IsOpen = true;

                (DataContext as AfterSaveCopyComponent).OnChangedValue(this.CopyDestFileMacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// Set by any key press in the text box and cleared by the next TextChanged, so it marks
        /// whether that change followed a key press.
        /// </summary>
        bool suggestAutocompletion = false;

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Every "[" and "]" in the tag is replaced; for example, with macroStart "{" and
                // macroEnd "}", a tag "[X]" becomes "{X}".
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

                // The caret is saved first because assigning Text moves it; it is then put just
                // after the inserted text, e.g. caret 4 plus 6 inserted characters gives caret 10.
                int cPosition = CustomDestinationFileTextBox.CaretIndex;
                CustomDestinationFileTextBox.Text = CustomDestinationFileTextBox.Text.Insert(CustomDestinationFileTextBox.CaretIndex, txt);

                CustomDestinationFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                CustomDestinationFileTextBox.CaretIndex = cPosition + txt.Length;
            }
        }

        private void CustomDestinationFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CustomDestinationFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (!_isCursorPositionForFileTextBoxInitialized)
            {
                // The first change, which may be the binding filling the box, puts the caret after
                // the last character; later changes leave the caret alone.
                CustomDestinationFileTextBox.CaretIndex = CustomDestinationFileTextBox.Text.Length;
                _isCursorPositionForFileTextBoxInitialized = true;
            }

            if (!suggestAutocompletion)
            {
                // Without a preceding key press, such as text set by a macro insert or the
                // binding, the bubbling TextChanged is marked handled so ancestor handlers not
                // listening for handled events do not see it.
                e.Handled = true;
            }
            else
            {
                suggestAutocompletion = false;
            }
        }

        private void CustomDestinationFileTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }
    }
}
