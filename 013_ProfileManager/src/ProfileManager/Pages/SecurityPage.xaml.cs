/*
 * Code-behind for the security page, a NovaWork whose constructor just loads its XAML content
 * through InitializeComponent.
 */
using System.Windows.Controls;
using NovaPDFComponent.NovaProfileComponentNamespace;
using WAFramework;

namespace ProfileManager.Pages
{
    /// <summary>
    ///     Interaction logic for SecurityPage.xaml
    /// </summary>
    public partial class SecurityPage : NovaWork
    {
        public SecurityPage()
        {
            InitializeComponent();
        }
    }
}
