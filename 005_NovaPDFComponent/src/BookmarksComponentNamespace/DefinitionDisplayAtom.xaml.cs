/*
 * A markup-only view for a heading definition's display options.
 */
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public partial class DefinitionDisplayAtom : Atom
    {
        public DefinitionDisplayAtom()
        {
            InitializeComponent();
        }
	}

}
