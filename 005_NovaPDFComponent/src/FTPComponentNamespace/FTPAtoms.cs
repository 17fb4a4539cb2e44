using WAFramework;

namespace NovaPDFComponent.FTPComponentNamespace
{
    /// <summary>Code-behind of ConnectionAtom.xaml; the XAML binds the page's views.</summary>
    public partial class ConnectionAtom : Atom
    {
        public ConnectionAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of ProxyAtom.xaml; the XAML binds the page's views.</summary>
    public partial class ProxyAtom : Atom
    {
        public ProxyAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of KeepFileNameAtom.xaml; the XAML binds the page's views.</summary>
    public partial class KeepFileNameAtom : Atom
    {
        public KeepFileNameAtom()
        {
            InitializeComponent();
        }
    }
}
