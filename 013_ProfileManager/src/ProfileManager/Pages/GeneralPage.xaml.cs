/*
 * Code-behind for the general page. Once the preset metadata element has loaded, the NameBox text
 * box is looked up, its text is selected and it gets focus.
 */
using System.Windows;
using System.Windows.Controls;
using NovaPDFComponent;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFUtils;
using WAFramework;

namespace ProfileManager.Pages
{
    /// <summary>
    ///     Interaction logic for GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage : NovaWork
    {
        public GeneralPage()
        {
            InitializeComponent();
        }

        private void PresetMetadataAtom_Loaded(object sender, RoutedEventArgs e)
        {
            DependencyObject dp = WAFramework.Util.TryFindFirstChildByName(this, "NameBox");
            // Nothing happens if no NameBox child is found.
            if (dp != null)
            {
                (dp as TextBox).SelectAll();
                (dp as FrameworkElement).Focus();
            }
        }
    }
}
