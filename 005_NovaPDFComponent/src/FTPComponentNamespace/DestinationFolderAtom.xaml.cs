/*
 * Lets the user edit the FTP destination folder, either by typing or by inserting macros from a
 * context menu opened by a button beside the text box. The first click on the button builds the
 * menu, decides which macro entries it shows, copies the macro delimiters from the FTPComponent
 * data context and wires each menu item to MacroMenuItem_Click. Later clicks only reopen it. A
 * chosen macro is inserted at the caret, and every text change is written straight to the bound
 * source. The handlers assume DataContext is an FTPComponent.
 */
using System;
using WAFramework;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using System.Windows.Input;

namespace NovaPDFComponent.FTPComponentNamespace
{
    /// <summary>
    /// Interaction logic for DestinationFolderAtom.xaml
    /// </summary>
    public partial class DestinationFolderAtom : Atom
    {
        /// <summary>
        /// Becomes true after the first TextChanged, so the jump of the caret to the end of the
        /// text happens only once for this control.
        /// </summary>
        bool _isCursorPositionForFolderTextBoxInitialized = false;

        public DestinationFolderAtom()
        {
            InitializeComponent();        
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Runs only while the button has no menu; once assigned, the menu and its item
            // handlers are reused on every later click.
            if (FTPDestFolderMacroButton.ContextMenu == null)
            {
                MacroContextMenu macroContextMenu = new MacroContextMenu();
                #region Visibility setings

                // Page index, page count, counter and document title, subject and author entries
                // are collapsed, so this menu does not offer them for folder names; the rest stay
                // visible.
                macroContextMenu.PageIndexVisibility = System.Windows.Visibility.Collapsed;
                macroContextMenu.PageCountVisibility = System.Windows.Visibility.Collapsed;

                macroContextMenu.DocumentNameVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.DocumentTitleVisibility = System.Windows.Visibility.Collapsed;
                macroContextMenu.DocumentSubjectVisibility = System.Windows.Visibility.Collapsed;
                macroContextMenu.DocumentAuthorVisibility = System.Windows.Visibility.Collapsed;
                
                macroContextMenu.DateVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.YearVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.MonthVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.DayVisibility = System.Windows.Visibility.Visible;

                macroContextMenu.TimeVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.HourVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.MinuteVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.SecondVisibility = System.Windows.Visibility.Visible;

                macroContextMenu.CounterVisibility = System.Windows.Visibility.Collapsed;
               
                macroContextMenu.WorkstationVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.UserNameVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.DomainVisibility = System.Windows.Visibility.Visible;

                macroContextMenu.PDFFileNameVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.ApplicationNameVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.PrinterNameVisibility = System.Windows.Visibility.Visible;
                macroContextMenu.ProfileNameVisibility = System.Windows.Visibility.Visible;

                #endregion
                // Both keys must be present in GlobalValues for the delimiters to be copied; if
                // either is missing, the menu keeps its own values.
                if ((this.DataContext as FTPComponent).GlobalValues != null
                   && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroStart")
                   && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart = (this.DataContext as FTPComponent).GlobalValues["macroStart"].ToString();
                    macroContextMenu.MacroEnd = (this.DataContext as FTPComponent).GlobalValues["macroEnd"].ToString();
                }
                // The menu is taken from the MacroContextMenu's resources and bound to that
                // MacroContextMenu through DataContext, which carries the visibility and delimiter
                // settings.
                this.FTPDestFolderMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as ContextMenu;
                this.FTPDestFolderMacroButton.ContextMenu.DataContext = macroContextMenu;

                // Only MenuItem entries get the Click handler; any other element in Items is left
                // alone.
                foreach (UIElement item in this.FTPDestFolderMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(this.MacroMenuItem_Click);
                    }
                }

            }
            // The menu is placed on the button and opened from code, then passed to the component
            // through OnChangedValue.
            if (this.FTPDestFolderMacroButton.ContextMenu != null)
            {
                this.FTPDestFolderMacroButton.ContextMenu.PlacementTarget = this.FTPDestFolderMacroButton;
                this.FTPDestFolderMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as FTPComponent).OnChangedValue(FTPDestFolderMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                // The Tag holds the macro written with square brackets; when both delimiters
                // exist, "[" and then "]" are replaced, so "[UserName]" with "<" and ">" becomes
                // "<UserName>".
                string Macro = mi.Tag.ToString();

                if ((this.DataContext as FTPComponent).GlobalValues != null
                   && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroStart")
                   && (this.DataContext as FTPComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    Macro = Macro.Replace("[", (this.DataContext as FTPComponent).GlobalValues["macroStart"].ToString());
                    Macro = Macro.Replace("]", (this.DataContext as FTPComponent).GlobalValues["macroEnd"].ToString());
                }

                // Example: folder "/in" with the caret at 3 and macro "<Date>" becomes
                // "/in<Date>", and the caret moves to 9, right after the inserted macro.
                int pos = DestinationFolderTextBox.CaretIndex;
                DestinationFolderTextBox.Text = DestinationFolderTextBox.Text.Insert(pos, Macro);
                // The source is updated explicitly because Text was changed from code.
                DestinationFolderTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                DestinationFolderTextBox.CaretIndex = pos + Macro.Length;
            }
        }

        private void DestinationFolderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each change is pushed to the bound property immediately, whether it came from typing
            // or from code.
            this.DestinationFolderTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // On the first change only, the caret is put after the last character of the text.
            if (!_isCursorPositionForFolderTextBoxInitialized)
            {
                DestinationFolderTextBox.CaretIndex = DestinationFolderTextBox.Text.Length;
                _isCursorPositionForFolderTextBoxInitialized = true;
            }

            // exit from method (not suggesting autocompletion text) if there is no need for it
            if (!suggestAutocompletion)
            {
                // A change with no key press before it is marked handled and the method returns
                // early.
                e.Handled = true;
                return;
            }
            // Reset so that only a change that follows a fresh key press passes the check above.
            suggestAutocompletion = false;
        }

        /// <summary>
        /// Raised by PreviewKeyDown and lowered by the next TextChanged, so it marks whether the
        /// current change came after a key press.
        /// </summary>
        bool suggestAutocompletion = false;

        private void DestinationFolderTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Runs before the text box processes the key, so the flag is set by the time the
            // resulting TextChanged fires.
            suggestAutocompletion = true;
        }
    }
}
