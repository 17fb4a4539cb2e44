using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace WAFramework
{
    /// <summary>
    /// Page model of one settings area. CurrentPreset is copied into the XxxView properties
    /// (LoadData → InternalLoadData) and a view changed while StoreEnabled is on is written back at
    /// once (InternalStoreData), between PreModifyEvent and PostModifyEvent.
    /// </summary>
    public class Component : INotifyPropertyChanged
    {
        public delegate void PreModifyEventHandler();
        public delegate void PostModifyEventHandler();
        public delegate void PostModifyCustomEventHandler(object sender);
        public delegate void ChangedValueEventHandler(object sender, ContextMenu contextMenu);
        public delegate void RefreshHandler(object sender, string info);

        public event PropertyChangedEventHandler PropertyChanged;
        public event PreModifyEventHandler PreModifyEvent;
        public event PostModifyEventHandler PostModifyEvent;
        public event PostModifyCustomEventHandler PostModifyCustomEvent;
        public event ChangedValueEventHandler ChangedValueEvent;
        public event RefreshHandler Refresh;

        private Preset _currentPreset;
        private Preset _selectedPreset;
        private string _presetNameView;
        private string _presetDescriptionView;
        private bool _presetPrivateView;
        private bool _presetDefaultView;

        public Component()
        {
            StoreEnabled = true;
            GlobalValues = WafGlobalInformation.Instance.Values;
            Presets = new ObservableCollection<Preset>();
        }

        public Guid GUID { get; set; }
        public string Name { get; set; }
        /// <summary>When off, view changes are only notified, not stored into CurrentPreset.</summary>
        public bool StoreEnabled { get; set; }
        /// <summary>Vendor name of the predefined preset chosen last (read by the caller).</summary>
        public string PredefinedSelectedValue { get; set; }
        /// <summary>The program's run-time values (macroStart, oemID, filesPath, MainWindow …), as set so far.</summary>
        public GlobalValueDictionary GlobalValues { get; private set; }
        /// <summary>The presets offered in the page's selection combo box.</summary>
        public ObservableCollection<Preset> Presets { get; private set; }

        /// <summary>The preset picked in the selection combo box; setting it only notifies (NovaWork.PresetSelectionChanged applies a pick).</summary>
        public Preset SelectedPreset
        {
            get { return _selectedPreset; }
            set
            {
                _selectedPreset = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedPreset"));
            }
        }

        /// <summary>The edited preset; setting it loads it into the views.</summary>
        public Preset CurrentPreset
        {
            get { return _currentPreset; }
            set
            {
                _currentPreset = value;
                LoadData();
            }
        }

        public string PresetNameView
        {
            get { return _presetNameView; }
            set { _presetNameView = value; NotifyPropertyChanged("PresetNameView"); OnRefresh("PresetNameView"); }
        }

        public string PresetDescriptionView
        {
            get { return _presetDescriptionView; }
            set { _presetDescriptionView = value; NotifyPropertyChanged("PresetDescriptionView"); OnRefresh("PresetDescriptionView"); }
        }

        public bool PresetPrivateView
        {
            get { return _presetPrivateView; }
            set { _presetPrivateView = value; NotifyPropertyChanged("PresetPrivateView"); OnRefresh("PresetPrivateView"); }
        }

        public bool PresetDefaultView
        {
            get { return _presetDefaultView; }
            set { _presetDefaultView = value; NotifyPropertyChanged("PresetDefaultView"); OnRefresh("PresetDefaultView"); }
        }

        /// <summary>Fills the views' lists; nothing is stored meanwhile.</summary>
        public void InitView()
        {
            bool stored = StoreEnabled;
            StoreEnabled = false;
            try { InternalInitView(); }
            finally { StoreEnabled = stored; }
        }

        /// <summary>Copies CurrentPreset into the views; nothing is stored meanwhile.</summary>
        public void LoadData()
        {
            if (CurrentPreset == null)
                return;
            bool stored = StoreEnabled;
            StoreEnabled = false;
            try { InternalLoadData(); }
            finally { StoreEnabled = stored; }
        }

        /// <summary>Copies the views into CurrentPreset, announced by the modify events.</summary>
        public void StoreData()
        {
            if (CurrentPreset == null)
                return;
            OnPreModify();
            bool stored = StoreEnabled;
            StoreEnabled = false;
            try { InternalStoreData(); }
            finally { StoreEnabled = stored; }
            PostModifyEvent?.Invoke();
            PostModifyCustomEvent?.Invoke(this);
        }

        public void OnPreModify()
        {
            PreModifyEvent?.Invoke();
        }

        /// <summary>Handler for WafGlobalInformation.ValuesUpdated: takes the program's values.</summary>
        public void GlobalInformationUpdated(Dictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> value in values)
                GlobalValues[value.Key] = value.Value;
            ProcessGlobalChanges();
        }

        /// <summary>Hands a macro context menu built by an atom to the program.</summary>
        public void OnChangedValue(ContextMenu contextMenu)
        {
            ChangedValueEvent?.Invoke(this, contextMenu);
        }

        /// <summary>Tells the bindings that these views changed, then stores the page once.</summary>
        protected void NotifyPropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (StoreEnabled)
                StoreData();
        }

        protected void OnRefresh(string info)
        {
            Refresh?.Invoke(this, info);
        }

        protected virtual void InternalInitView()
        {
        }

        /// <summary>Loads the metadata views; subclasses load their own views after it.</summary>
        protected virtual void InternalLoadData()
        {
            PresetNameView = CurrentPreset.Metadata.Name;
            PresetDescriptionView = CurrentPreset.Metadata.Description;
            PresetPrivateView = CurrentPreset.IsPrivate;
            PresetDefaultView = CurrentPreset.IsDefault;
        }

        protected virtual void InternalStoreData()
        {
            CurrentPreset.Metadata.Name = PresetNameView;
            CurrentPreset.Metadata.Description = PresetDescriptionView;
            CurrentPreset.IsPrivate = PresetPrivateView;
            CurrentPreset.IsDefault = PresetDefaultView;
        }

        /// <summary>Called after GlobalValues changed.</summary>
        protected virtual void ProcessGlobalChanges()
        {
        }

        public virtual Preset CreateDefaultPresetInstance()
        {
            return null;
        }

        public virtual Type GetPresetType()
        {
            return typeof(Preset);
        }

        /// <summary>A picture of the preset (areas that have one).</summary>
        public virtual object GetPreview(double width = -1, double height = -1)
        {
            return null;
        }
    }
}
