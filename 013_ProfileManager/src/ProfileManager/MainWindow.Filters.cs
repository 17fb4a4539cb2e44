using System.Windows;
using System.Windows.Data;

namespace ProfileManager
{
    public partial class MainWindow
    {
        /// <summary>Whether the lists hold the vendor's presets (the service's general settings may hide them).</summary>
        public static bool ConsiderVendor = true;

        /// <summary>Off while the program adds a preset to the list itself, so that no filter hides it.</summary>
        public bool ApplyFilters { get; set; } = true;

        /// <summary>The preset list shows what the view model's filters let through, again at each change of a filter.</summary>
        private void AppMainWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MainWindowViewModel model = e.NewValue as MainWindowViewModel;
            if (model == null)
            {
                return;
            }
            CollectionViewSource.GetDefaultView(model.PresetList).Filter = item => !ApplyFilters || model.Filter(item);
            model.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName.EndsWith("Filter"))
                {
                    CollectionViewSource.GetDefaultView(model.PresetList).Refresh();
                }
            };
        }
    }
}
