/*
 * Code-behind for the list of custom metadata entries, whose buttons add, copy, remove, and move
 * entries up or down through the MetadataComponent in the DataContext. The list's selection is
 * mirrored into SelectedItemDataView and SelectedItemIndexView, which the move handlers read. Each
 * change ends by refreshing the list's default collection view so the ListView shows the current
 * items.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Windows.Media.Animation;

namespace NovaPDFComponent.MetadataComponentNamespace
{
	public  partial class ItemsAtom 
	: WAFramework.Atom
	{
		public ItemsAtom()
		{
			InitializeComponent();
		}

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            MetadataComponent mc = DataContext as MetadataComponent;
            // The new entry goes right after the selection. With no selection SelectedIndex is -1,
            // so it lands at 0, the same as for an empty list. Example: with three items and index
            // 1 selected, it is inserted at 2.
            int newIndex = 0;
            if(this.ItemsListView.Items != null && this.ItemsListView.Items.Count > 0)
            {
                newIndex =  this.ItemsListView.SelectedIndex + 1;
            }


            mc.NewCustomProperty(null, newIndex);

            CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
        }

        private void UpButton_Click(object sender, RoutedEventArgs e)
        {
           
            MetadataComponent mc = DataContext as MetadataComponent;
            // Reads the index mirrored by ItemsListView_SelectionChanged rather than asking the
            // ListView.
            int selectedIndex = mc.SelectedItemIndexView; ;

            if (selectedIndex > 0)
            {
                ItemsData selectedItem = mc.SelectedItemDataView;

                // A move is a remove followed by an insert at the neighbouring index. Example: the
                // item at index 2 is removed and reinserted at 1, and both selection fields follow
                // it to 1.
                mc.ItemsDataView.Remove(selectedItem);

                mc.ItemsDataView.Insert(selectedIndex - 1, selectedItem);

                mc.SelectedItemIndexView = selectedIndex - 1;
                mc.SelectedItemDataView = mc.ItemsDataView[selectedIndex - 1];

                mc.SaveData();

                CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
            }
        }

        private void DownButton_Click(object sender, RoutedEventArgs e)
        {
            MetadataComponent mc = DataContext as MetadataComponent;
            int selectedIndex = mc.SelectedItemIndexView; ;

            // The last item cannot move down. With Count 4, index 2 moves to 3 but index 3 is
            // rejected, and -1 (no selection) is rejected too.
            if (selectedIndex >= 0 && selectedIndex < mc.ItemsDataView.Count - 1)
            {
                ItemsData selectedItem = mc.SelectedItemDataView;

                mc.ItemsDataView.Remove(selectedItem);

                mc.ItemsDataView.Insert(selectedIndex + 1, selectedItem);

                mc.SelectedItemIndexView = selectedIndex + 1;
                mc.SelectedItemDataView = mc.ItemsDataView[selectedIndex + 1];

                mc.SaveData();

                CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
            }
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            MetadataComponent mc = DataContext as MetadataComponent;

            mc.RemoveCustomProperty();

            CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            MetadataComponent mc = DataContext as MetadataComponent;

            // Passes the selected entry instead of null and inserts the result right after it.
            mc.NewCustomProperty(mc.SelectedItemDataView, this.ItemsListView.SelectedIndex + 1);

            CollectionViewSource.GetDefaultView(this.ItemsListView.ItemsSource).Refresh();

        }

        /// <summary>
        /// Keeps the component's selection fields in step with the ListView, since the Up and Down
        /// handlers depend on them.
        /// </summary>
        private void ItemsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (this.DataContext as MetadataComponent).SelectedItemDataView = (sender as ListView).SelectedItem as ItemsData;
            (this.DataContext as MetadataComponent).SelectedItemIndexView = (sender as ListView).SelectedIndex;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as MetadataComponent).SaveData();
        }
	}
}
