using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for DisplayNameAtom.xaml
    /// </summary>
    ///
    using NovaPDFUtils.NovaUtil;
    using System.Windows.Controls.Primitives;
    using WAFramework;

    public partial class DisplayNameAtom : Atom
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DisplayNameAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method is called when the macro button is pressed.
        /// It displays the valid macros for the email display name.
        /// </summary>
        /// <param name="sender">The sender that triggered the event.</param>
        /// <param name="e">The event's parameters.</param>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built once and cached on the button, so delimiters are fixed at the
            // first click.
            if (SMTPDisplayNameMacroButton.ContextMenu == null)
            {
                //Define macro structure.
                MacroContextMenu macro = new MacroContextMenu()
                {
                    //Page, document, date, time and counter macros are not valid for email display name.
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

                    //Machine related macros are valid for email display name.
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,

                    //File and application macros are not valid for email display name.
                    PDFFileNameVisibility = Visibility.Collapsed,
                    ApplicationNameVisibility = Visibility.Collapsed,

                    //Printer and profile macros are valid for the email display name.
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };

                // An EmailSmtpComponent DataContext is required; with any other type the cast is
                // null and this throws.
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null)
                {
                    if ((this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        macro.MacroStart = (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString();
                        macro.MacroEnd = (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString();
                    }
                }

                //Initialize macro menu from resource and set context from macro and itself.
                SMTPDisplayNameMacroButton.ContextMenu = macro.FindResource("macroContextMenu") as ContextMenu;
                // The menu items take their visibility and delimiters from this MacroContextMenu
                // through the DataContext.
                SMTPDisplayNameMacroButton.ContextMenu.DataContext = macro;
                foreach (UIElement el in SMTPDisplayNameMacroButton.ContextMenu.Items)
                {

                    // Non-MenuItem children such as separators get no handler.
                    if (el is MenuItem)
                        (el as MenuItem).Click += MacroMenuItem_Click;
                }
               
            }

           // FindResource through "as" can give null, and in that case the menu is not opened.
           if (SMTPDisplayNameMacroButton.ContextMenu != null)
           {
                SMTPDisplayNameMacroButton.ContextMenu.PlacementTarget = (UIElement)SMTPDisplayNameMacroButton;
                SMTPDisplayNameMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailSmtpComponent).OnChangedValue(SMTPDisplayNameMacroButton.ContextMenu);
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
                // Tag is the macro string with bracket delimiters; a missing Tag throws.
                String macro = item.Tag.ToString();
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null)
                {
                    if ((this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        // Both brackets are swapped for the configured delimiters, for example
                        // "[PrinterName]" becomes "{PrinterName}" with "{" and "}".
                        macro = macro.Replace("[", (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString());
                        macro = macro.Replace("]", (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString());
                    }
                }

                //Paste macro at the current cursor position.
                int selectionCaret = DisplayNameTextBox.CaretIndex;

                // The macro is inserted at the caret and the selected text is kept.
                DisplayNameTextBox.Text = DisplayNameTextBox.Text.Insert(selectionCaret, macro);

                // The source is pushed now so the bound display name reflects the insertion at
                // once.
                DisplayNameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // The caret moves past the inserted macro.
                DisplayNameTextBox.CaretIndex = selectionCaret + macro.Length;
            }
        }
    }
}
