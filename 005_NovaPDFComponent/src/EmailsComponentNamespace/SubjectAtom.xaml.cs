/*
 * Code-behind for a subject editor: a bound text box plus a button that opens a menu of macros to
 * insert at the caret. Every text change and every macro insertion is pushed to the binding source
 * at once. The first text change also moves the caret to the end of the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WAFramework;

namespace NovaPDFComponent.EmailsComponentNamespace
{   
    public partial class SubjectAtom : Atom
    {
        /// <summary>
        /// Set by the first TextChanged, so the caret jumps to the end only once and later typing
        /// keeps its position.
        /// </summary>
        private bool _isCursorPositionForNameTextBoxInitialized = false;

        public SubjectAtom() : base()
        {
            InitializeComponent(); 
        }

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Does nothing when no context menu is attached; otherwise the menu is anchored to the
            // button before it opens.
            if (MacroButton.ContextMenu != null)
            { 
                MacroButton.ContextMenu.PlacementTarget = MacroButton;
                MacroButton.ContextMenu.IsOpen = true;         
            }
        }

        /// <summary>
        /// Inserts the item's Tag text at the caret, e.g. caret 3 and a four-character tag leave
        /// the caret at 7, just after the insertion. Tag must be non-null and Text must be bound,
        /// since both are dereferenced.
        /// </summary>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (sender as MenuItem);

            if (menuItem != null)
            {
                string selectedMacro = menuItem.Tag.ToString();
                int posCursor = SubjectBox.CaretIndex;
                SubjectBox.Text = SubjectBox.Text.Insert(posCursor, selectedMacro); 
                SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                SubjectBox.CaretIndex = posCursor + selectedMacro.Length;
            }
        }


        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            
                SubjectBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                if (!_isCursorPositionForNameTextBoxInitialized)
              {
                     SubjectBox.CaretIndex = SubjectBox.Text.Length;
                     _isCursorPositionForNameTextBoxInitialized = true;
               }
            
           
        }

        /// <summary>
        /// Moves the caret to the end without touching the one-time flag.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            SubjectBox.CaretIndex = SubjectBox.Text.Length;
        }
    }
}
