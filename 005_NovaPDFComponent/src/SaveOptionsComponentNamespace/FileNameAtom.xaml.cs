/*
 * Backs the output file name text box. A macro button opens a context menu, built on first use,
 * whose items insert placeholder tokens at the caret. When the SaveOptionsComponent data context
 * supplies both macroStart and macroEnd values, the square brackets in each token are replaced
 * with them. Every text change is pushed to the binding source immediately, and the first change
 * moves the caret to the end. A key press arms a one-shot flag, so only the next text change after
 * typing is left unhandled; other text changes are marked handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NovaPDFUtils;
using WAFramework;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    public partial class FileNameAtom
    {
        /// <summary>
        /// Set on the first text change so that the caret is moved to the end of the text only
        /// once.
        /// </summary>
        private bool _isCursorPositionForFileTextBoxInitialized;
        /// <summary>
        /// Raised by any key press and consumed by the next text change; while it is false, text
        /// changes are marked handled.
        /// </summary>
        private bool suggestAutocompletion;

        public FileNameAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is built on the first click and kept on the button, so later clicks only
            // reopen it.
            if (SaveFileMacroButton.ContextMenu == null)
            {
                var macroContextMenu = new NovaUtil.MacroContextMenu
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
                    CounterVisibility = Visibility.Visible,
                    WorkstationVisibility = Visibility.Visible,
                    UserNameVisibility = Visibility.Visible,
                    DomainVisibility = Visibility.Visible,
                    PDFFileNameVisibility = Visibility.Collapsed,
                    ApplicationNameVisibility = Visibility.Visible,
                    PrinterNameVisibility = Visibility.Visible,
                    ProfileNameVisibility = Visibility.Visible
                };
                // Custom delimiters apply only when both keys exist; otherwise the menu keeps its
                // own defaults.
                if (((SaveOptionsComponent) DataContext).GlobalValues != null &&
                    ((SaveOptionsComponent) DataContext).GlobalValues.ContainsKey("macroStart") &&
                    ((SaveOptionsComponent) DataContext).GlobalValues.ContainsKey("macroEnd"))
                {
                    macroContextMenu.MacroStart =
                        ((SaveOptionsComponent) DataContext).GlobalValues["macroStart"].ToString();
                    macroContextMenu.MacroEnd = ((SaveOptionsComponent) DataContext).GlobalValues["macroEnd"].ToString();
                }
                // The menu is a resource of the MacroContextMenu object, which then becomes its
                // data context.
                SaveFileMacroButton.ContextMenu = macroContextMenu.FindResource("macroContextMenu") as ContextMenu;
                SaveFileMacroButton.ContextMenu.DataContext = macroContextMenu;
                // Only MenuItem entries get the insert handler; any other elements in the menu are
                // skipped.
                foreach (UIElement item in SaveFileMacroButton.ContextMenu.Items)
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += MacroMenuItem_Click;
                    }
                }
            }
            if (SaveFileMacroButton.ContextMenu != null)
            {
                SaveFileMacroButton.ContextMenu.PlacementTarget = SaveFileMacroButton;
                SaveFileMacroButton.ContextMenu.IsOpen = true;
                ((SaveOptionsComponent) DataContext).OnChangedValue(SaveFileMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = sender as MenuItem;
            if (selectedItem != null)
            {
                // The Tag holds the macro text in square brackets, and every bracket is swapped,
                // e.g. [X] with delimiters << and >> becomes <<X>>.
                string insertedMacro = selectedItem.Tag.ToString();
                if (((SaveOptionsComponent) DataContext).GlobalValues != null &&
                    ((SaveOptionsComponent) DataContext).GlobalValues.ContainsKey("macroStart") &&
                    ((SaveOptionsComponent) DataContext).GlobalValues.ContainsKey("macroEnd"))
                {
                    insertedMacro = insertedMacro.Replace("[",
                        ((SaveOptionsComponent) DataContext).GlobalValues["macroStart"].ToString());
                    insertedMacro = insertedMacro.Replace("]",
                        ((SaveOptionsComponent) DataContext).GlobalValues["macroEnd"].ToString());
                }
                var caretIndex = FileTextBox.CaretIndex;
                // The macro is inserted at the caret without replacing any selection. The source
                // is then updated, and the caret moves past the insertion, e.g. caret 4 plus a
                // 6-character macro leaves it at 10.
                FileTextBox.Text = FileTextBox.Text.Insert(caretIndex, insertedMacro);
                FileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                FileTextBox.CaretIndex = caretIndex + insertedMacro.Length;
            }
        }

        private void FileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writing the binding source on every change keeps the bound value current instead of
            // waiting for focus loss.
            FileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (!_isCursorPositionForFileTextBoxInitialized)
            {
                FileTextBox.CaretIndex = FileTextBox.Text.Length;
                _isCursorPositionForFileTextBoxInitialized = true;
            }
            if (!suggestAutocompletion)
            {
                e.Handled = true;
            }
            else
            {
                suggestAutocompletion = false;
            }
        }

        /// <summary>
        /// Moves the caret to the end of the current text on request, independent of the one-time
        /// move done on the first text change.
        /// </summary>
        public void SetInitialCursorPositionForFileTextBox()
        {
            FileTextBox.CaretIndex = FileTextBox.Text.Length;
        }

        /// <summary>
        /// The preview event fires before the key changes the text, so the TextChanged that follows
        /// sees the flag set.
        /// </summary>
        private void FileTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }
    }
}
