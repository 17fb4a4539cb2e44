/*
 * WPF Atom whose constructor only loads the content declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.LinksComponentNamespace
{
    public partial class UnderlineAtom : Atom
    {
        public UnderlineAtom()
            : base()
        {
            this.InitializeComponent();
        }        
    }
}
