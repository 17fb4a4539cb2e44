/*
 * Code-behind for a framework atom; its constructor only loads the XAML-defined layout, with no
 * other logic.
 */
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for FileExistsAtom.xaml
    /// </summary>
    public partial class FileExistsAtom : Atom
    {
        public FileExistsAtom()
        {
            this.InitializeComponent();
        }
    }
}
