namespace NovaPDFComponent.OverlaysComponentNamespace
{
    /// <summary>
    /// Interaction logic for OverlayRepeatAtom.xaml
    /// </summary>
    public partial class OverlayRepeatAtom : WAFramework.Atom
    {
        /// <summary>
        /// Repeat spinner only; the code does nothing beyond loading the XAML.
        /// </summary>
        public OverlayRepeatAtom()
        {
            InitializeComponent();
        }
    }
}
