/*
 * Resets the location combo box to its first entry once, when the shared
 * SaveOptionsComponent.changeBack flag is raised, and ignores the selection event that this reset
 * raises.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    public partial class DestinationAtom
    {
        private bool handleSelection = true;

        public DestinationAtom()
        {
            InitializeComponent();
        }

        private void LocationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!handleSelection || !SaveOptionsComponent.changeBack)
            {
                handleSelection = true;
                return;
            }
            var comboBox = (ComboBox) sender;
            // Cleared first so that the event raised by the assignment below returns early and
            // sets this back to true.
            handleSelection = false;
            SaveOptionsComponent.changeBack = false;
            comboBox.SelectedIndex = 0;
        }
    }
}
