using System.Windows;

namespace NovaPDFComponent.FontsComponentNamespace
{
    /// <summary>
    /// Interaction logic for EmbedAllUsedFontsAtom.xaml
    /// </summary>
    public partial class EmbedAllUsedFontsAtom
    {
        /// <summary>
        /// Holds only the checkbox; its IsChecked binds to EmbedAllUsedFontsView on the
        /// DataContext.
        /// </summary>
        public EmbedAllUsedFontsAtom()
        {
            InitializeComponent();
        }
    }
}
