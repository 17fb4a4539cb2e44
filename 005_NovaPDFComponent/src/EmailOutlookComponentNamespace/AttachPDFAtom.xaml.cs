/*
 * Declares a WPF Atom control whose code-behind only loads its XAML layout in the constructor,
 * with no handlers or state.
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
    /// Interaction logic for AttachPDFAtom.xaml
    /// </summary>
    public partial class AttachPDFAtom : Atom
    {
        public AttachPDFAtom()
        {
            InitializeComponent();
        }
    }
}
