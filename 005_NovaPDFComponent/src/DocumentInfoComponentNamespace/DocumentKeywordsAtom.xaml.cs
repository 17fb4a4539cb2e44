using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    /// <summary>
    ///     Interaction logic for DocumentKeywordsAtom.xaml
    /// </summary>
    public partial class DocumentKeywordsAtom : Atom
    {
        /// <summary>
        /// Turns true after the first text change, so the caret is sent to the end only once for
        /// each instance of this atom.
        /// </summary>
        private bool _isCursorPositionForNameTextBoxInitialized;

        public DocumentKeywordsAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built and its items wired only while the button has no context menu, so
            // later clicks reuse it and no item gets a second Click handler.
            if (InfoKeywordsMacroButton.ContextMenu == null)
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
                    PDFFileNameVisibility = Visibility.Visible,
                    ApplicationNameVisibility = Visibility.Visible,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };
                // The DataContext is expected to be the DocumentInfoComponent. The delimiters are
                // copied only if both macroStart and macroEnd keys exist; otherwise the menu keeps
                // the values it already has.
                if ((DataContext as DocumentInfoComponent).GlobalValues != null)
                    if ((DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        menu.MacroStart = (DataContext as DocumentInfoComponent).GlobalValues["macroStart"].ToString();
                        menu.MacroEnd = (DataContext as DocumentInfoComponent).GlobalValues["macroEnd"].ToString();
                    }

                // The ContextMenu shown is a resource found through the MacroContextMenu object.
                // That object is set as its DataContext so the visibilities and delimiters set
                // above reach the items.
                InfoKeywordsMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                InfoKeywordsMacroButton.ContextMenu.DataContext = menu;
                // Only MenuItem entries get the handler; any other element in Items is left alone.
                foreach (UIElement item in InfoKeywordsMacroButton.ContextMenu.Items)
                    if (item is MenuItem)
                        (item as MenuItem).Click += MacroMenuItem_Click;
            }

            if (InfoKeywordsMacroButton.ContextMenu != null)
            {
                // Anchors the popup to the button before opening it, then passes the menu to the
                // component through OnChangedValue.
                InfoKeywordsMacroButton.ContextMenu.PlacementTarget = InfoKeywordsMacroButton;
                InfoKeywordsMacroButton.ContextMenu.IsOpen = true;

                (DataContext as DocumentInfoComponent).OnChangedValue(InfoKeywordsMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null)
            {
                // The tag uses square brackets, which are swapped for the configured delimiters.
                // For example, tag "[X]" with macroStart "{" and macroEnd "}" becomes "{X}". Every
                // bracket in the tag is replaced, not just the outer pair.
                string macroText = item.Tag.ToString();
                if ((DataContext as DocumentInfoComponent).GlobalValues != null)
                    if ((DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as DocumentInfoComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        macroText = macroText.Replace("[", (DataContext as DocumentInfoComponent).GlobalValues["macroStart"].ToString());
                        macroText = macroText.Replace("]", (DataContext as DocumentInfoComponent).GlobalValues["macroEnd"].ToString());
                    }

                // Inserts at the caret. For example, text "ab" with caret 1 and macro "{X}" gives
                // "a{X}b", and the caret moves to 1 + 3 = 4, just after the macro. The source is
                // updated by hand so the component sees the inserted text.
                int ip = DocumentKeywordsBox.CaretIndex;
                DocumentKeywordsBox.Text = DocumentKeywordsBox.Text.Insert(ip, macroText);
                DocumentKeywordsBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                DocumentKeywordsBox.CaretIndex = ip + macroText.Length;
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes each change to the bound property right away instead of waiting for the
            // binding's own update trigger.
            DocumentKeywordsBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                DocumentKeywordsBox.CaretIndex = DocumentKeywordsBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        /// <summary>
        /// Puts the caret after the last character. The flag does not limit it, so it can be called
        /// any number of times.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            DocumentKeywordsBox.CaretIndex = DocumentKeywordsBox.Text.Length;
        }
    }
}
