/*
 * Lists the heading definitions and lets the user add, copy and remove them. The list changes
 * themselves are made by the BookmarksComponent set as DataContext. After each change, the Remove
 * button's enabled state is refreshed from the list's item count.
 */
using System.Windows;
using WAFramework;
using NovaPDFComponent.BookmarksComponentNamespace.BookmarkDefinition;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public partial class HeadingDefinitionsAtom : Atom
    {
        public HeadingDefinitionsAtom()
        {
            InitializeComponent();
        }

        private void AddHeadingDefinitionButton_Click(object sender, RoutedEventArgs e)
        {
            BookmarksComponent manager = this.DataContext as BookmarksComponent;
            manager.AddHeadingDefinition();
            UpdateRemoveHeadingDefinitionButtonStatus();
        }

        /// <summary>
        /// Copying uses the list's selected item. With no selection, or a selected item that is not
        /// a HeadingDefinition, nothing happens.
        /// </summary>
        private void CopyHeadingDefinitionButton_Click(object sender, RoutedEventArgs e)
        {
            HeadingDefinition copyHeadingDefinition = HeadingDefinitionsListView.SelectedItem as HeadingDefinition;
            if (copyHeadingDefinition != null)
            {
                BookmarksComponent manager = this.DataContext as BookmarksComponent;
                manager.CopyHeadingDefinition(copyHeadingDefinition);
                UpdateRemoveHeadingDefinitionButtonStatus();
            }
        }

        /// <summary>
        /// Passes both the selected definition and its index to the component.
        /// </summary>
        private void RemoveHeadingDefinitionButton_Click(object sender, RoutedEventArgs e)
        {
            HeadingDefinition removeHeadingDefinition = HeadingDefinitionsListView.SelectedItem as HeadingDefinition;
            if (removeHeadingDefinition != null)
            {
                BookmarksComponent manager = this.DataContext as BookmarksComponent;
                manager.RemoveHeadingDefinition(removeHeadingDefinition, HeadingDefinitionsListView.SelectedIndex);
                UpdateRemoveHeadingDefinitionButtonStatus();
            }
        }

        /// <summary>
        /// Enabled only when two or more items are listed, so this button cannot remove the last
        /// definition. For example, a count of 1 disables it and a count of 2 enables it.
        /// </summary>
        public void UpdateRemoveHeadingDefinitionButtonStatus()
        {
            RemoveHeadingDefinitionButton.IsEnabled = HeadingDefinitionsListView.Items.Count > 1 ? true : false;
        }
	}

}
