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
	/// Interaction logic for SignaturesVisibilityAtom.xaml
	/// </summary>
	public partial class SignaturesVisibilityAtom : WAFramework.Atom
	{
		#region constructor
		public SignaturesVisibilityAtom()
		{
			this.InitializeComponent();
		}
		#endregion
    }
}
