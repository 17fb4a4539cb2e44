using System.Windows;
using WAFramework;

namespace NovaPDFComponent.SFTPComponentNamespace
{
    /// <summary>Code-behind of ServerPortAtom.xaml; the XAML binds the page's views.</summary>
    public partial class ServerPortAtom : Atom
    {
        public ServerPortAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of DestinationFolderAtom.xaml; the XAML binds the page's views.</summary>
    public partial class DestinationFolderAtom : Atom
    {
        public DestinationFolderAtom()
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

    /// <summary>Code-behind of PrivateKeyAtom.xaml; the XAML binds the page's views.</summary>
    public partial class PrivateKeyAtom : Atom
    {
        public PrivateKeyAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of ConnectionAtom.xaml; the XAML binds the page's views.</summary>
    public partial class ConnectionAtom : Atom
    {
        public ConnectionAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of MACsAtom.xaml: as in CiphersAtom, any toggle saves the whole set.</summary>
    public partial class MACsAtom : Atom
    {
        public MACsAtom()
        {
            InitializeComponent();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (DataContext as SFTPComponent).SaveMACs();
        }
    }
}
