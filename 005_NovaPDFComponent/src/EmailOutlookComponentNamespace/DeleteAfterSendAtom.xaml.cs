/*
 * Atom whose constructor only loads its XAML layout; it adds no logic of its own.
 */
using System.Windows;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// Interaction logic for DeleteAfterSendAtom.xaml
    /// </summary>
    
    public partial class DeleteAfterSendAtom : Atom
    {
        public DeleteAfterSendAtom()
        {
            InitializeComponent();
        }
    }
}
