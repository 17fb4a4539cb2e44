/*
 * Code-behind for the fonts page, a NovaWork whose constructor only loads its XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFComponent.NovaProfileComponentNamespace;
using WAFramework;

namespace ProfileManager.Pages
{
    /// <summary>
    ///     Interaction logic for FontsPage.xaml
    /// </summary>
    public partial class FontsPage : NovaWork
    {
        public FontsPage()
        {
            InitializeComponent();
        }

    }
}
