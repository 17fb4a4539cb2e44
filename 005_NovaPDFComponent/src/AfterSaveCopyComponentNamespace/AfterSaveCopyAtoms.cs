using WAFramework;

namespace NovaPDFComponent.AfterSaveCopyComponentNamespace
{
    /// <summary>Code-behind of OriginalSourceAtom.xaml; the XAML binds the page's views.</summary>
    public partial class OriginalSourceAtom : Atom
    {
        public OriginalSourceAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of CustomSourceAtom.xaml; the XAML binds the page's views.</summary>
    public partial class CustomSourceAtom : Atom
    {
        public CustomSourceAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of SourceAccountAtom.xaml; the XAML binds the page's views.</summary>
    public partial class SourceAccountAtom : Atom
    {
        public SourceAccountAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of OriginalDestinationAtom.xaml; the XAML binds the page's views.</summary>
    public partial class OriginalDestinationAtom : Atom
    {
        public OriginalDestinationAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of DestinationAccountAtom.xaml; the XAML binds the page's views.</summary>
    public partial class DestinationAccountAtom : Atom
    {
        public DestinationAccountAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of KeepOriginalFileNameAtom.xaml; the XAML binds the page's views.</summary>
    public partial class KeepOriginalFileNameAtom : Atom
    {
        public KeepOriginalFileNameAtom()
        {
            InitializeComponent();
        }
    }
}
