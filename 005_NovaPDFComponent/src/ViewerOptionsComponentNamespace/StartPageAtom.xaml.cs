using WAFramework;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
	/// <summary>
	/// Interaction logic for StartPageAtom.xaml
	/// </summary>
	public partial class StartPageAtom : Atom
	{
		/// <summary>
		/// Builds the start page check box and its page number from the XAML only.
		/// </summary>
		public StartPageAtom()
		{
			this.InitializeComponent();
		}
	}
}
