/*
 * Code-behind for a document page that adds nothing to the inherited NovaWork class beyond
 * building its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;


namespace NovaUserInterface.Pages
{
    using NovaPDFComponent.NovaProfileComponentNamespace;
    using NovaUserInterface.Groups;
    using NovaUserInterface.Utils;

    /// <summary>
    /// Interaction logic for DocumentPage.xaml
    /// </summary>
    public partial class DocumentPage : NovaWork
    {
        public DocumentPage()
        {
            InitializeComponent();
        }
    }
}
