/*
 * Code-behind for the CheckCreateFileAtom WPF Atom, whose constructor only builds its XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for CheckCreateFileAtom.xaml
    /// </summary>
    public partial class CheckCreateFileAtom : Atom
    {
        
        public CheckCreateFileAtom()
        {
            InitializeComponent();           
        }
    }
}
