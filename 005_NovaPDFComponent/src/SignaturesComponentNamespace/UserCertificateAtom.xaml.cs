/*
 * Code-behind for a WPF view of the signatures component; it only initializes its XAML layout and
 * has no handlers here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
	/// <summary>
	/// Interaction logic for UserCertificateAtom.xaml
	/// </summary>
	public partial class UserCertificateAtom : WAFramework.Atom
	{
		#region constructor
		public UserCertificateAtom()
		{
			this.InitializeComponent();
		}
		#endregion
    }
}
