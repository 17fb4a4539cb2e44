using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for BodyAtom.xaml
    /// </summary>
    ///
    using NovaPDFUtils.NovaUtil;
    using WAFramework;

    public partial class BodyAtom : Atom
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BodyAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method is called when the macro button is pressed.
        /// It displays the valid macros for the email body.
        /// </summary>
        /// <param name="sender">The sender that triggered the event.</param>
        /// <param name="e">The event's parameters.</param>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The context menu is built only on the first click and then cached on the button, so
            // delimiter changes made after that first click do not reach the menu's display.
            if (SMTPContentMacroButton.ContextMenu == null)
            {
                //Define macro structure
                MacroContextMenu macro = new MacroContextMenu()
                {
                    // Page macros are not needed.
                    PageIndexVisibility = Visibility.Collapsed,
                    PageCountVisibility = Visibility.Collapsed,

                    //Document related macros are valid for the email content.
                    DocumentNameVisibility = Visibility.Visible,
                    DocumentTitleVisibility = Visibility.Visible,
                    DocumentSubjectVisibility = Visibility.Visible,
                    DocumentAuthorVisibility = Visibility.Visible,

                    //Date macros are valid
                    DateVisibility = Visibility.Visible,
                    YearVisibility = Visibility.Visible,
                    MonthVisibility = Visibility.Visible,
                    DayVisibility = Visibility.Visible,

                    //Time macros are valid
                    TimeVisibility = Visibility.Visible,
                    HourVisibility = Visibility.Visible,
                    MinuteVisibility = Visibility.Visible,
                    SecondVisibility = Visibility.Visible,

                    //Counter macro is not valid
                    CounterVisibility = Visibility.Collapsed,

                    //Machine related macros are valid for the email content.
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,

                    //File and application macros are valid for the email content.
                    PDFFileNameVisibility = Visibility.Visible,
                    ApplicationNameVisibility = Visibility.Visible,

                    //Printer name and profile macros are valid for the email content.
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };

                // DataContext is expected to be an EmailSmtpComponent; any other context makes the
                // "as" cast null and this line throws.
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null)
                {
                    // Both keys must be present; if either is missing the menu keeps its default
                    // delimiters instead of mixing one custom and one default.
                    if ((this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        macro.MacroStart = (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString();
                        macro.MacroEnd = (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString();
                    }
                }

                //Initialize macro menu from resource and set context from macro and itself.
                SMTPContentMacroButton.ContextMenu = macro.FindResource("macroContextMenu") as ContextMenu;
                // The menu items bind their visibility and delimiters to this MacroContextMenu, so
                // the context must be set before the menu opens.
                SMTPContentMacroButton.ContextMenu.DataContext = macro;
                foreach (UIElement el in SMTPContentMacroButton.ContextMenu.Items)
                {

                    // Only MenuItem entries get the handler; separators and other elements in the
                    // menu are skipped.
                    if (el is MenuItem)
                    (el as MenuItem).Click+=MacroMenuItem_Click;
                }
            }

            // FindResource with "as" can yield null, and this check keeps the menu from opening in
            // that case.
            if (SMTPContentMacroButton.ContextMenu != null)
            {
                SMTPContentMacroButton.ContextMenu.PlacementTarget = (UIElement)SMTPContentMacroButton;
                // Placement has to be set before IsOpen, otherwise the menu opens relative to the
                // mouse rather than the button.
                SMTPContentMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailSmtpComponent).OnChangedValue(SMTPContentMacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// This method is called when a macro is chosen from the list displayed by the macro button.
        /// The chosen macro is pasted at the current cursor position.
        /// </summary>
        /// <param name="sender">The sender that triggered the event.</param>
        /// <param name="e">The event's parameters.</param>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            //Copy choosen macro and replace delimitator [] characters from macro defintion with the ones from the Options dialog.
            if (item != null)
            {
                // Tag holds the macro text with "[" and "]" as delimiters; an item without a Tag
                // throws here.
                String macro = item.Tag.ToString();
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null)
                {
                    if ((this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        // Every "[" and "]" is replaced, so a macro tag must use brackets only as
                        // delimiters; for example "[Date]" with "<" and ">" becomes "<Date>".
                        macro = macro.Replace("[", (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString());
                        macro = macro.Replace("]", (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString());
                    }
                }

                //Paste macro at the current cursor position.
                int selectionCaret = BodyBox.CaretIndex;

                // Text goes in at the caret and any selected text stays, so inserting at caret 3
                // of "abcdef" gives "abc" + macro + "def".
                BodyBox.Text = BodyBox.Text.Insert(selectionCaret, macro);

                // The source is pushed explicitly because the binding may only update on lost
                // focus, and the menu click would otherwise leave the bound value stale.
                BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // The caret lands just after the inserted macro, so several picks follow one
                // another in order.
                BodyBox.CaretIndex = selectionCaret + macro.Length;
            }
        }

        /// <summary>
        /// This method is called when the content of the body text box changes.
        /// </summary>
        /// <param name="sender">The sender that triggered the event.</param>
        /// <param name="e">The event's parameters.</param>
        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The source is refreshed on every keystroke so the component sees the body while it
            // is still being typed.
            BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // Only the first text change, which is usually the initial binding load, moves the
            // caret to the end; later edits leave it where the user put it.
            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                BodyBox.CaretIndex = BodyBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        /// <summary>
        /// This method sets the initial cursor position for the body text box.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            // Unlike the text-changed path, this does not set the one-time flag, so the first text
            // change afterwards still jumps the caret to the end.
            BodyBox.CaretIndex = BodyBox.Text.Length;
        }

        private bool _isCursorPositionForNameTextBoxInitialized = false;
    }
}
