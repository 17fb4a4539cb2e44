using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
	/// <summary>
	/// Interaction logic for OpenActionAtom.xaml
	/// </summary>
	public partial class OpenActionAtom : Atom
	{
		/// <summary>
		/// Radio button only; its checked state binds to OpenDefaultClientView, so the atom holds
		/// no logic of its own.
		/// </summary>
		public OpenActionAtom()
		{
			InitializeComponent();
		}
	}
}
