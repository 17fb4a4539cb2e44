using WAFramework;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>Border presets of the page; its events come from SelectionAtom.</summary>
    public partial class BorderSelectionAtom : SelectionAtom
    {
        public BorderSelectionAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of BorderStyleAtom.xaml; the XAML binds the page's views.</summary>
    public partial class BorderStyleAtom : Atom
    {
        public BorderStyleAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of BorderWidthAtom.xaml; the XAML binds the page's views.</summary>
    public partial class BorderWidthAtom : Atom
    {
        public BorderWidthAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of BorderMeasurementUnitAtom.xaml; the XAML binds the page's views.</summary>
    public partial class BorderMeasurementUnitAtom : Atom
    {
        public BorderMeasurementUnitAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of BorderColorAtom.xaml; the XAML binds the page's views.</summary>
    public partial class BorderColorAtom : Atom
    {
        public BorderColorAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of BorderPreviewAtom.xaml; the XAML binds the page's views.</summary>
    public partial class BorderPreviewAtom : Atom
    {
        public BorderPreviewAtom()
        {
            InitializeComponent();
        }
    }
}
