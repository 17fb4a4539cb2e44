/*
 * Code-behind for the CC address atom. A button opens a macro menu, and picking an entry inserts
 * that macro's text into CCAddressBox at the caret. MacroClick builds the menu on first use,
 * leaves only the workstation, user name, domain, printer name and profile name entries visible,
 * and wires each MenuItem to MacroMenuItem_Click. Both handlers take the macro delimiters from the
 * EmailOutlookComponent in DataContext, under the GlobalValues keys "macroStart" and "macroEnd",
 * and only when both keys exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;

using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// Interaction logic for CCAddress.xaml
    /// </summary>
    
    public partial class CCAddressAtom : Atom
    {
        public CCAddressAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built only while the button has none. Later clicks skip straight to
            // opening it, so the Click handlers below are attached once, not once per click.
            if (MAPICCMacroButton.ContextMenu == null)
            {

                MacroContextMenu macroMenu = new MacroContextMenu();
                macroMenu.PageIndexVisibility = Visibility.Collapsed;
                macroMenu.PageCountVisibility = Visibility.Collapsed;
                macroMenu.DocumentNameVisibility = Visibility.Collapsed;
                macroMenu.DocumentTitleVisibility = Visibility.Collapsed;
                macroMenu.DocumentSubjectVisibility = Visibility.Collapsed;
                macroMenu.DocumentAuthorVisibility = Visibility.Collapsed;
                macroMenu.DateVisibility = Visibility.Collapsed;
                macroMenu.YearVisibility = Visibility.Collapsed;
                macroMenu.MonthVisibility = Visibility.Collapsed;
                macroMenu.DayVisibility = Visibility.Collapsed;
                macroMenu.TimeVisibility = Visibility.Collapsed;
                macroMenu.HourVisibility = Visibility.Collapsed;
                macroMenu.MinuteVisibility = Visibility.Collapsed;
                macroMenu.SecondVisibility = Visibility.Collapsed;
                macroMenu.CounterVisibility = Visibility.Collapsed;
                macroMenu.WorkstationVisibility = Visibility.Visible;
                macroMenu.UserNameVisibility = Visibility.Visible;
                macroMenu.DomainVisibility = Visibility.Visible;
                macroMenu.PDFFileNameVisibility = Visibility.Collapsed;
                macroMenu.ApplicationNameVisibility = Visibility.Collapsed;
                macroMenu.PrinterNameVisibility = Visibility.Visible;
                macroMenu.ProfileNameVisibility = Visibility.Visible;

                // The delimiters are copied to the menu only when both keys are present. Otherwise
                // the menu keeps whatever MacroStart and MacroEnd it was constructed with.
                if (((this.DataContext as EmailOutlookComponent).GlobalValues != null) && ((this.DataContext as EmailOutlookComponent).GlobalValues).ContainsKey("macroStart") && ((this.DataContext as EmailOutlookComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    macroMenu.MacroStart = (this.DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString();
                    macroMenu.MacroEnd = (this.DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString();
                }

                // The ContextMenu is taken from macroMenu's own resources, and its DataContext is
                // pointed at macroMenu, the object that holds the settings made above.
                this.MAPICCMacroButton.ContextMenu = macroMenu.FindResource("macroContextMenu") as ContextMenu;
                this.MAPICCMacroButton.ContextMenu.DataContext = macroMenu;

                foreach (UIElement item in MAPICCMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        ((item as MenuItem)).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }

            if (MAPICCMacroButton.ContextMenu != null)
            {
                MAPICCMacroButton.ContextMenu.PlacementTarget = MAPICCMacroButton;
                MAPICCMacroButton.ContextMenu.IsOpen = true;

                (this.DataContext as EmailOutlookComponent).OnChangedValue(MAPICCMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem selectedMenuItem = sender as MenuItem;

            if (selectedMenuItem != null)
            {
                string textToInsert = selectedMenuItem.Tag.ToString();

                // Each item's Tag holds the macro in square brackets, and every "[" and "]" is
                // replaced when both keys exist. For example, Tag "[X]" with macroStart "%" and
                // macroEnd "%" becomes "%X%". Without the keys, the brackets are inserted as they
                // are.
                if ((this.DataContext as EmailOutlookComponent).GlobalValues != null && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    textToInsert = textToInsert.Replace("[", (this.DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString());
                    textToInsert = textToInsert.Replace("]", (this.DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString());
                }

                // With text "a;b" and the caret at 2, inserting "%X%" gives "a;%X%b", and the
                // caret moves to 2 + 3 = 5, just after the insertion.
                int caretIndex = CCAddressBox.CaretIndex;
                CCAddressBox.Text = CCAddressBox.Text.Insert(caretIndex, textToInsert);
                // Setting Text in code does not reach a binding whose trigger is LostFocus, the
                // WPF default for TextBox.Text, so UpdateSource writes the new value to the
                // binding source at once.
                CCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                CCAddressBox.CaretIndex = caretIndex + textToInsert.Length;
            }
        }
    }
}
