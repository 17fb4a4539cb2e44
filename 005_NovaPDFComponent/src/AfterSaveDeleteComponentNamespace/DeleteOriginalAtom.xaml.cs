using System.Windows.Controls;

namespace NovaPDFComponent.AfterSaveDeleteComponentNamespace
{
    /// <summary>
    /// Interaction logic for DeleteOriginalAtom.xaml
    /// </summary>
    public partial class DeleteOriginalAtom
    {
        /// <summary>
        /// initialize the component
        /// </summary>
        public DeleteOriginalAtom()
        {
            // Loads the XAML; the radio button exists only after this call.
            InitializeComponent();
        }
    }
}
