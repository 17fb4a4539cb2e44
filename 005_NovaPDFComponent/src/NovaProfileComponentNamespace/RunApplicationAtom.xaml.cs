/*
 * Code-behind for the RunApplicationAtom view, an Atom whose visible content comes entirely from
 * its XAML.
 */
using System.Windows.Controls;
using WAFramework;


namespace NovaPDFComponent.NovaProfileComponentNamespace
{
    /// <summary>
    /// Interaction logic for RunApplicationAtom.xaml
    /// </summary>
    public partial class RunApplicationAtom : Atom
    {
        public RunApplicationAtom()
        {
            // Loads the XAML-declared controls; nothing else happens during construction.
            InitializeComponent();
        }

    }
}
