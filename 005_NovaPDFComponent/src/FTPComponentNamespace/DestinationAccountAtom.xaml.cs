/*
 * Code-behind for a XAML control built on Atom, with no logic beyond construction.
 */
using WAFramework;


namespace NovaPDFComponent.FTPComponentNamespace
{
    /// <summary>
    /// Interaction logic for DestinationAccountAtom.xaml
    /// </summary>
    public partial class DestinationAccountAtom : Atom
    {      
        public DestinationAccountAtom() : base()
        {           
            // Builds the elements declared in DestinationAccountAtom.xaml.
            InitializeComponent();
        }
    }

    
}
