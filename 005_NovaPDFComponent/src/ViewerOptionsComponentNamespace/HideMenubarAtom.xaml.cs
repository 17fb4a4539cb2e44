/*
 * Code-behind for HideMenubarAtom, a WAFramework Atom that only loads its XAML markup in the
 * constructor via InitializeComponent.
 */
using System.Windows;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
	/// <summary>
	/// Interaction logic for HideMenubarAtom.xaml
	/// </summary>
	public partial class HideMenubarAtom : Atom
	{
		public HideMenubarAtom()
		{
			this.InitializeComponent();
		}
	}
}
