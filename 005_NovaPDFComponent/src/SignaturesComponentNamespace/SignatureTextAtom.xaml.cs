namespace NovaPDFComponent.SignaturesComponentNamespace
{
    using WAFramework;

    /// <summary>
    /// Signature dialog text widget: the signing reason, location and contact info with their
    /// check boxes, and the font of the signature's text
    /// </summary>
    public partial class SignatureTextAtom : Atom
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureTextAtom" /> class.
        /// </summary>
        public SignatureTextAtom()
        {
            this.InitializeComponent();
        }
    }
}
