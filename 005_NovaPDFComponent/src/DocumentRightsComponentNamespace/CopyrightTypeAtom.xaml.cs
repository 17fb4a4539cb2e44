/*
 * Code-behind for a WPF atom whose layout is declared only in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.DocumentRightsComponentNamespace
{
    /// <summary>
    /// Interaction logic for CopyrightTypeAtom.xaml
    /// </summary>
    public partial class CopyrightTypeAtom : Atom
    {
        #region Constructors (1)

        public CopyrightTypeAtom()
        {
            // Builds the controls declared in the XAML; without this call the atom shows nothing.
            InitializeComponent();
        }

        #endregion Constructors
    }
}
