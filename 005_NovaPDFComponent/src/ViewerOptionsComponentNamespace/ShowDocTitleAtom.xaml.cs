/*
 * Code-behind for a XAML-defined control; its constructor only loads the markup.
 */
using NovaPDFUtils;
using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    /// <summary>
    /// Interaction logic for ShowDocTitleAtom.xaml
    /// </summary>
    public partial class ShowDocTitleAtom
    {
        public ShowDocTitleAtom()
        {
            // Builds the element tree from the XAML; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
