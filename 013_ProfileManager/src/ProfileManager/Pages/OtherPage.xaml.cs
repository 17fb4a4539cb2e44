/*
 * Code-behind for the other page, a NovaWork whose constructor loads its XAML content via
 * InitializeComponent.
 */
using WAFramework;
using NovaPDFComponent.NovaProfileComponentNamespace;

namespace ProfileManager.Pages
{
    /// <summary>
    ///     Interaction logic for OtherPage.xaml
    /// </summary>
    public partial class OtherPage : NovaWork
    {
        public OtherPage()
        {
            InitializeComponent();
        }
    }
}
