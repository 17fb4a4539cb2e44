/*
 * Code-behind for the bookmarks page, a NovaWork whose constructor just loads its XAML content
 * through InitializeComponent.
 */
using System.Windows;
using NovaPDFComponent.NovaProfileComponentNamespace;
using WAFramework;

namespace ProfileManager.Pages
{
    /// <summary>
    ///     Interaction logic for BookmarksPage.xaml
    /// </summary>
    public partial class BookmarksPage : NovaWork
    {
        public BookmarksPage()
        {
            InitializeComponent();
        }
    }
}
