/*
 * Code-behind for a WPF atom whose controls all come from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.DocumentRightsComponentNamespace
{
    /// <summary>
    /// Interaction logic for CopyrightURLAtom.xaml
    /// </summary>
    public partial class CopyrightURLAtom : Atom
    {
        #region Constructors (1)

        public CopyrightURLAtom()
        {
            // Builds the controls declared in the XAML; without this call the atom shows nothing.
            InitializeComponent();
        }

        #endregion Constructors
    }
}
