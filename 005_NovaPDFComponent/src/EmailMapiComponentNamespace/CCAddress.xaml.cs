/*
 * Lets the user insert macros into the CC address text box, which is bound through DataContext to
 * an EmailMapiComponent. The first click on the macro button builds a MacroContextMenu that shows
 * only the workstation, user name, domain, printer name and profile name entries. It attaches a
 * Click handler to each MenuItem in that menu and keeps the menu on the button, so later clicks
 * reuse it. Choosing an item rewrites its Tag with the delimiters from GlobalValues and inserts
 * the result at the caret.
 */
using NovaPDFUtils.NovaUtil;
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for CCAddress.xaml
    /// </summary>
    public partial class CCAddressAtom : WAFramework.Atom
    {
        public CCAddressAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the menu on the first click only, because the null check fails once ContextMenu
        /// is set. This also means each menu item gets exactly one Click handler.
        /// </summary>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            if (MAPICCMacroButton.ContextMenu == null)
            {
                NovaPDFUtils.NovaUtil.MacroContextMenu menu = new NovaPDFUtils.NovaUtil.MacroContextMenu();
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
                // Delimiters are copied only when GlobalValues exists and holds both "macroStart"
                // and "macroEnd". Otherwise the menu keeps whatever defaults MacroContextMenu has.
                if (((DataContext as EmailMapiComponent).GlobalValues != null) && ((DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart")) && ((DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd")))
                {
                    menu.MacroStart = (DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString();
                    menu.MacroEnd = (DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString();
                }
                // The ContextMenu comes from the helper's resources, and the helper itself becomes
                // its DataContext, so the visibility and delimiter properties set above can reach
                // the menu.
                MAPICCMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                MAPICCMacroButton.ContextMenu.DataContext = menu;
                foreach (UIElement item in MAPICCMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            // The menu is opened under the button on every click. The same menu object is then
            // passed to the component's OnChangedValue.
            if (MAPICCMacroButton.ContextMenu != null)
            {
                MAPICCMacroButton.ContextMenu.PlacementTarget = MAPICCMacroButton;
                MAPICCMacroButton.ContextMenu.IsOpen = true;
                (DataContext as EmailMapiComponent).OnChangedValue(MAPICCMacroButton.ContextMenu);
            }
        }
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // The Tag holds the macro written with square brackets.
                string macro = item.Tag.ToString();

                // The brackets are swapped for the configured delimiters only when both keys
                // exist. With macroStart "<" and macroEnd ">", the Tag "[x]" becomes "<x>".
                // Without the keys, the bracket form is inserted unchanged.
                if (((DataContext as EmailMapiComponent).GlobalValues != null) && ((DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroStart")) && ((DataContext as EmailMapiComponent).GlobalValues.ContainsKey("macroEnd")))
                {
                    macro = macro.Replace("[", (DataContext as EmailMapiComponent).GlobalValues["macroStart"].ToString());
                    macro = macro.Replace("]", (DataContext as EmailMapiComponent).GlobalValues["macroEnd"].ToString());
                }

                // The insert position is captured before Text changes. For example, with the caret
                // at 5 and a 6-character macro, the caret ends at 11.
                int index = CCAddressBox.CaretIndex;
                CCAddressBox.Text = CCAddressBox.Text.Insert(index, macro);
                // Update binding source
                CCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Place the cursor after the inserted macro
                CCAddressBox.CaretIndex = index + macro.Length;
            }
        }
    }
}
