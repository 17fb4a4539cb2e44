/*
 * Hosts the checkboxes for heading detection criteria. Whenever one of the font, size, style or
 * color checkboxes is unchecked, it hands control to the BookmarksComponent set as its
 * DataContext, which re-checks the detection options.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public partial class DefinitionDetectionAtom : Atom
    {
        public DefinitionDetectionAtom()
        {
            InitializeComponent();
            
        }

        private void FontCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckDetectionOptions();
        }

        private void SizeCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckDetectionOptions();
        }

        private void StyleCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
           
            CheckDetectionOptions();
        }

        private void ColorCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckDetectionOptions();
        }

        /// <summary>
        /// Relies on DataContext being a BookmarksComponent. The as-cast yields null for any other
        /// type.
        /// </summary>
        private void CheckDetectionOptions()
        {
            BookmarksComponent manager = this.DataContext as BookmarksComponent;
            manager.CheckDetectionOptions();
        }
	}

}
