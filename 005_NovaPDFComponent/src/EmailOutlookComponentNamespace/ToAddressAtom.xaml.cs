/*
 * Adds macro insertion to the To address box of the Outlook email settings, backed by an
 * EmailOutlookComponent. The first press of the macro button creates a MacroContextMenu showing
 * only the workstation, user name, domain, printer name and profile name entries. It caches the
 * menu on the button and connects its items to MacroMenuItem_Click. A picked item's tag gets the
 * delimiters from GlobalValues, is inserted at the caret, and the new text is pushed back to the
 * component.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils.NovaUtil;
using WC = System.Windows.Controls;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    public partial class ToAddressAtom : Atom  
    {
        public ToAddressAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // A null ContextMenu marks the first click; afterwards the cached menu is reused and
            // this setup does not run again.
            if (MAPIToMacroButton.ContextMenu == null)
            {
                MacroContextMenu contextMenu = new MacroContextMenu();
                contextMenu.PageIndexVisibility = Visibility.Collapsed;
                contextMenu.PageCountVisibility = Visibility.Collapsed;
                contextMenu.DocumentNameVisibility = Visibility.Collapsed;
                contextMenu.DocumentTitleVisibility = Visibility.Collapsed;
                contextMenu.DocumentSubjectVisibility = Visibility.Collapsed;
                contextMenu.DocumentAuthorVisibility = Visibility.Collapsed;
                contextMenu.DateVisibility = Visibility.Collapsed;
                contextMenu.YearVisibility = Visibility.Collapsed;
                contextMenu.MonthVisibility = Visibility.Collapsed;
                contextMenu.DayVisibility = Visibility.Collapsed;
                contextMenu.TimeVisibility = Visibility.Collapsed;
                contextMenu.HourVisibility = Visibility.Collapsed;
                contextMenu.MinuteVisibility = Visibility.Collapsed;
                contextMenu.SecondVisibility = Visibility.Collapsed;
                contextMenu.CounterVisibility = Visibility.Collapsed;
                contextMenu.WorkstationVisibility = Visibility.Visible;
                contextMenu.UserNameVisibility = Visibility.Visible;
                contextMenu.DomainVisibility = Visibility.Visible;
                contextMenu.PDFFileNameVisibility = Visibility.Collapsed;
                contextMenu.ApplicationNameVisibility = Visibility.Collapsed;
                contextMenu.PrinterNameVisibility = Visibility.Visible;
                contextMenu.ProfileNameVisibility = Visibility.Visible;

                // Delimiters are copied only when GlobalValues holds both macroStart and macroEnd,
                // leaving the menu's defaults otherwise.
                if (((DataContext as EmailOutlookComponent).GlobalValues != null) && ((DataContext as EmailOutlookComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as EmailOutlookComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = (((DataContext as EmailOutlookComponent).GlobalValues)["macroStart"]).ToString();
                    contextMenu.MacroEnd = (((DataContext as EmailOutlookComponent).GlobalValues)["macroEnd"]).ToString();
                }

                // The ContextMenu comes from the MacroContextMenu's resources, with that object as
                // its DataContext so the settings above apply to it.
                MAPIToMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
                MAPIToMacroButton.ContextMenu.DataContext = contextMenu;

                // Items are hooked once during the build, so each pick raises MacroMenuItem_Click
                // a single time.
                foreach (var item in MAPIToMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            if (MAPIToMacroButton.ContextMenu != null)
            {
                // The menu opens relative to the To macro button and is handed to the component's
                // OnChangedValue on each click.
                MAPIToMacroButton.ContextMenu.PlacementTarget = MAPIToMacroButton;
                MAPIToMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailOutlookComponent).OnChangedValue(MAPIToMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                string textToInsert = menuItem.Tag.ToString();

                if (((DataContext as EmailOutlookComponent).GlobalValues != null) && ((DataContext as EmailOutlookComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as EmailOutlookComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    // Each "[" and "]" is replaced by the configured delimiters; with "%" and "%"
                    // the tag "[x]" becomes "%x%".
                    textToInsert = textToInsert.Replace("[", (((DataContext as EmailOutlookComponent).GlobalValues)["macroStart"]).ToString());
                    textToInsert = textToInsert.Replace("]", (((DataContext as EmailOutlookComponent).GlobalValues)["macroEnd"]).ToString());
                }

                // The macro lands at the caret, so existing addresses on either side are kept; a
                // caret at 3 and a 5-character macro leave the caret at 8.
                int i = ToAddressBox.CaretIndex;
                ToAddressBox.Text = ToAddressBox.Text.Insert(i, textToInsert);
                // UpdateSource sends the edited To text to the component right away instead of
                // waiting for the binding's trigger.
                ToAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // reset the caret index
                ToAddressBox.CaretIndex = i + textToInsert.Length;
            }
        }
    }
}
