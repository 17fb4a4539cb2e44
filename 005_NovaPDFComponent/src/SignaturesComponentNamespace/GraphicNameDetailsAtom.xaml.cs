namespace NovaPDFComponent.SignaturesComponentNamespace
{
    using System.Windows;
    using System.Windows.Controls;


    using WAFramework;

    /// <summary>
    /// Signature dialog name and details widget
    /// </summary>
    public partial class GraphicNameDetailsAtom : Atom
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicNameDetailsAtom" /> class.
        /// </summary>
        public GraphicNameDetailsAtom()
        {
            // Builds the colour picker and opacity spin from the XAML; the named controls are null
            // until this call has run, so code using them must come after it.
            this.InitializeComponent();
        }
    }
}
