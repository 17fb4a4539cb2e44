/*
 * Code-behind for a XAML-defined Atom control; its constructor only builds the controls declared
 * in the markup.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    /// <summary>
    /// Interaction logic for AllowMultilineBookmarksAtom.xaml
    /// </summary>
    public partial class AllowMultilineBookmarksAtom : Atom
    {
        public AllowMultilineBookmarksAtom()
        {
            InitializeComponent();
        }
    }
}
