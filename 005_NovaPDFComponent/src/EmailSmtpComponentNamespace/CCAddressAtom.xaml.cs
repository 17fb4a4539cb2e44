using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xaml;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    using NovaPDFUtils.NovaUtil;
    using System.Windows.Controls.Primitives;
    using WAFramework;

    /// <summary>
    /// Interaction logic for CCAddress.xaml
    /// </summary>
    public partial class CCAddressAtom : Atom
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CCAddressAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This method is called when the macro button is pressed.
        /// It displays the valid macros for the email CC address.
        /// </summary>
        /// <param name="sender">The sender that triggered the event.</param>
        /// <param name="e">The event's parameters.</param>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built once and cached; later clicks reuse it with the delimiters read at
            // that time.
            if (SMTPCCMacroButton.ContextMenu == null)
            {
                //Define macro structure.
                MacroContextMenu macro = new MacroContextMenu()
                {
                    //Page, document, date, time and counter macros are not valid for email CC address.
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

                    //Machine related macros are valid for email CC address.
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,

                    //File and application macros are not valid for email CC address.
                    PDFFileNameVisibility = Visibility.Collapsed,
                    ApplicationNameVisibility = Visibility.Collapsed,

                    //Printer and profile macros are valid for email CC address.
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };

                // This needs an EmailSmtpComponent DataContext; with any other context the cast
                // yields null and this throws.
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null)
                {
                    if ((this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        macro.MacroStart = (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString();
                        macro.MacroEnd = (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString();
                    }
                }

                //Initialize macro menu from resource and set context from macro and itself.
                SMTPCCMacroButton.ContextMenu = macro.FindResource("macroContextMenu") as ContextMenu;
                // The menu items bind their visibility and delimiters to the MacroContextMenu
                // instance.
                SMTPCCMacroButton.ContextMenu.DataContext = macro;
                foreach (UIElement el in SMTPCCMacroButton.ContextMenu.Items)
                {

                    // Only MenuItem children get the click handler, so separators are skipped.
                    if (el is MenuItem)
                        (el as MenuItem).Click += MacroMenuItem_Click;
                }
               
            }

           if (SMTPCCMacroButton.ContextMenu != null)
           {
                // The placement target is set before opening so the menu appears at the macro
                // button.
                SMTPCCMacroButton.ContextMenu.PlacementTarget = (UIElement)SMTPCCMacroButton;
                SMTPCCMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailSmtpComponent).OnChangedValue(SMTPCCMacroButton.ContextMenu);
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
                // The Tag is the macro text with "[" and "]" delimiters; an item with no Tag
                // throws.
                String macro = item.Tag.ToString();
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null)
                {
                    if ((this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        // Every bracket is replaced, so "[UserName]" with delimiters "%" and "%"
                        // becomes "%UserName%".
                        macro = macro.Replace("[", (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString());
                        macro = macro.Replace("]", (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString());
                    }
                }

                //Paste macro at the current cursor position.
                int selectionCaret = CCAddressBox.CaretIndex;

                // The macro goes in at the caret without replacing any selection.
                CCAddressBox.Text = CCAddressBox.Text.Insert(selectionCaret, macro);

                // The source is updated explicitly so the bound CC value changes without waiting
                // for focus loss.
                CCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // The caret is placed after the macro so the next insertion follows it.
                CCAddressBox.CaretIndex = selectionCaret + macro.Length;
            }
        }
    }
}
