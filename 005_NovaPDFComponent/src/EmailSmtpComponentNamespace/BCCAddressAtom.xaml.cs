/*
 * Offers a macro picker for the BCC address box of the bound EmailSmtpComponent. The first click
 * on the macro button builds the context menu and keeps it on the button, so later clicks only
 * reopen it. Choosing an item inserts its macro text at the caret and pushes the new text to the
 * binding. Before insertion, the '[' and ']' delimiters are swapped for the component's macroStart
 * and macroEnd global values when both exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils.NovaUtil;
using NovaPDFUtils.AutoCompletion;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for BCCAddress.xaml
    /// </summary>
    public partial class BCCAddressAtom : Atom
    {
        public BCCAddressAtom() : base()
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
            // Only five macros are offered for an address field: workstation, user name, domain,
            // printer name and profile name. The page, document, date, time, counter, PDF file
            // name and application name entries are collapsed.
            if (this.SMTPBCCMacroButton.ContextMenu == null)
            {
                NovaPDFUtils.NovaUtil.MacroContextMenu macroContextMenu = new NovaPDFUtils.NovaUtil.MacroContextMenu()
                {
                    PageIndexVisibility = System.Windows.Visibility.Collapsed,
                    PageCountVisibility = System.Windows.Visibility.Collapsed,
                    DocumentNameVisibility = System.Windows.Visibility.Collapsed,
                    DocumentTitleVisibility = System.Windows.Visibility.Collapsed,
                    DocumentSubjectVisibility = System.Windows.Visibility.Collapsed,
                    DocumentAuthorVisibility = System.Windows.Visibility.Collapsed,
                    DateVisibility = System.Windows.Visibility.Collapsed,
                    YearVisibility = System.Windows.Visibility.Collapsed,
                    MonthVisibility = System.Windows.Visibility.Collapsed,
                    DayVisibility = System.Windows.Visibility.Collapsed,
                    TimeVisibility = System.Windows.Visibility.Collapsed,
                    HourVisibility = System.Windows.Visibility.Collapsed,
                    MinuteVisibility = System.Windows.Visibility.Collapsed,
                    SecondVisibility = System.Windows.Visibility.Collapsed,
                    CounterVisibility = System.Windows.Visibility.Collapsed,
                    WorkstationVisibility = System.Windows.Visibility.Visible,
                    UserNameVisibility = System.Windows.Visibility.Visible,
                    DomainVisibility = System.Windows.Visibility.Visible,
                    PDFFileNameVisibility = System.Windows.Visibility.Collapsed,
                    ApplicationNameVisibility = System.Windows.Visibility.Collapsed,
                    PrinterNameVisibility = System.Windows.Visibility.Visible,
                    ProfileNameVisibility = System.Windows.Visibility.Visible
                };
                // The delimiters are copied only when GlobalValues has both keys; otherwise
                // MacroStart and MacroEnd keep whatever the new MacroContextMenu object holds.
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart = (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString();
                    macroContextMenu.MacroEnd = (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString();
                }
                this.SMTPBCCMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as System.Windows.Controls.ContextMenu;
                this.SMTPBCCMacroButton.ContextMenu.DataContext = macroContextMenu;
                // Click handlers go only to direct MenuItem children, and only inside this
                // one-time build, so repeated clicks never attach a second handler that would
                // insert the macro twice.
                foreach (var item in this.SMTPBCCMacroButton.ContextMenu.Items)
                {
                    if (item is System.Windows.Controls.MenuItem)
                    {
                        (item as System.Windows.Controls.MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }
            if (this.SMTPBCCMacroButton.ContextMenu != null)
            {
                // The menu is anchored to the macro button before it opens, and the component's
                // OnChangedValue is then given the menu object.
                this.SMTPBCCMacroButton.ContextMenu.PlacementTarget = this.SMTPBCCMacroButton as System.Windows.UIElement;
                this.SMTPBCCMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailSmtpComponent).OnChangedValue(this.SMTPBCCMacroButton.ContextMenu);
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
                // Example: with macroStart '<' and macroEnd '>', a tag "[X]" becomes "<X>". Every
                // '[' and ']' in the tag is replaced, and without both keys the tag is inserted
                // unchanged.
                string str = obj.Tag.ToString();
                if ((this.DataContext as EmailSmtpComponent).GlobalValues != null && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailSmtpComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    str = str.Replace("[", (this.DataContext as EmailSmtpComponent).GlobalValues["macroStart"].ToString());
                    str = str.Replace("]", (this.DataContext as EmailSmtpComponent).GlobalValues["macroEnd"].ToString());
                }
                // The caret position is read before Text is replaced. For text "ab" with the caret
                // at 1 and "<X>" to insert, the box becomes "a<X>b" and the caret is set to 1 + 3
                // = 4, right after the insertion.
                int index = this.BCCAddressBox.CaretIndex;
                this.BCCAddressBox.Text = this.BCCAddressBox.Text.Insert(index, str);
                // UpdateSource writes the new text to the bound property immediately instead of
                // waiting for the binding's own update trigger.
                this.BCCAddressBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
                this.BCCAddressBox.CaretIndex = index + str.Length;
            }
        }
    }
}
