using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailsComponentNamespace
{
    /// <summary>
    ///   Follow steps 1a or 1b and 2 to use this custom control in a XAML file.
    ///
    ///   Step 1a) Using this custom control in a XAML file that exists in the current project.
    ///   Add this XmlNamespace attribute to the root element of the markup file where it is 
    ///   to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:NovaPDFComponent.EmailsComponentNamespace"
    ///
    ///
    ///   Step 1b) Using this custom control in a XAML file that exists in a different project.
    ///   Add this XmlNamespace attribute to the root element of the markup file where it is 
    ///   to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:NovaPDFComponent.EmailsComponentNamespace;assembly=NovaPDFComponent"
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
    ///     <MyNamespace:BodyAtom/>
    ///
    /// </summary>
    public partial class BodyAtom : Atom
    {
        #region Fields

        /// <summary>
        /// Set after the first text change has moved the caret to the end, so later edits leave the
        /// caret where the user put it.
        /// </summary>
        private bool _isCursorPositionForNameTextBoxInitialized = false;

        #endregion Fields

        public BodyAtom()
        {
            this.InitializeComponent();
        }

        #region Event Handlers

        private void MacroClick(object sender, RoutedEventArgs e)
        {
            // Without a context menu attached, the button does nothing.
            if(MacroButton.ContextMenu == null)
                return;

            this.MacroButton.ContextMenu.PlacementTarget = this.MacroButton; 
            this.MacroButton.ContextMenu.IsOpen = true;
        }

        private void MacroMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if(item == null)
                return;

            // Every macro item needs a Tag. It is inserted verbatim at the caret, and the caret
            // then moves past it: caret 3 with Tag "[X]" ends at 6.
            string subject = item.Tag.ToString();
            int position = BodyBox.CaretIndex;
            BodyBox.Text = BodyBox.Text.Insert(position, subject);
            // The Text property must be bound, or there is no expression to update.
            BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            BodyBox.CaretIndex = position + subject.Length; 
        }

        private void NameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // This updates the binding now rather than when the control loses focus
            BodyBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            // Only the first text change after construction moves the caret, e.g. to 12 when the
            // box first receives 12 characters.
            if (!_isCursorPositionForNameTextBoxInitialized)
            {
                BodyBox.CaretIndex = BodyBox.Text.Length;
                _isCursorPositionForNameTextBoxInitialized = true;
            }
        }

        #endregion Event Handlers

        #region Public Methods

        /// <summary>
        /// Moves the caret to the end without touching the flag, so the first text change still
        /// moves it again.
        /// </summary>
        public void SetInitialCursorPositionForNameTextBox()
        {
            BodyBox.CaretIndex = BodyBox.Text.Length;
        }

        #endregion Public Methods
    }
}
