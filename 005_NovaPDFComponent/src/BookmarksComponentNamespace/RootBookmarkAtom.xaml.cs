/*
 * A WPF control for the root bookmark that lets the user type a name or insert macro placeholders
 * into it from a menu on a macro button. The first button click builds and caches a menu of macros
 * and subscribes each item; clicking an item inserts its tag text at the caret of the name box.
 * Macro delimiters come from the BookmarksComponent data context's GlobalValues when both
 * "macroStart" and "macroEnd" are present. Every name change is written to the binding source at
 * once, and a flag set on key-down separates typed changes from other ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFUtils.AutoCompletion;
using System.Windows.Input;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    /// <summary>
    /// Interaction logic for RootBookmarkAtom.xaml
    /// </summary>
    public partial class RootBookmarkAtom : Atom
    {
        public RootBookmarkAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The menu is built only while the button has none, so later clicks reopen the same menu;
        /// page index, page count and counter macros are hidden for bookmarks.
        /// </summary>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            if (BookmarksRootMacroButton.ContextMenu == null)
            {
                NovaPDFUtils.NovaUtil.MacroContextMenu contextMenu = new NovaPDFUtils.NovaUtil.MacroContextMenu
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

                // Both keys must exist for the delimiters to be copied; otherwise the menu keeps
                // its own defaults.
                if ((DataContext as BookmarksComponent).GlobalValues != null && (DataContext as BookmarksComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as BookmarksComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    contextMenu.MacroStart = (DataContext as BookmarksComponent).GlobalValues["macroStart"].ToString();
                    contextMenu.MacroEnd = (DataContext as BookmarksComponent).GlobalValues["macroEnd"].ToString();
                }

                // The menu comes from the resources of the MacroContextMenu object, which becomes
                // its DataContext so the visibility and delimiter properties set above can apply.
                BookmarksRootMacroButton.ContextMenu = contextMenu.FindResource("macroContextMenu") as ContextMenu;
                BookmarksRootMacroButton.ContextMenu.DataContext = contextMenu;

                // Only items directly in the menu's Items are subscribed; anything that is not a
                // MenuItem is skipped.
                foreach (var menuItem in BookmarksRootMacroButton.ContextMenu.Items)
                    if (menuItem is MenuItem)
                        (menuItem as MenuItem).Click += MacroMenuItem_Click;
            }

            // Checked again because the resource lookup with 'as' can leave the menu null.
            if (BookmarksRootMacroButton.ContextMenu != null)
            {
                // Setting the placement target makes the menu open at the button rather than at
                // the mouse position.
                BookmarksRootMacroButton.ContextMenu.PlacementTarget = BookmarksRootMacroButton;

                BookmarksRootMacroButton.ContextMenu.IsOpen = true;
                (DataContext as BookmarksComponent).OnChangedValue(BookmarksRootMacroButton.ContextMenu);
            }
        }

        void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                // Example: tag "[Date]" with macroStart "<" and macroEnd ">" becomes "<Date>";
                // inserted at caret 3 of "abcdef" it gives "abc<Date>def" and the caret moves to
                // 9.
                string currentText = menuItem.Tag.ToString();

                if ((DataContext as BookmarksComponent).GlobalValues != null && (DataContext as BookmarksComponent).GlobalValues.ContainsKey("macroStart") && (DataContext as BookmarksComponent).GlobalValues.ContainsKey("macroEnd"))
                {
                    currentText = currentText.Replace("[", (DataContext as BookmarksComponent).GlobalValues["macroStart"].ToString());
                    currentText = currentText.Replace("]", (DataContext as BookmarksComponent).GlobalValues["macroEnd"].ToString());
                }

                int caretIndex = NameTextBox.CaretIndex;

                NameTextBox.Text = NameTextBox.Text.Insert(caretIndex, currentText);

                // The inserted text is written to the bound property immediately, not when the box
                // loses focus.
                NameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                NameTextBox.CaretIndex = caretIndex + currentText.Length;
            }
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            NameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // Only the first text change moves the caret to the end of the text; after that the
            // caret is left where it is.
            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                NameTextBox.CaretIndex = NameTextBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }

            // A change not preceded by a key press is marked handled so it does not bubble
            // further.
            if (suggestAutocompletion == false)
            {
                e.Handled = true;
                return;
            }

            // The flag is cleared so each key press covers only one text change.
            suggestAutocompletion = false;
        }

        private bool _isCursorPositionForNameTextBoxInitialized = false;

        /// <summary>
        /// Lets other code place the caret after the last character of the name at any time.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            NameTextBox.CaretIndex = NameTextBox.Text.Length;
        }

        private bool suggestAutocompletion = false;

        /// <summary>
        /// Runs before the key changes the text, so the following TextChanged sees the flag set.
        /// </summary>
        private void NameTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }
    }
}
