using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace UpdateApplication
{
    /// <summary>
    /// Sets how often the update check runs by itself: the HKCU values AutomaticUpdate ("1" on, "0"
    /// off) and UpdateInterval (D, W or M) under SOFTWARE\Prilaria\&lt;product&gt; &lt;major&gt;\&lt;oem&gt;,
    /// which the start of the program compares with UpdatedDate. Missing values show the start's
    /// defaults: on, weekly.
    /// </summary>
    public partial class CheckUpdatesWindow : Window
    {
        private readonly string keyPath;

        public CheckUpdatesWindow(string oemID, ImageSource icon, string productName)
        {
            InitializeComponent();
            Icon = icon;
            Title = productName + " " + App.MajorVersion;
            keyPath = @"HKEY_CURRENT_USER\" + UpdateRegistry.UserKey(productName, App.MajorVersion, oemID);

            AutomaticUpdateCheckBox.IsChecked = (Registry.GetValue(keyPath, "AutomaticUpdate", "1") ?? "1").ToString().Trim() == "1";
            string interval = (Registry.GetValue(keyPath, "UpdateInterval", "W") ?? "W").ToString().Trim();
            UpdateIntervalComboBox.SelectedItem = UpdateIntervalComboBox.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (string)i.Tag == interval)
                ?? UpdateIntervalComboBox.Items[1];
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Registry.SetValue(keyPath, "AutomaticUpdate", AutomaticUpdateCheckBox.IsChecked == true ? "1" : "0", RegistryValueKind.String);
            Registry.SetValue(keyPath, "UpdateInterval", ((ComboBoxItem)UpdateIntervalComboBox.SelectedItem).Tag, RegistryValueKind.String);
            DialogResult = true;
        }
    }
}
