/*
 * Fills the FromAddressBox text box with macro tokens picked from a context menu on
 * MAPIFromMacroButton. The first click of the button builds that menu and stores it on the button,
 * so later clicks reuse it. Each menu item's click inserts its token text at the caret and pushes
 * the new text to the bound source. Both handlers cast DataContext to EmailOutlookComponent, whose
 * GlobalValues may supply the macro delimiters.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    public partial class FromAddressAtom : Atom
    {
        public FromAddressAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built only while the button has none, so item Click handlers are
            // attached once rather than on every click.
            if (MAPIFromMacroButton.ContextMenu == null)
            {
                NovaUtil.MacroContextMenu menu = new NovaUtil.MacroContextMenu();

                // Only the workstation, user name, domain, printer name and profile name entries
                // stay visible; the document, date, time, counter, PDF file name and application
                // name entries are collapsed.
                menu.PageIndexVisibility = Visibility.Collapsed;
                menu.PageCountVisibility = Visibility.Collapsed;
                menu.DocumentNameVisibility = Visibility.Collapsed;
                menu.DocumentTitleVisibility = Visibility.Collapsed;
                menu.DocumentSubjectVisibility = Visibility.Collapsed;
                menu.DocumentAuthorVisibility = Visibility.Collapsed;
                menu.DateVisibility = Visibility.Collapsed;
                menu.YearVisibility = Visibility.Collapsed;
                menu.MonthVisibility = Visibility.Collapsed;
                menu.DayVisibility = Visibility.Collapsed;
                menu.TimeVisibility = Visibility.Collapsed;
                menu.HourVisibility = Visibility.Collapsed;
                menu.MinuteVisibility = Visibility.Collapsed;
                menu.SecondVisibility = Visibility.Collapsed;
                menu.CounterVisibility = Visibility.Collapsed;

                menu.WorkstationVisibility = Visibility.Visible;
                menu.UserNameVisibility = Visibility.Visible;
                menu.DomainVisibility = Visibility.Visible;
                menu.PDFFileNameVisibility = Visibility.Collapsed;
                menu.ApplicationNameVisibility = Visibility.Collapsed;

                menu.PrinterNameVisibility = Visibility.Visible;
                menu.ProfileNameVisibility = Visibility.Visible;

                // Delimiters are copied only when both keys exist; otherwise the menu keeps its
                // own MacroStart and MacroEnd values.
                if (((DataContext as EmailOutlookComponent).GlobalValues != null) &&
                    ((DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart")) &&
                    ((DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd")))
                {
                    menu.MacroStart = (DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString();
                    menu.MacroEnd = (DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString();
                }

                // The MacroContextMenu object is set as the data context of the resource menu it
                // supplies.
                MAPIFromMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                MAPIFromMacroButton.ContextMenu.DataContext = menu;

                // Only MenuItem entries get the handler; other item types in the menu are skipped.
                foreach (Object obj in MAPIFromMacroButton.ContextMenu.Items)
                {
                    if (obj is MenuItem)
                        (obj as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                }
            }
            if (MAPIFromMacroButton.ContextMenu != null)
            {
                // The menu opens against the button, and the component is then told through
                // OnChangedValue, with the menu passed.
                MAPIFromMacroButton.ContextMenu.PlacementTarget = MAPIFromMacroButton;
                MAPIFromMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailOutlookComponent).OnChangedValue(MAPIFromMacroButton.ContextMenu);
            }
        }

        /// <summary>
        /// Inserts the clicked item's Tag text into FromAddressBox at the current caret.
        /// </summary>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        { 
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // Every square bracket in the Tag is replaced, e.g. Tag "[User]" with macroStart
                // "%" and macroEnd "%" becomes "%User%".
                string txt = item.Tag.ToString();

                if (((DataContext as EmailOutlookComponent).GlobalValues != null) &&
                    ((DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroStart")) &&
                    ((DataContext as EmailOutlookComponent).GlobalValues.ContainsKey("macroEnd")))
                {
                    txt = txt.Replace("[", (DataContext as EmailOutlookComponent).GlobalValues["macroStart"].ToString());
                    txt = txt.Replace("]", (DataContext as EmailOutlookComponent).GlobalValues["macroEnd"].ToString());
                }

                // Caret is read before Text is replaced, because assigning Text moves it;
                // afterwards it sits past the insertion, e.g. caret 4 plus a 6-character token
                // gives 10.
                int position = FromAddressBox.CaretIndex;
                FromAddressBox.Text = FromAddressBox.Text.Insert(position, txt);
                // Pushes the text to the bound source now instead of waiting for the binding's
                // update trigger.
                FromAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                FromAddressBox.CaretIndex = position + txt.Length;
            }
        }
    }
}
