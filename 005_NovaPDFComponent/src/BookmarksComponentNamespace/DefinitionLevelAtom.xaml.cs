/*
 * Shows a heading definition's level and asks the BookmarksComponent in its DataContext to
 * recompute UseLevels whenever a new level is picked.
 */
using System.Windows.Controls;
using WAFramework;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public partial class DefinitionLevelAtom : Atom
    {
        public DefinitionLevelAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every selection change of the level combo box, so the maximum heading level is
        /// recomputed as soon as the level changes.
        /// </summary>
        private void HeadingLevelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BookmarksComponent manager = this.DataContext as BookmarksComponent;
            manager.UpdateUseLevelsToMaxHeadingLevel();
        }
	}

}
