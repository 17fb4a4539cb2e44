namespace NovaPDFComponent.SignaturesComponentNamespace
{
    using System.Windows;
    using System.Windows.Controls;


    using WAFramework;

    /// <summary>
    /// Signature dialog elements widget
    /// </summary>
    public partial class SignatureElementsAtom : Atom
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureElementsAtom" /> class.
        /// </summary>
        public SignatureElementsAtom()
        {
            // Builds the four element checkboxes from the XAML; reading them before this call
            // finds them null.
            this.InitializeComponent();
        }
    }
}
