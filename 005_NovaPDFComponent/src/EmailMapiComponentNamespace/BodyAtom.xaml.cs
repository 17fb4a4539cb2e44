/*
 * Adds a macro button to the message body box. On the first click it builds a macro context menu,
 * caches it on the button and hooks each item. Every click reopens that menu. Choosing an item
 * inserts the macro at the caret and updates the bound EmailMapiComponent. The delimiters come
 * from the GlobalValues keys macroStart and macroEnd, but only when both exist.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for BodyAtom.xaml; the macros offered are those of the subject field.
    /// </summary>
    public partial class BodyAtom : Atom
    {
        public BodyAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            EmailMapiComponent component = DataContext as EmailMapiComponent;
            // The menu is built and cached only when the button has none, so the item handlers are
            // never attached twice.
            if (MAPIContentMacroButton.ContextMenu == null)
            {
                // Everything is offered except page index, page count and counter, which are
                // collapsed.
                MacroContextMenu menu = new MacroContextMenu()
                {
                    PageIndexVisibility = Visibility.Collapsed,
                    PageCountVisibility = Visibility.Collapsed,
                    DocumentNameVisibility = Visibility.Visible,
                    DocumentTitleVisibility = Visibility.Visible,
                    DocumentSubjectVisibility = Visibility.Visible,
                    DocumentAuthorVisibility = Visibility.Visible,
                    DateVisibility = Visibility.Visible,
                    YearVisibility = Visibility.Visible,
                    MonthVisibility = Visibility.Visible,
                    DayVisibility = Visibility.Visible,
                    TimeVisibility = Visibility.Visible,
                    HourVisibility = Visibility.Visible,
                    MinuteVisibility = Visibility.Visible,
                    SecondVisibility = Visibility.Visible,
                    CounterVisibility = Visibility.Collapsed,
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,
                    PDFFileNameVisibility = Visibility.Visible,
                    ApplicationNameVisibility = Visibility.Visible,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };
                // Without both keys, the menu keeps MacroContextMenu's default delimiters.
                if (component.GlobalValues != null && component.GlobalValues.ContainsKey("macroStart") && component.GlobalValues.ContainsKey("macroEnd"))
                {
                    menu.MacroStart = component.GlobalValues["macroStart"].ToString();
                    menu.MacroEnd = component.GlobalValues["macroEnd"].ToString();
                }
                MAPIContentMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                // The MacroContextMenu object is the DataContext of the resource menu, tying it to
                // the settings made above.
                MAPIContentMacroButton.ContextMenu.DataContext = menu;
                foreach (var item in MAPIContentMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }

            if (MAPIContentMacroButton.ContextMenu != null)
            {
                MAPIContentMacroButton.ContextMenu.PlacementTarget = MAPIContentMacroButton;
                MAPIContentMacroButton.ContextMenu.IsOpen = true;
                component.OnChangedValue(MAPIContentMacroButton.ContextMenu);
            }
        }

        /// <summary>Inserts the chosen macro at the caret, with the configured delimiters.</summary>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                EmailMapiComponent component = DataContext as EmailMapiComponent;
                // Each '[' and ']' in the Tag becomes the configured start and end delimiter. For
                // example, '[X]' becomes '<X>' when macroStart is '<' and macroEnd is '>'.
                string macro = item.Tag.ToString();
                if (component.GlobalValues != null && component.GlobalValues.ContainsKey("macroStart") && component.GlobalValues.ContainsKey("macroEnd"))
                {
                    macro = macro.Replace("[", component.GlobalValues["macroStart"].ToString());
                    macro = macro.Replace("]", component.GlobalValues["macroEnd"].ToString());
                }
                // Example: with body 'Hi ' and caret 3, a 4-character macro is inserted at index 3
                // and the caret moves to 7.
                int index = BodyBox.CaretIndex;
                BodyBox.Text = BodyBox.Text.Insert(index, macro);
                // A TextBox's Text binding normally updates on lost focus, so it is pushed now so
                // the component sees the change immediately.
                BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // Setting Text moves the caret, so it is restored to just past the macro.
                BodyBox.CaretIndex = index + macro.Length;
            }
        }
    }
}
