/*
 * Code-behind for a WPF view bound to an SFTPComponent. Ticking a check box has the component save
 * its authentication settings. The up and down buttons move the selected entry one place within
 * the component's AuthenticationsListView collection, so the new order lives in the bound data.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.SFTPComponentNamespace
{
	/// <summary>
	/// Interaction logic for AuthenticationsAtom.xaml
	/// </summary>
	public partial class AuthenticationsAtom : WAFramework.Atom
	{
		#region constructor
		public AuthenticationsAtom()
		{
			this.InitializeComponent();
		}
		#endregion
		#region event handlers
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			(DataContext as SFTPComponent).SaveAuthentications();
		}
		private void UpButton_Click(object sender, RoutedEventArgs e)
		{
			int index = AuthenticationsListView.SelectedIndex;
			// The item is read before the removal, because removing it changes the control's
			// selection.
			object item = AuthenticationsListView.SelectedItem;
			SFTPComponent sftpComponent = DataContext as SFTPComponent;
			// The entry is removed and put back one slot earlier; at index 3 it ends at 2, and the
			// selection follows it so repeated clicks keep moving the same entry.
			sftpComponent.AuthenticationsListView.RemoveAt(index);
			sftpComponent.AuthenticationsListView.Insert(index - 1, item as FeatureInfo);
			AuthenticationsListView.SelectedIndex = index - 1;
		}
		private void DownButton_Click(object sender, RoutedEventArgs e)
		{
			int index = AuthenticationsListView.SelectedIndex;
			object item = AuthenticationsListView.SelectedItem;
			SFTPComponent sftpComponent = DataContext as SFTPComponent;
			// Same as moving up but one slot later: an entry at index 3 ends at 4.
			sftpComponent.AuthenticationsListView.RemoveAt(index);
			sftpComponent.AuthenticationsListView.Insert(index + 1, item as FeatureInfo);
			AuthenticationsListView.SelectedIndex = index + 1;
		}
		#endregion
    }
}
