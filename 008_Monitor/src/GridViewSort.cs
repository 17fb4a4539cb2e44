using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Monitor
{
    /// <summary>
    /// Sorting of the job lists: each column names the job property it shows (PropertyName), and
    /// the list remembers the header of the column it is sorted by, shown in bold.
    /// </summary>
    public static class GridViewSort
    {
        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(GridViewSort));

        public static readonly DependencyProperty SortedColumnHeaderProperty =
            DependencyProperty.RegisterAttached("SortedColumnHeader", typeof(GridViewColumnHeader), typeof(GridViewSort));

        public static string GetPropertyName(GridViewColumn column)
        {
            return (string)column.GetValue(PropertyNameProperty);
        }

        public static void SetPropertyName(GridViewColumn column, string value)
        {
            column.SetValue(PropertyNameProperty, value);
        }

        public static GridViewColumnHeader GetSortedColumnHeader(ListView listView)
        {
            return (GridViewColumnHeader)listView.GetValue(SortedColumnHeaderProperty);
        }

        public static void SetSortedColumnHeader(ListView listView, GridViewColumnHeader header)
        {
            listView.SetValue(SortedColumnHeaderProperty, header);
        }

        /// <summary>
        /// Sorts the view by the property, replacing its sort keys when replace is true (else the
        /// property becomes a further key). With markHeader, the bold moves from the list's previous
        /// sorted header to the given one.
        /// </summary>
        public static void ApplySort(ICollectionView view, string propertyName, ListView listView, GridViewColumnHeader sortedColumnHeader, bool replace, ListSortDirection direction, bool markHeader)
        {
            if (view == null || string.IsNullOrEmpty(propertyName))
                return;
            if (replace)
                view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(propertyName, direction));
            if (markHeader)
            {
                GridViewColumnHeader previous = GetSortedColumnHeader(listView);
                if (previous != null)
                    previous.FontWeight = FontWeights.Normal;
                if (sortedColumnHeader != null)
                    sortedColumnHeader.FontWeight = FontWeights.Bold;
            }
            SetSortedColumnHeader(listView, sortedColumnHeader);
        }
    }
}
