/*
 * Code-behind for the graphics page, a NovaWork whose constructor loads its XAML content through
 * InitializeComponent.
 */
using NovaPDFComponent.NovaProfileComponentNamespace;
using WAFramework;

namespace ProfileManager.Pages
{
    /// <summary>
    ///     Interaction logic for GraphicsPage.xaml
    /// </summary>
    public partial class GraphicsPage : NovaWork
    {
        public GraphicsPage()
        {
            InitializeComponent();
        }
    }
}
