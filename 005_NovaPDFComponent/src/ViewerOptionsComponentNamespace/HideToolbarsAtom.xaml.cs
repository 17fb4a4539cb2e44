/*
 * Code-behind for HideToolbarsAtom, a WAFramework Atom whose constructor does nothing beyond
 * loading its XAML markup via InitializeComponent.
 */
using System.Windows;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
	/// <summary>
	/// Interaction logic for HideToolbarsAtom.xaml
	/// </summary>
	public partial class HideToolbarsAtom : Atom
	{
		public HideToolbarsAtom()
		{
            InitializeComponent();
		}
	}
}
