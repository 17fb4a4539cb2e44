/*
 * Code-behind for a WPF view bound to an SFTPComponent; each time its check box handler fires, the
 * component saves its cipher settings at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.SFTPComponentNamespace
{
	/// <summary>
	/// Interaction logic for CiphersAtom.xaml
	/// </summary>
	public partial class CiphersAtom : WAFramework.Atom
	{
		#region constructor
		public CiphersAtom()
		{
			this.InitializeComponent();
		}
		#endregion
		#region event handlers
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			(DataContext as SFTPComponent).SaveCiphers();
		}
		#endregion
    }
}
