/*
 * Code-behind for the SMTP subject field. A macro button opens a context menu that is built once,
 * and clicking an item inserts that macro at the caret. When GlobalValues holds "macroStart" and
 * "macroEnd", these replace the square-bracket delimiters, both in the menu and in the inserted
 * text. Each edit and insertion pushes the text to the binding source at once, and the caret is
 * moved to the end of the text once, on the first text change.
 */
using NovaPDFUtils.NovaUtil;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Contains the Subject input filed for the SMTP component.
    /// </summary>
    public partial class SubjectAtom : Atom
    {  
        /// <summary>
        /// Constructor.
        /// </summary>
        public SubjectAtom()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Event handler for displaying the macro context menu to the user.
        /// The context menu is displayed at mouse position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built and its items wired only on the first click, so the Click handlers
            // are attached exactly once.
            if (this.SMTPSubjectMacroButton.ContextMenu == null)
            {
                MacroContextMenu menu = new MacroContextMenu();
                // Page index, page count and counter macros are hidden; all the others offered
                // here are shown.
                menu.PageIndexVisibility = Visibility.Collapsed;
                menu.PageCountVisibility = Visibility.Collapsed;
                menu.DocumentNameVisibility = Visibility.Visible;
                menu.DocumentTitleVisibility = Visibility.Visible;
                menu.DocumentSubjectVisibility = Visibility.Visible;
                menu.DocumentAuthorVisibility = Visibility.Visible;
                menu.DateVisibility = Visibility.Visible;
                menu.YearVisibility = Visibility.Visible;
                menu.MonthVisibility = Visibility.Visible;
                menu.DayVisibility = Visibility.Visible;
                menu.TimeVisibility = Visibility.Visible;
                menu.HourVisibility = Visibility.Visible;
                menu.MinuteVisibility = Visibility.Visible;
                menu.SecondVisibility = Visibility.Visible;
                menu.CounterVisibility = Visibility.Collapsed;
                menu.WorkstationVisibility = Visibility.Visible;
                menu.UserNameVisibility = Visibility.Visible;
                menu.DomainVisibility = Visibility.Visible;
                menu.PDFFileNameVisibility = Visibility.Visible;
                menu.ApplicationNameVisibility = Visibility.Visible;
                menu.PrinterNameVisibility = Visibility.Visible;
                menu.ProfileNameVisibility = Visibility.Visible;
                // Custom delimiters are passed to the menu only when both keys exist; otherwise
                // the menu keeps its defaults.
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    menu.MacroStart = (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString();
                    menu.MacroEnd = (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString();
                }

                // The menu comes from the MacroContextMenu's own resources and gets that object as
                // its DataContext, so the visibility and delimiter settings above apply through
                // bindings.
                this.SMTPSubjectMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                this.SMTPSubjectMacroButton.ContextMenu.DataContext = menu;
                // Only MenuItem entries get the insert handler; other elements such as separators
                // are skipped.
                foreach (UIElement element in this.SMTPSubjectMacroButton.ContextMenu.Items)
                {
                    if (element is MenuItem)
                    {
                        (element as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            if (this.SMTPSubjectMacroButton.ContextMenu != null)
            {
                this.SMTPSubjectMacroButton.ContextMenu.PlacementTarget = this.SMTPSubjectMacroButton;
                // After opening, the menu is also handed to the component's OnChangedValue.
                this.SMTPSubjectMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailSmtpComponent).OnChangedValue(this.SMTPSubjectMacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// Event handler for inserting a selected macro into the Subject text input at the cursor position.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A sender that is not a MenuItem is ignored.
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The Tag holds the macro in square brackets; every "[" and "]" is swapped for the
                // configured delimiters, so with "<" and ">" a tag "[x]" becomes "<x>".
                string value = item.Tag.ToString();
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    value = value.Replace("[", (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString());
                    value = value.Replace("]", (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString());
                }

                // The macro goes in at the caret position, the binding source is updated at once,
                // and the caret moves past the inserted text: caret 5 and a 6-character value give
                // caret 11.
                int index = this.SubjectBox.CaretIndex;
                this.SubjectBox.Text = this.SubjectBox.Text.Insert(index, value);
                this.SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                this.SubjectBox.CaretIndex = index + value.Length;
            }
        }

        /// <summary>
        /// Becomes true after the first text change, so the caret is moved to the end only once.
        /// </summary>
        private bool _isCursorPositionForNameTextBoxInitialized = false;
        /// <summary>
        /// Every change is pushed to the binding source immediately, not only when the box loses
        /// focus.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                this.SubjectBox.CaretIndex = this.SubjectBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
            
        }

        /// <summary>
        /// Lets outside code put the caret at the end of the current subject at any time.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            this.SubjectBox.CaretIndex = this.SubjectBox.Text.Length;
        }
    }
}
