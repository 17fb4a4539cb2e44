using WAFramework;

namespace NovaPDFComponent.FontsComponentNamespace
{
    /// <summary>Subset embedding of fonts; the XAML binds the page's view.</summary>
    public partial class EmbedFontSubsetsAtom : Atom
    {
        public EmbedFontSubsetsAtom()
        {
            InitializeComponent();
        }
    }
}
