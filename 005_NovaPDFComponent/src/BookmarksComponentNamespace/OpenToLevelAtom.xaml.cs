/*
 * A markup-only view for the open-to-level setting.
 */
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public partial class OpenToLevelAtom : Atom
    {
        public OpenToLevelAtom()
        {
            InitializeComponent();
        }
    }

}
