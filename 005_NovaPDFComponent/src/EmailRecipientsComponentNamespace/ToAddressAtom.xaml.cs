using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailRecipientsComponentNamespace
{
    /// <summary>
    ///   Follow steps 1a or 1b and 2 to use this custom control in a XAML file.
    ///
    ///   Step 1a) Using this custom control in a XAML file that exists in the current project.
    ///   Add this XmlNamespace attribute to the root element of the markup file where it is 
    ///   to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:NovaPDFComponent.EmailRecipientsComponentNamespace"
    ///
    ///
    ///   Step 1b) Using this custom control in a XAML file that exists in a different project.
    ///   Add this XmlNamespace attribute to the root element of the markup file where it is 
    ///   to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:NovaPDFComponent.EmailRecipientsComponentNamespace;assembly=NovaPDFComponent"
    ///
    ///   You will also need to add a project reference from the project where the XAML file lives
    ///   to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Select this project]
    ///
    ///
    ///   Step 2)
    ///   Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:ToAddressAtom/>
    ///
    /// </summary>
    public partial class ToAddressAtom : Atom
    {
        public ToAddressAtom()
        {
            this.InitializeComponent();
        }

        #region Event Handlers

        /// <summary>
        /// Opens the macro menu on a plain click. Without a context menu attached, the button does
        /// nothing.
        /// </summary>
        private void MacroClick(object sender, RoutedEventArgs e)
        {
            if(MacroButton.ContextMenu == null)
                return;

            // The menu must be anchored to the button before it opens, or the popup has no element
            // to place itself against.
            this.MacroButton.ContextMenu.PlacementTarget = this.MacroButton; 
            this.MacroButton.ContextMenu.IsOpen = true;
        }

        private void MacroMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if(item == null)
                return;

            // Every macro item needs a Tag. It is inserted verbatim at the caret: caret 2 in "ab
            // cd" with Tag "[X]" gives "ab[X] cd".
            string subject = item.Tag.ToString();
            int position = ToAddressBox.CaretIndex;
            ToAddressBox.Text = ToAddressBox.Text.Insert(position, subject);
            // Pushes the new text to the bound source at once instead of waiting for focus loss.
            // The Text property must be bound, or there is no expression to update.
            ToAddressBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            // Puts the caret after the inserted text, at 2 + 3 = 5 in the example, so repeated
            // inserts follow each other.
            ToAddressBox.CaretIndex = position + subject.Length;    
        }

        #endregion Event Handlers
    }
}
