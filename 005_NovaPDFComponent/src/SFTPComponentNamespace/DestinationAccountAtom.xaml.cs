/*
 * Code-behind for a XAML-defined Atom whose constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

using System.Security;
using WAFramework;

namespace NovaPDFComponent.SFTPComponentNamespace
{
    public partial class DestinationAccountAtom : Atom
    {
        public DestinationAccountAtom()
        {
            // Loads the paired XAML and connects its named elements to fields.
            InitializeComponent();
        }
    }
}
