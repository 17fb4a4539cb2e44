/*
 * Code-behind for the list of user tags. Each button handler casts DataContext to
 * UserTagsComponent, asks it to add, remove, copy or reorder tags, and then refreshes the default
 * collection view of ItemsListView so the displayed order matches. The selection handler mirrors
 * the ListView's selected item and index into SelectedTagView and SelectedTagIndexView, which the
 * move handlers read back.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WAFramework;

namespace NovaPDFComponent.UserTagsComponentNamespace
{
    /// <summary>
    /// Interaction logic for UserTagsListAtom.xaml
    /// </summary>
    public partial class UserTagsListAtom : Atom
    {
        public UserTagsListAtom()
        {
            InitializeComponent();
        }

        #region user event handlers

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as UserTagsComponent;
            
            var newTagIndex = 0;
            // The new tag goes right after the selected row. An empty list gives index 0, and rows
            // with no selection give SelectedIndex -1, so 0 as well. For example, selection at 1
            // of 3 rows gives index 2.
            if (ItemsListView.Items != null && ItemsListView.Items.Count > 0)
            {
                newTagIndex = ItemsListView.SelectedIndex + 1;
            }
            
            dataContext.NewTag(null, newTagIndex);
            CollectionViewSource.GetDefaultView(ItemsListView.ItemsSource).Refresh();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as UserTagsComponent;
            var selectedTagIndex = dataContext.SelectedTagIndexView;
            if (selectedTagIndex > 0)
            {
                // Moves the tag by removing it and reinserting it one slot earlier, so selection 2
                // becomes 1. Index 0 and -1 are skipped by the guard.
                var currentTag = dataContext.SelectedTagView;
                dataContext.TagsView.Remove(currentTag);
                dataContext.TagsView.Insert(selectedTagIndex - 1, currentTag);
                dataContext.SelectedTagIndexView = selectedTagIndex - 1;
                dataContext.SelectedTagView = dataContext.TagsView[selectedTagIndex - 1];
                // SaveData runs only after both the list and the selection reflect the move.
                dataContext.SaveData();
                CollectionViewSource.GetDefaultView(ItemsListView.ItemsSource).Refresh();
            }


        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as UserTagsComponent;
            var selectedTagIndex = dataContext.SelectedTagIndexView;
            // Rejects -1 (no selection) and the last row. With 3 rows, index 1 moves to 2, but
            // index 2 stays put.
            if (selectedTagIndex >= 0 && selectedTagIndex < dataContext.TagsView.Count - 1)
            {
                var currentTag = dataContext.SelectedTagView;
                dataContext.TagsView.Remove(currentTag);
                dataContext.TagsView.Insert(selectedTagIndex + 1, currentTag);
                dataContext.SelectedTagIndexView = selectedTagIndex + 1;
                dataContext.SelectedTagView = dataContext.TagsView[selectedTagIndex + 1];
                dataContext.SaveData();
                CollectionViewSource.GetDefaultView(ItemsListView.ItemsSource).Refresh();
            }

        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as UserTagsComponent;
            dataContext.RemoveTag();
            CollectionViewSource.GetDefaultView(ItemsListView.ItemsSource).Refresh();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var dataContext = DataContext as UserTagsComponent;
            // Duplicates the selected tag just after the selection; with no selection the index is
            // -1 + 1 = 0.
            dataContext.NewTag(dataContext.SelectedTagView, ItemsListView.SelectedIndex + 1);
            CollectionViewSource.GetDefaultView(ItemsListView.ItemsSource).Refresh();
        }

        /// <summary>
        /// Copies both item and index. A cleared selection gives null and -1, which the Up and Down
        /// guards treat as nothing selected.
        /// </summary>
        private void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as UserTagsComponent).SelectedTagView = (sender as ListView).SelectedItem as TagDefinition;
            (DataContext as UserTagsComponent).SelectedTagIndexView = (sender as ListView).SelectedIndex;
        }
        
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as UserTagsComponent).SaveData();
        }

        #endregion
    }
}
