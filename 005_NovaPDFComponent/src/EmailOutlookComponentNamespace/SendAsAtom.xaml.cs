/*
 * Code-behind for a WAFramework Atom that only loads its XAML-defined interface.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    public partial class SendAsAtom : Atom
    {
        public SendAsAtom()
        {
            InitializeComponent();
        }
    }
}
