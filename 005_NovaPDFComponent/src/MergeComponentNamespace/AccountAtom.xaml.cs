using System.Windows;
using System.Windows.Controls;
using NovaPDFComponent;

namespace NovaPDFComponent.MergeComponentNamespace
{
	/// <summary>
	/// Interaction logic for AccountAtom.xaml
	/// </summary>
	public partial class AccountAtom : WAFramework.Atom
	{
		/// <summary>
		/// The Atom base gives this panel the layout shared by the settings screens.
		/// </summary>
		public AccountAtom()
		{
			this.InitializeComponent();
		}
	}
}
