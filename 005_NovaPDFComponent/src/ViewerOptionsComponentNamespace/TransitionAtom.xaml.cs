using NovaPDFUtils;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for TransitionAtom.xaml
    /// </summary>
    public partial class TransitionAtom
    {
        public TransitionAtom()
        {
            // Builds all four rows from the XAML; every named field is null until this runs.
            InitializeComponent();
        }
    }
}
