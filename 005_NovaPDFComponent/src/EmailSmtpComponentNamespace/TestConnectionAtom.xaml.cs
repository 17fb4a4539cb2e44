using CryptUtil;
using CustomControls;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Contains the button for the connection test.
    /// </summary>
    public partial class TestConnectionAtom : Atom
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public TestConnectionAtom()
        {
            // Builds the button described in the XAML. Clicking it does nothing, because the click
            // handler is empty.
            this.InitializeComponent();
        }

        /// <summary>
        /// Click handler of the connection test button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestConnectionButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
