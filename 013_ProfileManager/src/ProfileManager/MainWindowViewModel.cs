using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// What the main window shows: the presets of the current page, the settings tree of the
    /// breadcrumb, the printer's active profile, the profiles hidden from the printer's users, the
    /// "show select-profile dialog" flag and the list's filters.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        private bool showSelectProfiles;
        private bool privateFilter;
        private bool publicFilter;
        private bool allFilter;
        private string nameFilter = string.Empty;

        public MainWindowViewModel()
        {
            PresetList = new ObservableCollection<Preset>();
            InvisibleProfiles = new ObservableCollection<string>();
            NavTree = NovaUtil.Instance.Crumbs;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Preset> PresetList { get; private set; }

        public NovaCrumb NavTree { get; private set; }

        public Guid ActiveProfileID { get; set; }

        /// <summary>Ids of the profiles the printer's users can't pick.</summary>
        public ObservableCollection<string> InvisibleProfiles { get; private set; }

        public bool ShowSelectProfiles
        {
            get { return showSelectProfiles; }
            set { showSelectProfiles = value; OnPropertyChanged("ShowSelectProfiles"); }
        }

        /// <summary>Only private presets are listed.</summary>
        public bool PrivateFilter
        {
            get { return privateFilter; }
            set { privateFilter = value; OnPropertyChanged("PrivateFilter"); }
        }

        /// <summary>Only public presets are listed.</summary>
        public bool PublicFilter
        {
            get { return publicFilter; }
            set { publicFilter = value; OnPropertyChanged("PublicFilter"); }
        }

        /// <summary>Public and private presets are listed.</summary>
        public bool AllFilter
        {
            get { return allFilter; }
            set { allFilter = value; OnPropertyChanged("AllFilter"); }
        }

        /// <summary>Only presets whose name holds this text (in any case) are listed.</summary>
        public string NameFilter
        {
            get { return nameFilter; }
            set { nameFilter = value ?? string.Empty; OnPropertyChanged("NameFilter"); }
        }

        /// <summary>Whether the filters let the preset through.</summary>
        public bool Filter(object item)
        {
            Preset preset = item as Preset;
            if (preset == null)
            {
                return false;
            }
            if ((PrivateFilter && !preset.IsPrivate) || (PublicFilter && preset.IsPrivate))
            {
                return false;
            }
            return NameFilter.Length == 0 ||
                (preset.Metadata.Name ?? string.Empty).IndexOf(NameFilter, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
