/*
 * Code-behind for the InsertEmptyPagesAtom WPF Atom; its constructor just loads the XAML-defined
 * content through InitializeComponent and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for InsertEmptyPagesAtom.xaml
    /// </summary>
    public partial class InsertEmptyPagesAtom : Atom
    {
        public InsertEmptyPagesAtom()
        {
            InitializeComponent();
        }
      
    }
}
