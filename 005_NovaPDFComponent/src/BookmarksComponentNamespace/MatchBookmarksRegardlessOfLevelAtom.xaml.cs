/*
 * A markup-only view for the match-bookmarks-regardless-of-level setting.
 */
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public partial class MatchBookmarksRegardlessOfLevelAtom : Atom
    {
        public MatchBookmarksRegardlessOfLevelAtom()
        {
            InitializeComponent();
        }
    }

}
