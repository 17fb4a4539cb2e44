/*
 * Adds macro insertion to the CC address box. The macro button lazily creates one MacroContextMenu
 * that shows only the workstation, user name, domain, printer name and profile name entries. It
 * keeps the menu on the button and connects each item to MacroMenuItem_Click. A chosen item's tag
 * gets the delimiters from the EmailOAuthComponent's GlobalValues, is placed at the caret, and the
 * new text is pushed back to the component.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils.NovaUtil;
using WC = System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    public partial class CCAddressAtom : Atom
    {
        public CCAddressAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Only the first click gets past this check; the menu is then kept on the button, so
            // changes to the settings below take effect for a new menu only.
            if (OAuthCCMacroButton.ContextMenu == null)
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

                // Both macroStart and macroEnd must be present in GlobalValues for either
                // delimiter to be copied onto the menu.
                if (((DataContext as EmailOAuthComponent).GlobalValues != null) && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = (((DataContext as EmailOAuthComponent).GlobalValues)["macroStart"]).ToString();
                    contextMenu.MacroEnd = (((DataContext as EmailOAuthComponent).GlobalValues)["macroEnd"]).ToString();
                }

                // The ContextMenu is taken from the MacroContextMenu's resources and given that
                // object as its DataContext, carrying the visibility and delimiter values set
                // above.
                OAuthCCMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
                OAuthCCMacroButton.ContextMenu.DataContext = contextMenu;

                // Handlers are attached here, inside the one-time build, so each item fires
                // MacroMenuItem_Click once per pick rather than once per menu open.
                foreach (var item in OAuthCCMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            if (OAuthCCMacroButton.ContextMenu != null)
            {
                // The menu is shown relative to the CC macro button, and the opened menu is then
                // passed to the component's OnChangedValue.
                OAuthCCMacroButton.ContextMenu.PlacementTarget = OAuthCCMacroButton;
                OAuthCCMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailOAuthComponent).OnChangedValue(OAuthCCMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                string textToInsert = menuItem.Tag.ToString();

                if (((DataContext as EmailOAuthComponent).GlobalValues != null) && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    // All brackets in the tag are replaced; with delimiters "{" and "}" a tag
                    // "[y]" is inserted as "{y}".
                    textToInsert = textToInsert.Replace("[", (((DataContext as EmailOAuthComponent).GlobalValues)["macroStart"]).ToString());
                    textToInsert = textToInsert.Replace("]", (((DataContext as EmailOAuthComponent).GlobalValues)["macroEnd"]).ToString());
                }

                // The insertion point is the current caret; text before and after it is kept, so a
                // caret at 0 puts the macro in front of any typed addresses.
                int i = CCAddressBox.CaretIndex;
                CCAddressBox.Text = CCAddressBox.Text.Insert(i, textToInsert);
                // The binding is pushed at once so the component holds the new CC text right after
                // the insert.
                CCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // reset the caret index
                CCAddressBox.CaretIndex = i + textToInsert.Length;
            }
        }
    }
}
