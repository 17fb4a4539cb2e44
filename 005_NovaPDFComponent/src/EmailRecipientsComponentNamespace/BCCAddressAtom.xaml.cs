using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using WAFramework;

namespace NovaPDFComponent.EmailRecipientsComponentNamespace
{
    /// <summary>
    /// Interaction logic for BCCAddress.xaml
    /// </summary>
    public partial class BCCAddressAtom : Atom
    {
        public BCCAddressAtom()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Called when the user clicks the Macro expander button. 
        /// Activate the context menu.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // The menu is attached through ContextMenu, so a left click does not open it by
            // itself; setting PlacementTarget anchors the popup to the button before opening.
            if (MacroButton.ContextMenu != null)
            {
                MacroButton.ContextMenu.PlacementTarget = MacroButton;
                MacroButton.ContextMenu.IsOpen = true;
            }
        }


        /// <summary>
        /// Called when the user selects one of the items of the macro list.
        /// Inserts the selected macro at the current cursor position inside 
        /// the BCC address box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MacroMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuitem = sender as MenuItem;

            if (menuitem != null)
            {
                string macrotext = menuitem.Tag.ToString();
                // Read the caret before replacing Text, because assigning Text moves the caret to
                // the start.
                int caretindex = BCCAddressBox.CaretIndex;

                // Insert the selected macro at the current cursor position
                BCCAddressBox.Text = BCCAddressBox.Text.Insert(caretindex, macrotext);

                // Update the source binding so the Parameters object gets the 
                // correct value
                BCCAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                // Move the cursor after the inserted text
                BCCAddressBox.CaretIndex = caretindex + macrotext.Length;
            }
        }


    }
}
