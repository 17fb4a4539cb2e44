/*
 * Lets a text change in the account box travel on only when a key press came just before it.
 * PreviewKeyDown raises a one-shot flag and TextChanged consumes it; without that flag the change
 * is marked handled, so handlers further along the route skip changes made by binding or code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WAFramework;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
    /// <summary>
    /// Interaction logic for AuthenticationAtom.xaml
    /// </summary>
    public partial class AuthenticationAtom : Atom
    {
        private bool suggestAutocompletion = false;

        public AuthenticationAtom() : base()
        {
            InitializeComponent();
        }

        private void AccountBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!suggestAutocompletion)
            {
                e.Handled = true;
                return;
            }

            suggestAutocompletion = false;
        }

        private void AccountBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            suggestAutocompletion = true;
        }
    }
}
