using WAFramework;

namespace NovaPDFComponent.MergeComponentNamespace
{
    /// <summary>Code-behind of AppendAtTheEndAtom.xaml; the XAML binds the page's views.</summary>
    public partial class AppendAtTheEndAtom : Atom
    {
        public AppendAtTheEndAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of InsertAtTheBeginningAtom.xaml; the XAML binds the page's views.</summary>
    public partial class InsertAtTheBeginningAtom : Atom
    {
        public InsertAtTheBeginningAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of DestinationAtom.xaml; the XAML binds the page's views.</summary>
    public partial class DestinationAtom : Atom
    {
        public DestinationAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of PDFPasswordAtom.xaml; the XAML binds the page's views.</summary>
    public partial class PDFPasswordAtom : Atom
    {
        public PDFPasswordAtom()
        {
            InitializeComponent();
        }
    }
}
