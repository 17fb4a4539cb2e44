using System.Windows;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// Interaction logic for AttachPDFAtom.xaml
    /// </summary>
    public partial class AttachPDFAtom
    {
        /// <summary>
        /// The check box is bound and handled only through its XAML.
        /// </summary>
        public AttachPDFAtom()
        {
            InitializeComponent();
        }
    }
}
