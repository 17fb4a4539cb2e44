/*
 * Code-behind for a XAML-defined framework atom; construction only loads its markup.
 */
using System.Windows.Controls;

namespace NovaPDFComponent.SFTPComponentNamespace
{
    public partial class SourceAccountAtom : WAFramework.Atom
    {
        public SourceAccountAtom() : base()
        {
            InitializeComponent();
        }
    }
}
