using WAFramework;

namespace NovaPDFComponent.NovaProfileComponentNamespace
{
    /// <summary>Code-behind of EnableLinksDetectionAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableLinksDetectionAtom : Atom
    {
        public EnableLinksDetectionAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableDocumentInfoAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableDocumentInfoAtom : Atom
    {
        public EnableDocumentInfoAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableViewerOptionsAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableViewerOptionsAtom : Atom
    {
        public EnableViewerOptionsAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableContentCompressionAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableContentCompressionAtom : Atom
    {
        public EnableContentCompressionAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableImageConversionAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableImageConversionAtom : Atom
    {
        public EnableImageConversionAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableImageDownsamplingAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableImageDownsamplingAtom : Atom
    {
        public EnableImageDownsamplingAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableBookmarksAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableBookmarksAtom : Atom
    {
        public EnableBookmarksAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableSecurityAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableSecurityAtom : Atom
    {
        public EnableSecurityAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableMergeAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableMergeAtom : Atom
    {
        public EnableMergeAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of EnableSendEmailsAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class EnableSendEmailsAtom : Atom
    {
        public EnableSendEmailsAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of ShowDocumentInfoDlgAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class ShowDocumentInfoDlgAtom : Atom
    {
        public ShowDocumentInfoDlgAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of ShowSecurityDlgAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class ShowSecurityDlgAtom : Atom
    {
        public ShowSecurityDlgAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of ShowMergeDlgAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class ShowMergeDlgAtom : Atom
    {
        public ShowMergeDlgAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of ShowInSelectProfilesDialogAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class ShowInSelectProfilesDialogAtom : Atom
    {
        public ShowInSelectProfilesDialogAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of AddCustomPropertiesAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class AddCustomPropertiesAtom : Atom
    {
        public AddCustomPropertiesAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of AddXMPMetadataAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class AddXMPMetadataAtom : Atom
    {
        public AddXMPMetadataAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of PDFVersionAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class PDFVersionAtom : Atom
    {
        public PDFVersionAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of PDFLinearAtom.xaml; the XAML binds the profile page's view.</summary>
    public partial class PDFLinearAtom : Atom
    {
        public PDFLinearAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of SaveFolderAccountAtom.xaml: the account of the save folder, its password through PasswordBinding.</summary>
    public partial class SaveFolderAccountAtom : Atom
    {
        public SaveFolderAccountAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of ExistingPDFAtom.xaml: appending to or inserting before an existing PDF, and its password.</summary>
    public partial class ExistingPDFAtom : Atom
    {
        public ExistingPDFAtom()
        {
            InitializeComponent();
        }
    }
}
