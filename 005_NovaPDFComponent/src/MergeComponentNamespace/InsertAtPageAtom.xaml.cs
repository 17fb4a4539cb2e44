using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.MergeComponentNamespace
{
	/// <summary>
	/// Interaction logic for InsertAtPageAtom.xaml
	/// </summary>
	public partial class InsertAtPageAtom : WAFramework.Atom
	{
		/// <summary>
		/// The radio button and page spinner are bound in the XAML; this class adds no logic.
		/// </summary>
		public InsertAtPageAtom()
		{
			this.InitializeComponent();
		}
	}
}
