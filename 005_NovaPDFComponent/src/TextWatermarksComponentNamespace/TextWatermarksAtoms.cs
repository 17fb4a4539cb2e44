using WAFramework;

namespace NovaPDFComponent.TextWatermarksComponentNamespace
{
    /// <summary>Code-behind of WatermarkTextAtom.xaml: the text, its font, style, colour and opacity.</summary>
    public partial class WatermarkTextAtom : Atom
    {
        public WatermarkTextAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Code-behind of TextWatermarksVisibilityAtom.xaml: when the watermark shows.</summary>
    public partial class TextWatermarksVisibilityAtom : Atom
    {
        public TextWatermarksVisibilityAtom()
        {
            InitializeComponent();
        }
    }
}
