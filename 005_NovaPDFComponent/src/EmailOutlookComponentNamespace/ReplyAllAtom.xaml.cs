/*
 * Code-behind for a WAFramework Atom that does nothing beyond loading its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    public partial class ReplyAllAtom : Atom
    {
        public ReplyAllAtom()
        {
            InitializeComponent();
        }
    }
}
