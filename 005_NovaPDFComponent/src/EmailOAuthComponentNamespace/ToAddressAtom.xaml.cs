/*
 * Code-behind for a WPF view that edits a "To" address, with an EmailOAuthComponent as its
 * DataContext. Clicking the macro button builds a context menu on the first click and then reopens
 * the same menu. The menu shows the workstation, user name, domain, printer name and profile name
 * macros, and it uses macro delimiters taken from the component's GlobalValues. Picking a menu
 * item inserts that macro at the caret in ToAddressBox and pushes the new text to the bound
 * source.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for ToAddressAtom.xaml
    /// </summary>
    public partial class ToAddressAtom
    {
        public ToAddressAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built only once, so each item's Click handler is attached only once and
            // later clicks reuse the menu.
            if (OAuthToMacroButton.ContextMenu == null)
            {
                NovaPDFUtils.NovaUtil.MacroContextMenu macroRef = new NovaPDFUtils.NovaUtil.MacroContextMenu
                {
                    PageIndexVisibility = Visibility.Collapsed,
                    PageCountVisibility = Visibility.Collapsed,
                    DocumentNameVisibility = Visibility.Collapsed,
                    DocumentTitleVisibility = Visibility.Collapsed,
                    DocumentSubjectVisibility = Visibility.Collapsed,
                    DocumentAuthorVisibility = Visibility.Collapsed,
                    DateVisibility  = Visibility.Collapsed,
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
                // The delimiters are copied only when both keys are present; otherwise the menu
                // keeps its own MacroStart and MacroEnd values.
                if ((((EmailOAuthComponent)(DataContext)).GlobalValues != null) &&
                    ((EmailOAuthComponent)(DataContext)).GlobalValues.ContainsKey("macroStart") &&
                    ((EmailOAuthComponent)(DataContext)).GlobalValues.ContainsKey("macroEnd"))
                {
                    macroRef.MacroStart = ((EmailOAuthComponent)(DataContext)).GlobalValues["macroStart"].ToString();
                    macroRef.MacroEnd = ((EmailOAuthComponent)(DataContext)).GlobalValues["macroEnd"].ToString();
                }
                // The menu comes from macroRef's resources, and its DataContext is set to macroRef
                // so the visibility and delimiter properties set above reach it.
                OAuthToMacroButton.ContextMenu = macroRef.FindResource("macroContextMenu") as ContextMenu;
                OAuthToMacroButton.ContextMenu.DataContext = macroRef;

                foreach (UIElement uiElement in OAuthToMacroButton.ContextMenu.Items)
                {
                    // Only MenuItem entries get the insert handler; any other item type is
                    // skipped.
                    if (uiElement is MenuItem)
                    {
                        (uiElement as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            // The "as" cast above yields null if the resource is not a ContextMenu, so the menu is
            // opened only when one exists.
            if (OAuthToMacroButton.ContextMenu != null)
            {
                // Anchoring the menu to the button places it beside the button when the code opens
                // it.
                OAuthToMacroButton.ContextMenu.PlacementTarget = OAuthToMacroButton;
                OAuthToMacroButton.ContextMenu.IsOpen = true;
                ((EmailOAuthComponent)(DataContext)).OnChangedValue(OAuthToMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item != null)
            {
                // The Tag holds the macro in bracket form. For example, with macroStart "%" and
                // macroEnd "%", "[Name]" becomes "%Name%".
                string macro = item.Tag.ToString();
                if ((((EmailOAuthComponent)(DataContext)).GlobalValues != null) &&
                    ((EmailOAuthComponent)(DataContext)).GlobalValues.ContainsKey("macroStart") &&
                    ((EmailOAuthComponent)(DataContext)).GlobalValues.ContainsKey("macroEnd"))
                {
                    macro = macro.Replace("[", ((EmailOAuthComponent)(DataContext)).GlobalValues["macroStart"].ToString());
                    macro = macro.Replace("]", ((EmailOAuthComponent)(DataContext)).GlobalValues["macroEnd"].ToString());
                }

                // The macro is inserted at the caret. For example, with text "ab", caret 1 and
                // macro "%M%", the result is "a%M%b".
                int cursorPos = ToAddressBox.CaretIndex;
                ToAddressBox.Text = ToAddressBox.Text.Insert(cursorPos, macro);
                // This pushes the text to the bound property now instead of waiting for the
                // binding's own update trigger.
                ToAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // The caret is moved to just after the inserted macro, which is index 4 in the
                // example above.
                ToAddressBox.CaretIndex = cursorPos + macro.Length;
            }
        }
    }
}
