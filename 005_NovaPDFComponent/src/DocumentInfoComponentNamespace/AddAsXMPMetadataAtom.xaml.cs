/*
 * Code-behind for a WPF atom whose content is declared entirely in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    /// <summary>
    /// Interaction logic for AddAsXMPMetadataAtom.xaml
    /// </summary>
    public partial class AddAsXMPMetadataAtom : Atom
    {
        #region Constructors (1)

        public AddAsXMPMetadataAtom()
        {
            // Builds the controls declared in the XAML; without this call the atom shows nothing.
            InitializeComponent();
        }

        #endregion Constructors
    }
}
