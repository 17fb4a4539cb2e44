using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Interaction logic for SendAsAtom.xaml
    /// </summary>
    public partial class SendAsAtom : WAFramework.Atom
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SendAsAtom()
        {
            // Loads the body format selection layout.
            InitializeComponent();
        }
    }
}
