namespace NovaPDFComponent.SignaturesComponentNamespace
{
    using System.Windows.Controls;
    using WAFramework;

    /// <summary>
    /// Signature preview
    /// </summary>
    public partial class PreviewAtom : Atom
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewAtom" /> class.
        /// </summary>
        public PreviewAtom()
        {
            // Creates the SignaturePreviewA control from the XAML; it stays null until this call
            // has run.
            this.InitializeComponent();
        }
    }
}
