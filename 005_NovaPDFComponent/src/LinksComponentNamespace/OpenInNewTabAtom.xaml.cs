using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.LinksComponentNamespace
{
    /// <summary>
    /// Interaction logic for OpenInNewTabAtom.xaml
    /// </summary>
    public partial class OpenInNewTabAtom : WAFramework.Atom
    {
        /// <summary>
        /// The checkbox binds OpenInNewTabView on the data context. There is no other logic.
        /// </summary>
        public OpenInNewTabAtom()
        {
            InitializeComponent();
        }
    }
}
