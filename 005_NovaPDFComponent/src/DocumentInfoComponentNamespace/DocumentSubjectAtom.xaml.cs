/*
 * Lets the user insert placeholder macros into the document subject text box from a menu on a
 * macro button. MacroClick builds that menu once, showing the name, date and time, machine, user,
 * file, application, printer and profile entries, and hooks its items to MacroMenuItem_Click. That
 * handler swaps the item tag's brackets for the delimiters in the component's GlobalValues,
 * splices the result in at the caret and pushes the text to the binding source.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    public partial class DocumentSubjectAtom : WAFramework.Atom
    {
        /// <summary>
        /// Set by the first text change, so the caret jumps to the end of the text only once per
        /// instance.
        /// </summary>
        private bool _isCursorPositionForNameTextBoxInitialized;

        public DocumentSubjectAtom()
        {
            InitializeComponent();
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            DocumentInfoComponent component = DataContext as DocumentInfoComponent;
            // The menu is built and its Click handlers attached only while the button has no menu
            // yet; later clicks reuse the cached menu, so the handler is never subscribed twice.
            if (InfoSubjectMacroButton.ContextMenu == null)
            {
                MacroContextMenu macroMenu = new MacroContextMenu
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

                // Both delimiter keys must exist before either is used; if one is missing, the
                // menu keeps its own MacroStart and MacroEnd.
                Dictionary<string, object> globalValues = (Dictionary<string, object>)component.GlobalValues;
                if (globalValues != null && globalValues.ContainsKey("macroStart") && globalValues.ContainsKey("macroEnd"))
                {
                    macroMenu.MacroStart = globalValues["macroStart"].ToString();
                    macroMenu.MacroEnd = globalValues["macroEnd"].ToString();
                }

                // The shown menu is the ContextMenu resource found through the MacroContextMenu
                // instance, which then serves as its DataContext.
                InfoSubjectMacroButton.ContextMenu = macroMenu.FindResource("macroContextMenu") as ContextMenu;
                InfoSubjectMacroButton.ContextMenu.DataContext = macroMenu;
                // Only MenuItem children get the handler, and any other element is skipped.
                foreach (UIElement item in InfoSubjectMacroButton.ContextMenu.Items)
                {
                    MenuItem menuItem = item as MenuItem;
                    if (menuItem != null)
                    {
                        menuItem.Click += MacroMenuItem_Click;
                    }
                }
            }

            // Anchors the menu to the button, opens it and hands it to the component's
            // OnChangedValue.
            if (InfoSubjectMacroButton.ContextMenu != null)
            {
                InfoSubjectMacroButton.ContextMenu.PlacementTarget = InfoSubjectMacroButton;
                InfoSubjectMacroButton.ContextMenu.IsOpen = true;
                component.OnChangedValue(InfoSubjectMacroButton.ContextMenu);
            }
        }

        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            // Every "[" and "]" in the tag becomes the configured start and end string; with "%"
            // for both, a tag "[X]" becomes "%X%". Without both keys, the brackets stay.
            string macro = menuItem.Tag.ToString();
            Dictionary<string, object> globalValues = (Dictionary<string, object>)(DataContext as DocumentInfoComponent).GlobalValues;
            if (globalValues != null && globalValues.ContainsKey("macroStart") && globalValues.ContainsKey("macroEnd"))
            {
                macro = macro.Replace("[", globalValues["macroStart"].ToString());
                macro = macro.Replace("]", globalValues["macroEnd"].ToString());
            }

            // Text "Report" with caret 3 and macro "%X%" becomes "Rep%X%ort", and the caret lands
            // at 6, just past the macro.
            int caretIndex = DocumentSubjectBox.CaretIndex;
            DocumentSubjectBox.Text = DocumentSubjectBox.Text.Insert(caretIndex, macro);
            // The text was set from code, so UpdateSource sends it to the bound property now
            // instead of waiting for the binding's own trigger.
            DocumentSubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            DocumentSubjectBox.CaretIndex = caretIndex + macro.Length;
        }

        /// <summary>
        /// Sends each text change to the binding source; only on the first change does it also
        /// place the caret after the last character.
        /// </summary>
        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            DocumentSubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                DocumentSubjectBox.CaretIndex = DocumentSubjectBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        /// <summary>
        /// Moves the caret to the end on demand, whatever the one-time flag holds, and leaves the
        /// flag unchanged.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            DocumentSubjectBox.CaretIndex = DocumentSubjectBox.Text.Length;
        }
    }
}
