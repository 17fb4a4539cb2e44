/*
 * Code-behind for a WPF view where the user edits a destination file name bound to an
 * SFTPComponent and can insert macros from a context menu. The menu is built on the first button
 * click and reused. Each chosen macro is adapted to the component's delimiters and inserted at the
 * caret. The text box writes every change to its source, and a key-press flag decides whether the
 * change event is marked handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NovaPDFComponent.SFTPComponentNamespace
{
    /// <summary>
    /// Interaction logic for DestinationFileAtom.xaml
    /// </summary>
    public partial class DestinationFileAtom : WAFramework.Atom
    {
        #region constructor
        public DestinationFileAtom()
        {
            this.InitializeComponent();
        }
        #endregion

        #region private data members
        /// <summary>
        /// Stays false until the first text change, which moves the caret once to the end of the
        /// text, such as a value loaded through the binding.
        /// </summary>
        private bool _isCursorPositionForFileTextBoxInitialized;
        /// <summary>
        /// Set by each key press and cleared by the next text change.
        /// </summary>
        private bool suggestAutocompletion;
        #endregion

        #region event handlers
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is created only on the first click, so the item click handlers below are
            // attached just once.
            if (this.SFTPDestFileMacroButton.ContextMenu == null)
            {
                var cm = new NovaPDFUtils.NovaUtil.MacroContextMenu 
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
                if ((this.DataContext as SFTPComponent).GlobalValues != null)
                {
                    
                    // Both keys must exist; if either is missing, MacroStart and MacroEnd of the
                    // menu are left unset.
                    if ((this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroStart")
                        && (this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        cm.MacroStart = (this.DataContext as SFTPComponent).GlobalValues["macroStart"].ToString();
                        cm.MacroEnd = (this.DataContext as SFTPComponent).GlobalValues["macroEnd"].ToString();
                    }
                }
                // The shown menu is the macroContextMenu resource of the MacroContextMenu object,
                // which then becomes the menu's DataContext.
                this.SFTPDestFileMacroButton.ContextMenu = cm.FindResource("macroContextMenu") as System.Windows.Controls.ContextMenu;
                this.SFTPDestFileMacroButton.ContextMenu.DataContext = cm;
                foreach (var item in (this.SFTPDestFileMacroButton.ContextMenu.Items))
                {
                    if (item is MenuItem)
                    {
                        (item as MenuItem).Click += new RoutedEventHandler(this.MacroMenuItem_Click);
                    }
                }
            }
            if (this.SFTPDestFileMacroButton.ContextMenu != null)
            {
                // The popup is anchored to the button before opening, then the component is
                // notified with the menu as argument.
                this.SFTPDestFileMacroButton.ContextMenu.PlacementTarget = this.SFTPDestFileMacroButton;
                this.SFTPDestFileMacroButton.ContextMenu.IsOpen = true;
                (this.DataContext as SFTPComponent).OnChangedValue(this.SFTPDestFileMacroButton.ContextMenu);
            }
        }
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                // Each [ and ] in the item's Tag is replaced by the component's delimiters; with <
                // and > a tag [Year] becomes <Year>.
                string value = mi.Tag.ToString();
                if ((this.DataContext as SFTPComponent).GlobalValues != null)
                {
                    if ((this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroStart")
                    && (this.DataContext as SFTPComponent).GlobalValues.ContainsKey("macroEnd"))
                    {
                        value = value.Replace("[", (this.DataContext as SFTPComponent).GlobalValues["macroStart"].ToString());
                        value = value.Replace("]", (this.DataContext as SFTPComponent).GlobalValues["macroEnd"].ToString());
                    }
                }
                // The macro goes in at the caret and the binding is pushed explicitly. The caret
                // then lands after the insertion: caret 4 plus a 6-character macro gives 10.
                int cursorIndex = DestinationFileTextBox.CaretIndex;
                DestinationFileTextBox.Text = DestinationFileTextBox.Text.Insert(cursorIndex, value);
                DestinationFileTextBox.GetBindingExpression(TextBox.TextProperty)
                    .UpdateSource();
               DestinationFileTextBox.CaretIndex = cursorIndex + value.Length;
            }
        }
        private void DestinationFileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            DestinationFileTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            if (_isCursorPositionForFileTextBoxInitialized == false)
            {
                DestinationFileTextBox.CaretIndex = DestinationFileTextBox.Text.Length;
                _isCursorPositionForFileTextBoxInitialized = true;
            }
            // Without a preceding key press the event is marked handled; after one, the flag is
            // cleared, so each key press covers one text change.
            if (suggestAutocompletion == false)
            {
                e.Handled = true;
                return;
            }
            suggestAutocompletion = false;          
        }
        /// <summary>
        /// PreviewKeyDown fires before the key alters the text, so the flag is set when the
        /// resulting TextChanged runs.
        /// </summary>
        private void DestinationFileTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }
        #endregion
	}
}
