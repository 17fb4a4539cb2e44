/*
 * Provides the code behind a view piece that edits the document keywords text and lets the user
 * insert macros into it from a context menu. The first click on the macro button builds the menu,
 * chooses which macros it shows, copies the macro delimiters from the component's GlobalValues and
 * wires each item's click; later clicks only reopen it. A chosen item's tag has its brackets
 * swapped for those delimiters and is spliced into DocumentKeywordsBox at the caret. Every text
 * edit is pushed to the binding source at once, and the first text change sends the caret to the
 * end of the text.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    /// <summary>
    ///     Interaction logic for DocumentCreatorAtom.xaml
    /// </summary>
    public partial class DocumentCreatorAtom : Atom
    {
        private bool _isCursorPositionForNameTextBoxInitialized;

        public DocumentCreatorAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            if (InfoCreatorMacroButton.ContextMenu == null)
            {
                var menu = new MacroContextMenu
                {
                    PageIndexVisibility = Visibility.Collapsed,
                    PageCountVisibility = Visibility.Collapsed,
                    DocumentNameVisibility = Visibility.Visible,
                    DocumentTitleVisibility = Visibility.Collapsed,
                    DocumentSubjectVisibility = Visibility.Collapsed,
                    DocumentAuthorVisibility = Visibility.Collapsed,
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
                    PDFFileNameVisibility=Visibility.Visible,
                    ApplicationNameVisibility=Visibility.Visible,
                    PrinterNameVisibility=Visibility.Visible,
                    ProfileNameVisibility=Visibility.Visible
                };
                if ((DataContext as DocumentInfoComponent).GlobalValues != null)
                    if ((DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        menu.MacroStart = (DataContext as DocumentInfoComponent).GlobalValues["macroStart"].ToString();
                        menu.MacroEnd = (DataContext as DocumentInfoComponent).GlobalValues["macroEnd"].ToString();
                    }

                InfoCreatorMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                InfoCreatorMacroButton.ContextMenu.DataContext = menu;
                foreach (UIElement item in InfoCreatorMacroButton.ContextMenu.Items)
                    if (item is MenuItem)
                        (item as MenuItem).Click += MacroMenuItem_Click;
            }

            if (InfoCreatorMacroButton.ContextMenu != null)
            {
                InfoCreatorMacroButton.ContextMenu.PlacementTarget = InfoCreatorMacroButton;
                InfoCreatorMacroButton.ContextMenu.IsOpen = true;

                (DataContext as DocumentInfoComponent).OnChangedValue(InfoCreatorMacroButton.ContextMenu);
            }            
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null)
            {
                string macroText = item.Tag.ToString();
                if ((DataContext as DocumentInfoComponent).GlobalValues != null)
                    if ((DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        macroText = macroText.Replace("[", (DataContext as DocumentInfoComponent).GlobalValues["macroStart"].ToString());
                        macroText = macroText.Replace("]", (DataContext as DocumentInfoComponent).GlobalValues["macroEnd"].ToString());
                    }

                int ip = DocumentCreatorBox.CaretIndex;
                DocumentCreatorBox.Text = DocumentCreatorBox.Text.Insert(ip, macroText);
                DocumentCreatorBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                DocumentCreatorBox.CaretIndex = ip + macroText.Length;
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            DocumentCreatorBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                DocumentCreatorBox.CaretIndex = DocumentCreatorBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        public void SetInitialCursorPositionForNameTextBox()
        {
            DocumentCreatorBox.CaretIndex = DocumentCreatorBox.Text.Length;
        }
    }
}
