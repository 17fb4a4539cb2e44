/*
 * Code-behind for HideUserAtom, a WAFramework Atom that only loads its XAML markup in the
 * constructor via InitializeComponent.
 */
using System.Windows;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
	/// <summary>
	/// Interaction logic for HideUserAtom.xaml
	/// </summary>
	public partial class HideUserAtom : Atom
	{
		public HideUserAtom()
		{
			this.InitializeComponent();
		}
	}
}
