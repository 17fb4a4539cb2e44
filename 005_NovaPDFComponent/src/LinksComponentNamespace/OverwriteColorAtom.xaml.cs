using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.LinksComponentNamespace
{
    /// <summary>
    /// Interaction logic for OverwriteColorAtom.xaml
    /// </summary>
    public partial class OverwriteColorAtom : WAFramework.Atom
    {

        /// <summary>
        /// The checkbox binds OverwriteColorView and the picker LinkBorderColorView on the data
        /// context. There is no code-behind logic.
        /// </summary>
        public OverwriteColorAtom()
        {
            InitializeComponent();
        }
    }
}
