/*
 * An Atom subclass whose only behaviour is building itself from its XAML markup.
 */
using WAFramework;


namespace NovaPDFComponent.FTPComponentNamespace
{
    /// <summary>
    /// Interaction logic for EnableSSLAtom.xaml
    /// </summary>
    public partial class EnableSSLAtom : Atom
    {      
        public EnableSSLAtom() : base()
        {           
            // Runs after Atom's constructor.
            InitializeComponent();
        }
    }

    
}
