using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFComponent;

namespace NovaUserInterface.Pages
{
    /// <summary>
    /// Interaction logic for EmailsPage.xaml
    /// </summary>
    public partial class EmailsPage : NovaWork
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EmailsPage()
        {
            // The page needs no setup beyond its XAML.
            InitializeComponent();
        }
    }
}
