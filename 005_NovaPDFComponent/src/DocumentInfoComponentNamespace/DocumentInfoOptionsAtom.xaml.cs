/*
 * Code-behind whose only work is building the XAML-defined layout through InitializeComponent.
 */
using WAFramework;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    /// <summary>
    /// Interaction logic for DocumentInfoOptionsAtom.xaml
    /// </summary>
    public partial class DocumentInfoOptionsAtom : Atom
    {
        public DocumentInfoOptionsAtom()
        {
            InitializeComponent();
        }
    }
}
