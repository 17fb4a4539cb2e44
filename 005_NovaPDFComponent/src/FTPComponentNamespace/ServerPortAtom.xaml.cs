/*
 * WPF Atom control whose layout comes from its XAML; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.FTPComponentNamespace
{
	/// <summary>
	/// Interaction logic for ServerPortAtom.xaml
	/// </summary>
	public partial class ServerPortAtom: Atom
	{
		#region Constructors
		public ServerPortAtom(): base()
		{
			InitializeComponent();
		}
		#endregion
	}
}
