/*
 * WPF code-behind for an Atom view; its constructor calls InitializeComponent to build the
 * elements declared in PDFA1bRGBAtom.xaml.
 */
using System;using System.Windows;using WAFramework;

namespace NovaPDFComponent.NovaProfileComponentNamespace
{
    /// <summary>
    /// Interaction logic for PDFA1bRGBAtom.xaml
    /// </summary>
    public partial class PDFA1bRGBAtom : Atom
    {
        public PDFA1bRGBAtom()
        {
            InitializeComponent();
        }

        private void PDFARGBCheckbox_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
