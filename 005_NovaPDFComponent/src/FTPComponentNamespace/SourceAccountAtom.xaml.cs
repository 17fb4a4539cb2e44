/*
 * Code-behind for a WPF Atom control; constructing it only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.FTPComponentNamespace
{
	/// <summary>
	/// Interaction logic for SourceAccountAtom.xaml
	/// </summary>
	public partial class SourceAccountAtom: Atom
	{
		#region Constructors
		public SourceAccountAtom(): base()
		{
			InitializeComponent();
		}
		#endregion
	}
}
