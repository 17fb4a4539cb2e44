/*
 * Code-behind for the AddSaveRulesAtom view, an Atom from WAFramework whose content is defined in
 * XAML.
 */
using System.Windows.Controls;
using WAFramework;


namespace NovaPDFComponent.NovaProfileComponentNamespace
{
    /// <summary>
    /// Interaction logic for AddSaveRulesAtom.xaml
    /// </summary>
    public partial class AddSaveRulesAtom : Atom
    {
        public AddSaveRulesAtom()
        {
            // Builds the controls declared in the XAML, so they exist once construction finishes.
            InitializeComponent();
        }
    }
}
