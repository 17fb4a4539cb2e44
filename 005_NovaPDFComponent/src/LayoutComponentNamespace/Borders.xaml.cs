/*
 * Code-behind for Borders.xaml: a WPF Atom with no logic of its own, whose constructor only loads
 * the content declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using WAFramework;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Interaction logic for Borders.xaml
    /// </summary>
    public partial class BordersAtom : Atom
    {


        #region initializations

        public BordersAtom()
            : base()
        {
            this.InitializeComponent();

        }
        #endregion
    }
}
