/*
 * Backs a BCC address text box with a macro picker button. The first click builds a
 * MacroContextMenu showing only the workstation, user name, domain, printer name and profile name
 * macros, and copies the macro delimiters from the bound EmailOutlookComponent's GlobalValues when
 * both are present. It then caches the resulting ContextMenu on the button and wires each menu
 * item to the insert handler. Every click opens that cached menu. Choosing an item inserts its
 * macro text at the caret, pushes the new text to the binding source and moves the caret past the
 * insertion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using NovaPDFComponent;
using WAFramework;


namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// Interaction logic for BCCAddress.xaml
    /// </summary>
    public partial class BCCAddressAtom : Atom
    {
        public BCCAddressAtom()
        {
            InitializeComponent();
        }


        #region CUSTOM CODE
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built once and kept on the button, so the visibility and delimiter
            // settings are read only on the first click; later clicks reuse the same menu.
            if (MAPIBCCMacroButton.ContextMenu == null)
            {
                MacroContextMenu toMacroContext = new MacroContextMenu();
                toMacroContext.PageIndexVisibility = Visibility.Hidden;
                toMacroContext.PageCountVisibility = Visibility.Hidden;
                toMacroContext.DocumentNameVisibility = Visibility.Hidden;
                toMacroContext.DocumentTitleVisibility = Visibility.Hidden;
                toMacroContext.DocumentSubjectVisibility = Visibility.Hidden;
                toMacroContext.DocumentAuthorVisibility = Visibility.Hidden;
                
                toMacroContext.DateVisibility = Visibility.Hidden;
                toMacroContext.YearVisibility = Visibility.Hidden;
                toMacroContext.MonthVisibility = Visibility.Hidden;
                toMacroContext.DayVisibility = Visibility.Hidden;

                toMacroContext.TimeVisibility = Visibility.Hidden;
                toMacroContext.HourVisibility = Visibility.Hidden;
                toMacroContext.MinuteVisibility = Visibility.Hidden;
                toMacroContext.SecondVisibility = Visibility.Hidden;

                toMacroContext.CounterVisibility = Visibility.Hidden;

                toMacroContext.WorkstationVisibility = Visibility.Visible;
                toMacroContext.UserNameVisibility = Visibility.Visible;
                toMacroContext.DomainVisibility = Visibility.Visible;
                toMacroContext.PDFFileNameVisibility = Visibility.Hidden;
                toMacroContext.ApplicationNameVisibility = Visibility.Hidden;
                toMacroContext.PrinterNameVisibility = Visibility.Visible;
                toMacroContext.ProfileNameVisibility = Visibility.Visible;


                // Delimiters are copied only when both the "macroStart" and "macroEnd" keys exist;
                // if either is missing, MacroStart and MacroEnd are not set here.
                if ((this.DataContext as EmailOutlookComponent).GlobalValues != null && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    toMacroContext.MacroStart = (this.DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString();
                    toMacroContext.MacroEnd = (this.DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString();
                }

                // The "macroContextMenu" resource is looked up through the configured instance and
                // given that instance as DataContext, tying the menu to the settings made above.
                MAPIBCCMacroButton.ContextMenu = toMacroContext.FindResource("macroContextMenu") as ContextMenu;
                MAPIBCCMacroButton.ContextMenu.DataContext = toMacroContext;
                // Only MenuItem entries get the click handler and other elements are skipped;
                // because this runs only while the menu is first built, each item is subscribed
                // once.
                foreach (UIElement item in MAPIBCCMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }
            // Runs on every click, including the first; the popup is anchored to the button before
            // opening, and the component is then notified with the menu.
            if (MAPIBCCMacroButton.ContextMenu != null)
            {
                MAPIBCCMacroButton.ContextMenu.PlacementTarget = MAPIBCCMacroButton;
                MAPIBCCMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailOutlookComponent).OnChangedValue(MAPIBCCMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // The item's Tag holds the macro text, and each '[' and ']' in it is swapped for
                // the configured delimiters, e.g. Tag "[X]" with macroStart "<" and macroEnd ">"
                // becomes "<X>".
                String sendedValue = menuItem.Tag.ToString();
                if ((this.DataContext as EmailOutlookComponent).GlobalValues != null && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    sendedValue = sendedValue.Replace("[", (this.DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString());
                    sendedValue = sendedValue.Replace("]", (this.DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString());
                }
                // The caret is saved before Text is replaced; e.g. caret 3 in "abcdef" with "<X>"
                // gives "abc<X>def" and a caret of 3 + 3 = 6. UpdateSource writes the result to
                // the bound property immediately.
                int positionInTextBox = BCCAddressBox.CaretIndex;
                BCCAddressBox.Text = BCCAddressBox.Text.Insert(positionInTextBox, sendedValue);
                BCCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                BCCAddressBox.CaretIndex = positionInTextBox + sendedValue.Length;
            }
        }
        #endregion
    }
}
