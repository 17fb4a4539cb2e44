/*
 * Lets the user insert macros into the BCC address box. The first press of the macro button builds
 * a MacroContextMenu with only the workstation, user name, domain, printer name and profile name
 * entries shown. It stores the menu on the button and hooks every menu item to
 * MacroMenuItem_Click, and later presses reopen that same menu. Picking an item turns its tag into
 * macro text using the delimiters in the component's GlobalValues, inserts it at the caret and
 * writes the text back to the bound component.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils.NovaUtil;
using WC = System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    public partial class BCCAddressAtom : Atom
    {
        public BCCAddressAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built once and cached in the button's ContextMenu, so the visibility and
            // delimiter settings below are read only on the first click.
            if (OAuthBCCMacroButton.ContextMenu == null)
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

                // The delimiters are copied only when GlobalValues holds both macroStart and
                // macroEnd; otherwise the menu keeps its own defaults.
                if (((DataContext as EmailOAuthComponent).GlobalValues != null) && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroStart") && ((DataContext as EmailOAuthComponent).GlobalValues).ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = (((DataContext as EmailOAuthComponent).GlobalValues)["macroStart"]).ToString();
                    contextMenu.MacroEnd = (((DataContext as EmailOAuthComponent).GlobalValues)["macroEnd"]).ToString();
                }

                // The menu comes from the MacroContextMenu's resources, and that object becomes
                // the menu's DataContext so the settings made above go with it.
                OAuthBCCMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
                OAuthBCCMacroButton.ContextMenu.DataContext = contextMenu;

                foreach (var item in OAuthBCCMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            if (OAuthBCCMacroButton.ContextMenu != null)
            {
                // PlacementTarget positions the menu relative to the button; after it opens, the
                // component receives the menu through OnChangedValue on every click.
                OAuthBCCMacroButton.ContextMenu.PlacementTarget = OAuthBCCMacroButton;
                OAuthBCCMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailOAuthComponent).OnChangedValue(OAuthBCCMacroButton.ContextMenu);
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
                    // Every "[" and "]" in the tag is swapped for the configured delimiters; with
                    // macroStart "<" and macroEnd ">" the tag "[x]" becomes "<x>". Without both
                    // keys the brackets stay as they are.
                    textToInsert = textToInsert.Replace("[", (((DataContext as EmailOAuthComponent).GlobalValues)["macroStart"]).ToString());
                    textToInsert = textToInsert.Replace("]", (((DataContext as EmailOAuthComponent).GlobalValues)["macroEnd"]).ToString());
                }

                // The macro goes in at the caret rather than at the end; a caret at 4 and a
                // 6-character macro leave the caret at 10 afterwards.
                int i = BCCAddressBox.CaretIndex;
                BCCAddressBox.Text = BCCAddressBox.Text.Insert(i, textToInsert);
                // UpdateSource writes the edited text to the bound property at once instead of
                // waiting for the binding's usual trigger.
                BCCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // reset the caret index
                BCCAddressBox.CaretIndex = i + textToInsert.Length;
            }
        }  
    }
}
