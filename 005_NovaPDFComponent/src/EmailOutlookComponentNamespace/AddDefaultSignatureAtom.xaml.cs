/*
 * Declares a WPF Atom control whose code-behind only loads its XAML layout in the constructor,
 * adding no handlers or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using NovaPDFComponent;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// Interaction logic for AddDefaultSignatureAtom.xaml
    /// </summary>
    public partial class AddDefaultSignatureAtom : Atom
    {
        public AddDefaultSignatureAtom()
        {
            InitializeComponent();
        }
    }
}
