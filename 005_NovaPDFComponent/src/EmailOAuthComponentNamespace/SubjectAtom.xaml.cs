/*
 * Lets the user insert macro placeholders into the subject text box from a context menu next to
 * it. The menu is built on the first click of the macro button and reused afterwards. Each menu
 * item carries a bracketed token in its Tag. Clicking an item swaps the brackets for the
 * component's macroStart/macroEnd delimiters when both exist, inserts the token at the caret and
 * pushes the text to the bound source. Text edits also push the binding, and the first edit moves
 * the caret to the end.
 */
using System.Windows.Controls;
using System.Windows;
using WAFramework;
using ServiceClient;
using NovaPDFUtils.NovaUtil;
using System;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for SubjectAtom.xaml
    /// </summary>
    public partial class SubjectAtom : Atom
    {

        public SubjectAtom()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Builds the menu only while ContextMenu is null, so click handlers are attached exactly
        /// once; later clicks only reopen it. Page index, page count and counter entries are
        /// hidden, and all others are shown.
        /// </summary>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            if (OAuthSubjectMacroButton.ContextMenu == null)
            {
                MacroContextMenu menu = new MacroContextMenu
                {
                    PageIndexVisibility = System.Windows.Visibility.Collapsed,
                    PageCountVisibility = System.Windows.Visibility.Collapsed,
                    DocumentNameVisibility = System.Windows.Visibility.Visible,
                    DocumentTitleVisibility = System.Windows.Visibility.Visible,
                    DocumentSubjectVisibility = System.Windows.Visibility.Visible,
                    DocumentAuthorVisibility = System.Windows.Visibility.Visible,
                    DateVisibility = System.Windows.Visibility.Visible,
                    YearVisibility = System.Windows.Visibility.Visible,
                    MonthVisibility = System.Windows.Visibility.Visible,
                    DayVisibility = System.Windows.Visibility.Visible,
                    TimeVisibility = System.Windows.Visibility.Visible,
                    HourVisibility = System.Windows.Visibility.Visible,
                    MinuteVisibility = System.Windows.Visibility.Visible,
                    SecondVisibility = System.Windows.Visibility.Visible,
                    CounterVisibility = System.Windows.Visibility.Collapsed,
                    WorkstationVisibility = System.Windows.Visibility.Visible,
                    UserNameVisibility = System.Windows.Visibility.Visible,
                    DomainVisibility = System.Windows.Visibility.Visible,
                    PDFFileNameVisibility = System.Windows.Visibility.Visible,
                    ApplicationNameVisibility = System.Windows.Visibility.Visible,
                    PrinterNameVisibility = System.Windows.Visibility.Visible,
                    ProfileNameVisibility = System.Windows.Visibility.Visible
                };
                // Custom delimiters are applied only when GlobalValues exists and holds both
                // macroStart and macroEnd; otherwise the menu keeps its own defaults.
                if (((this.DataContext as EmailOAuthComponent).GlobalValues != null) && (this.DataContext as EmailOAuthComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailOAuthComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    menu.MacroStart = (this.DataContext as EmailOAuthComponent).GlobalValues["macroStart"].ToString();
                    menu.MacroEnd = (this.DataContext as EmailOAuthComponent).GlobalValues["macroEnd"].ToString();
                }
                // The menu is a resource looked up through the MacroContextMenu. Setting its
                // DataContext to that object lets its items bind to the visibility properties set
                // above.
                OAuthSubjectMacroButton.ContextMenu = menu.FindResource("macroContextMenu") as ContextMenu;
                OAuthSubjectMacroButton.ContextMenu.DataContext = menu;

                // Only MenuItem children get the insert handler, so non-item entries are skipped.
                foreach (UIElement contextItem in OAuthSubjectMacroButton.ContextMenu.Items)
                {
                    if (contextItem is MenuItem)
                    {
                        (contextItem as MenuItem).Click += new RoutedEventHandler(MacroMenuItem_Click);
                    }
                }
            }
            if (OAuthSubjectMacroButton.ContextMenu != null)
            { 
                OAuthSubjectMacroButton.ContextMenu.PlacementTarget = OAuthSubjectMacroButton; 
                // The component is notified with the opened menu after it becomes visible.
                OAuthSubjectMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as EmailOAuthComponent).OnChangedValue(OAuthSubjectMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                // Tag must be non-null. Every "[" and "]" is replaced. For example, "[date]" with
                // macroStart "<" and macroEnd ">" becomes "<date>".
                string insertedText = item.Tag.ToString();
                if (((this.DataContext as EmailOAuthComponent).GlobalValues != null) && (this.DataContext as EmailOAuthComponent).GlobalValues.ContainsKey("macroStart") && (this.DataContext as EmailOAuthComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    insertedText = insertedText.Replace("[", (this.DataContext as EmailOAuthComponent).GlobalValues["macroStart"].ToString());
                    insertedText = insertedText.Replace("]", (this.DataContext as EmailOAuthComponent).GlobalValues["macroEnd"].ToString());
                }
                int cursorPosition = SubjectBox.CaretIndex;
                SubjectBox.Text = SubjectBox.Text.Insert(cursorPosition, insertedText);
                // Pushes the new text to the bound property at once, rather than waiting for the
                // binding's own update trigger.
                SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // Puts the caret right after the inserted token. For example, caret 4 plus a
                // 6-character token gives caret 10.
                SubjectBox.CaretIndex = cursorPosition + insertedText.Length;
            }
        }

        /// <summary>
        /// Every text change is pushed to the source so validation runs immediately. Only the first
        /// change also moves the caret to the end, for the initially loaded text.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();   // Force validation
            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                SubjectBox.CaretIndex = SubjectBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        /// <summary>
        /// Stays false until the first TextChanged and is never reset, so the caret-to-end jump
        /// happens once per control instance.
        /// </summary>
        bool _isCursorPositionForNameTextBoxInitialized = false;
        /// <summary>
        /// Moves the caret to the end of the current subject regardless of the flag above.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            SubjectBox.CaretIndex = SubjectBox.Text.Length;
        }
    }
}
