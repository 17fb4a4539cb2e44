/*
 * Code-behind for the UseLevelsAtom view, a WAFramework Atom whose constructor only loads its XAML
 * markup through InitializeComponent.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    /// <summary>
    /// Interaction logic for UseLevelsAtom.xaml
    /// </summary>
    public partial class UseLevelsAtom : Atom
    {
        public UseLevelsAtom()
        {
            InitializeComponent();
        }
    }
}
