/*
 * Adds a macro button to the BCC address box. The first click builds a macro context menu, keeps
 * it on the button and wires its items, and every click opens it. Picking an item inserts that
 * macro at the caret and pushes the new text to the bound EmailMapiComponent. Delimiters come from
 * the GlobalValues entries macroStart and macroEnd, when both are present.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for BCCAddress.xaml; the macros offered are those of the CC field.
    /// </summary>
    public partial class BCCAddressAtom : Atom
    {
        public BCCAddressAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            EmailMapiComponent component = DataContext as EmailMapiComponent;
            // The menu is built once and cached on the button, so the item Click handlers are
            // attached once and a pick inserts its macro a single time.
            if (MAPIBCCMacroButton.ContextMenu == null)
            {
                // Only workstation, user name, domain, printer name and profile name are shown;
                // document, date, time, page and counter entries are collapsed.
                MacroContextMenu menu = new MacroContextMenu()
                {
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
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,
                    PDFFileNameVisibility = Visibility.Collapsed,
                    ApplicationNameVisibility = Visibility.Collapsed,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };
                // Both keys must exist; otherwise the menu keeps MacroContextMenu's own
                // delimiters.
                if (component.GlobalValues != null && component.GlobalValues.ContainsKey("macroStart") && component.GlobalValues.ContainsKey("macroEnd"))
                {
                    menu.MacroStart = component.GlobalValues["macroStart"].ToString();
                    menu.MacroEnd = component.GlobalValues["macroEnd"].ToString();
                }
                MAPIBCCMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                // The configured MacroContextMenu becomes the menu's DataContext, linking the
                // resource to the settings made above.
                MAPIBCCMacroButton.ContextMenu.DataContext = menu;
                foreach (var item in MAPIBCCMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            if (MAPIBCCMacroButton.ContextMenu != null)
            {
                MAPIBCCMacroButton.ContextMenu.PlacementTarget = MAPIBCCMacroButton;
                MAPIBCCMacroButton.ContextMenu.IsOpen = true;
                component.OnChangedValue(MAPIBCCMacroButton.ContextMenu);
            }
        }

        /// <summary>Inserts the chosen macro at the caret, with the configured delimiters.</summary>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                EmailMapiComponent component = DataContext as EmailMapiComponent;
                // Square brackets in the Tag are swapped for the configured delimiters. With
                // macroStart '{' and macroEnd '}', a tag '[X]' becomes '{X}'.
                string macro = item.Tag.ToString();
                if (component.GlobalValues != null && component.GlobalValues.ContainsKey("macroStart") && component.GlobalValues.ContainsKey("macroEnd"))
                {
                    macro = macro.Replace("[", component.GlobalValues["macroStart"].ToString());
                    macro = macro.Replace("]", component.GlobalValues["macroEnd"].ToString());
                }
                int index = BCCAddressBox.CaretIndex;
                BCCAddressBox.Text = BCCAddressBox.Text.Insert(index, macro);
                // A TextBox binding writes back on focus loss by default, so the source is updated
                // here to reach the component at once.
                BCCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Replacing Text moves the caret, so the caret is put back just after the inserted
                // macro.
                BCCAddressBox.CaretIndex = index + macro.Length;
            }
        }
    }
}
