/*
 * Code-behind for a WPF control derived from Atom; its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    /// <summary>
    /// Interaction logic for SignaturePreview.xaml
    /// </summary>
    public partial class SignaturePreview : Atom
    {
        public SignaturePreview()
        {
            // Builds the elements declared in the XAML; without this call the control shows
            // nothing.
            InitializeComponent();   
        }
    }
}
