using NovaPDFUtils;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for PageScalingAtom.xaml
    /// </summary>
    public partial class PageScalingAtom
    {
        public PageScalingAtom()
        {
            // Builds the label and combo box from the XAML; both named fields stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
