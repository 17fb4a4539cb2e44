/*
 * Code-behind for an Atom view that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    public partial class AttachPDFAtom : Atom  
    {
        public AttachPDFAtom()
        {
            InitializeComponent();
        }
    }
}
