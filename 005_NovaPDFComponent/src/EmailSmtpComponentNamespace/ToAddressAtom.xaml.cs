/*
 * Backs the SMTP "To" address text box with a macro picker button bound to an EmailSmtpComponent.
 * The first click builds a MacroContextMenu limited to the workstation, user name, domain, printer
 * name and profile name macros. It copies the delimiters from GlobalValues when both keys exist,
 * caches the menu on the button and subscribes each MenuItem to the insert handler. Each click
 * opens the cached menu and notifies the component. Picking an item inserts its delimiter-adjusted
 * text at the caret, updates the binding source and places the caret after the insertion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for ToAddressAtom.xaml
    /// </summary>
    public partial class ToAddressAtom : Atom
    {
        public ToAddressAtom()
        {
            InitializeComponent();
        }

        #region CUSTOM CODE
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is created only on the first click and then cached on the button, so its
            // visibility and delimiter settings are fixed from that point.
            if (SMTPToMacroButton.ContextMenu == null)
            {
                MacroContextMenu smtpToContextMenu = new MacroContextMenu();
                smtpToContextMenu.PageIndexVisibility = Visibility.Hidden;
                smtpToContextMenu.PageCountVisibility = Visibility.Hidden;
                smtpToContextMenu.DocumentNameVisibility = Visibility.Hidden;
                smtpToContextMenu.DocumentTitleVisibility = Visibility.Hidden;
                smtpToContextMenu.DocumentSubjectVisibility = Visibility.Hidden;
                smtpToContextMenu.DocumentAuthorVisibility = Visibility.Hidden;
                
                smtpToContextMenu.DateVisibility = Visibility.Hidden;
                smtpToContextMenu.YearVisibility = Visibility.Hidden;
                smtpToContextMenu.MonthVisibility = Visibility.Hidden;
                smtpToContextMenu.DayVisibility = Visibility.Hidden;

                smtpToContextMenu.TimeVisibility = Visibility.Hidden;
                smtpToContextMenu.HourVisibility = Visibility.Hidden;
                smtpToContextMenu.MinuteVisibility = Visibility.Hidden;
                smtpToContextMenu.SecondVisibility = Visibility.Hidden;

                smtpToContextMenu.CounterVisibility = Visibility.Hidden;

                smtpToContextMenu.WorkstationVisibility = Visibility.Visible;
                smtpToContextMenu.UserNameVisibility = Visibility.Visible;
                smtpToContextMenu.DomainVisibility = Visibility.Visible;
                smtpToContextMenu.PDFFileNameVisibility = Visibility.Hidden;
                smtpToContextMenu.ApplicationNameVisibility = Visibility.Hidden;
                smtpToContextMenu.PrinterNameVisibility = Visibility.Visible;
                smtpToContextMenu.ProfileNameVisibility = Visibility.Visible;


                // The delimiters are applied only when "macroStart" and "macroEnd" are both
                // present; a missing key leaves MacroStart and MacroEnd unset here.
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    smtpToContextMenu.MacroStart = (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString();
                    smtpToContextMenu.MacroEnd = (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString();
                }

                // The resource is looked up through the configured instance and given that
                // instance as DataContext; the loop below attaches the handler only to MenuItem
                // entries, once each, since it runs only while the menu is first built.
                SMTPToMacroButton.ContextMenu = smtpToContextMenu.FindResource("macroContextMenu") as ContextMenu;
                SMTPToMacroButton.ContextMenu.DataContext = smtpToContextMenu;
                foreach (UIElement item in SMTPToMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }
            // Runs on every click, including the first: the menu is placed against the button,
            // opened, and handed to the component's OnChangedValue.
            if (SMTPToMacroButton.ContextMenu != null)
            {
                SMTPToMacroButton.ContextMenu.PlacementTarget = SMTPToMacroButton;
                SMTPToMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailSmtpComponent).OnChangedValue(SMTPToMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The Tag's '[' and ']' characters are replaced with the configured delimiters,
                // e.g. "[X]" with "{" and "}" becomes "{X}"; without both keys the Tag text is
                // inserted unchanged.
                String sendedValue = menuItem.Tag.ToString();
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    sendedValue = sendedValue.Replace("[", (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString());
                    sendedValue = sendedValue.Replace("]", (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString());
                }
                // The caret is captured before Text is rewritten; e.g. caret 2 in "ab" with "{X}"
                // gives "ab{X}" and a new caret of 2 + 3 = 5. UpdateSource commits the new text to
                // the bound property immediately.
                int positionInTextBox = ToAddressBox.CaretIndex;
                ToAddressBox.Text = ToAddressBox.Text.Insert(positionInTextBox, sendedValue);
                ToAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                ToAddressBox.CaretIndex = positionInTextBox + sendedValue.Length;
            }
        }

        #endregion
    }
}
