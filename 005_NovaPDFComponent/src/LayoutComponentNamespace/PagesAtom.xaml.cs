/*
 * Code-behind for the page selection atom. Three radio buttons choose between a list of page
 * kinds, a page orientation and a form, and each one has its own combo box. The click handlers
 * keep only one radio checked, make sure its combo has a selection, and write the choice to
 * PagesView on the LayoutComponent that is the DataContext. The combo handlers write the same
 * value when the selection changes, but only while their own radio is checked and once LoadedEnded
 * is true, so selections made during loading do not overwrite the component.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils.NovaUtil;
using WAFramework;


namespace NovaPDFComponent.LayoutComponentNamespace
{
    public partial class PagesAtom : Atom
    {
        public PagesAtom()
        {
            InitializeComponent();
        }

        private void PagesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The ComboData Index is cast straight to PagesType, so this combo's items must carry
            // Index values equal to the matching enum values.
            if (PagesRadioButton.IsChecked == true && (sender as ComboBox).SelectedItem != null && (DataContext as LayoutComponent).LoadedEnded == true)
            {
                (DataContext as LayoutComponent).PagesView =
                    (PagesType)((ComboData)(sender as ComboBox).SelectedItem).Index;
            }
        }

        private void OrientationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OrientationRadioButton.IsChecked == true && (sender as ComboBox).SelectedItem != null && (DataContext as LayoutComponent).LoadedEnded == true)
            {
                (DataContext as LayoutComponent).PagesView =
                    (PagesType)((ComboData)(sender as ComboBox).SelectedItem).Index;
            }
        }

        private void FormsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Code reaches this too: when nothing is selected, FormRadioButton_Click sets
            // SelectedIndex to 0, which raises this handler and, once LoadedEnded is true, copies
            // form 0's Height, Width and ID.
            if (FormRadioButton.IsChecked == true && (DataContext as LayoutComponent).LoadedEnded == true)
            {
                LayoutComponent lc = DataContext as LayoutComponent;

                lc.PagesView = PagesType.Form;

                // SelectedIndex -1 means no form is picked; the code expects lc.forms to be in the
                // same order as the combo items.
                if (FormsComboBox.SelectedIndex > -1)
                {
                    lc.ShowOnFormHeight = lc.forms[FormsComboBox.SelectedIndex].Height;
                    lc.ShowOnFormWidth = lc.forms[FormsComboBox.SelectedIndex].Width;
                    lc.ShowOnFormID = lc.forms[FormsComboBox.SelectedIndex].ID;
                }
            }
        }

        private void OrientationRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).IsChecked == true)
            {
                PagesRadioButton.IsChecked = false;
                FormRadioButton.IsChecked = false;

                if (OrientationComboBox.SelectedIndex == -1)
                {
                    OrientationComboBox.SelectedIndex = 0;
                }

                (DataContext as LayoutComponent).PagesView = (PagesType)((ComboData)OrientationComboBox.SelectedItem).Index;
            }
        }

        private void PagesRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).IsChecked == true)
            {
                OrientationRadioButton.IsChecked = false;
                FormRadioButton.IsChecked = false;

                if (PagesComboBox.SelectedIndex == -1)
                {
                    PagesComboBox.SelectedIndex = 0;
                }

                (DataContext as LayoutComponent).PagesView = (PagesType)((ComboData)PagesComboBox.SelectedItem).Index;
            }
        }

        private void FormRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).IsChecked == true)
            {
                LayoutComponent lc = DataContext as LayoutComponent;

                PagesRadioButton.IsChecked = false;
                OrientationRadioButton.IsChecked = false;

                if (FormsComboBox.SelectedIndex == -1)
                {
                    FormsComboBox.SelectedIndex = 0;
                }

                lc.PagesView = PagesType.Form;
            }
        }
    }
}
