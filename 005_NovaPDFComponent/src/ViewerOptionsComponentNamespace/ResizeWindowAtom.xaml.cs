using NovaPDFUtils;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for ResizeWindowAtom.xaml
    /// </summary>
    public partial class ResizeWindowAtom
    {
        public ResizeWindowAtom()
        {
            // Creates the check box declared in the XAML; its named field is null before this
            // call.
            InitializeComponent();
        }
    }
}
