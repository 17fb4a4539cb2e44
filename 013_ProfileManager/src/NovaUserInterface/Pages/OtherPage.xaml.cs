using System.Windows;
using System.Windows.Controls;
using WAFramework;
using NovaPDFComponent;

namespace NovaUserInterface.Pages
{
    /// <summary>
    /// Interaction logic for OtherPage.xaml
    /// </summary>
    public partial class OtherPage : NovaWork
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public OtherPage()
        {
            // The page needs no setup beyond its XAML.
            InitializeComponent();
        }
    }
}
