/*
 * A partial atom subclass whose constructor runs the base constructor, then InitializeComponent.
 */
namespace NovaPDFComponent.ActionComponentNamespace
{
    public partial class ShowSettingsDlgAtom : WAFramework.Atom
    {
        public ShowSettingsDlgAtom() : base()
        {
            InitializeComponent();
        }
    }
}
