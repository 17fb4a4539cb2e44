/*
 * Code-behind for a WPF Atom whose content comes entirely from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;
using Microsoft.Windows.Controls;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Interaction logic for AnchorsAtom.xaml
    /// </summary>
    public partial class AnchorsAtom : Atom
    {


        #region initializations

        public AnchorsAtom()
            : base()
        {
            // InitializeComponent builds the control tree declared in the XAML; without this call
            // the atom would show nothing.
            this.InitializeComponent();

        }
        #endregion
    }
}
