/*
 * A WPF Atom whose button opens a modal certificate creation dialog sharing this control's
 * SignaturesComponent data context. The dialog is centered on screen and, when the component's
 * global values contain a "MainWindow" entry, owned by that window and given its icon.
 */
using PluginsCommon;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
	/// <summary>
	/// Interaction logic for CreateCertificateAtom.xaml
	/// </summary>
	public partial class CreateCertificateAtom : Atom
	{
        public CreateCertificateAtom()
		{
			this.InitializeComponent();		
		}

        private void CreateCertificateButton_Click(object sender, RoutedEventArgs e)
        {
            CertificateCreationDialog dlg = new CertificateCreationDialog();
            dlg.DataContext = this.DataContext as SignaturesComponent;
            dlg.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // Without a MainWindow entry the dialog has no owner.
            if (((this.DataContext as SignaturesComponent).GlobalValues as Dictionary<string, object>).ContainsKey("MainWindow"))
            {
                dlg.Owner = (((this.DataContext as SignaturesComponent).GlobalValues as Dictionary<string, object>)["MainWindow"]) as Window;
                dlg.Icon = ((((this.DataContext as SignaturesComponent).GlobalValues as Dictionary<string, object>)["MainWindow"]) as Window).Icon;           
            }
            // Blocks until the dialog closes; its result is not read.
            dlg.ShowDialog();
        }
	}
}
