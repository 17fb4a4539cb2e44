/*
 * Binds the compression settings of a ContentCompressionPreset to view properties for four setting
 * groups, named HC, I, M and TG. Each group has an on/off flag, a selected compression type, a
 * selected compression level and the two option lists those selections come from. InternalInitView
 * must run before InternalLoadData, because loading picks each selection by indexing into an
 * option list, and a list that is still null makes that throw. InternalStoreData does the reverse:
 * it writes each selection's Index back into the preset as a CompressType or CompressLevel value.
 * Every property setter raises a change notification and a refresh under its own property name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using NovaPDFComponent.ContentCompressionComponentNamespace;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.ContentCompressionComponentNamespace
{
    /// <summary>
    /// A Component whose preset type is ContentCompressionPreset; GetPresetType and the casts in
    /// the load and store methods all depend on that single type.
    /// </summary>
    public class ContentCompressionComponent : Component
    {
        /// <summary>
        /// Holds the localized labels for the option lists; it is loaded once in the constructor
        /// and read only in InternalInitView.
        /// </summary>
        private ResourceDictionary _resources;

        /// <summary>
        /// Backing state for the HC group: the flag, the two current selections and the two option
        /// lists. The I, M and TG groups below repeat the same five fields.
        /// </summary>
        private bool _compressHCView;

        private ComboData _compressTypeHCView;

        private ComboData _compressLevelHCView;

        private List<ComboData> _compressTypeHCListView;

        private List<ComboData> _compressLevelHCListView;

        private bool _compressIView;

        private ComboData _compressTypeIView;

        private ComboData _compressLevelIView;

        private List<ComboData> _compressTypeIListView;

        private List<ComboData> _compressLevelIListView;

        /// <summary>
        /// The M group, with the same five-field layout as HC.
        /// </summary>
        private bool _compressMView;

        private ComboData _compressTypeMView;

        private ComboData _compressLevelMView;

        private List<ComboData> _compressTypeMListView;

        private List<ComboData> _compressLevelMListView;

        /// <summary>
        /// The TG group, with the same five-field layout as HC.
        /// </summary>
        private bool _compressTGView;

        private ComboData _compressTypeTGView;

        private ComboData _compressLevelTGView;

        private List<ComboData> _compressTypeTGListView;

        private List<ComboData> _compressLevelTGListView;

        /// <summary>
        /// The setter stores the value and then raises NotifyPropertyChanged and OnRefresh with the
        /// property's own name. If the property is renamed, that string must be renamed with it.
        /// </summary>
        public bool CompressHCView
        {
            get
            {
                return this._compressHCView;
            }
            set
            {
                this._compressHCView = value;
                this.NotifyPropertyChanged("CompressHCView");
                base.OnRefresh("CompressHCView");
            }
        }

        /// <summary>
        /// The setter reads value.Index, so assigning null throws NullReferenceException. It also
        /// overwrites the shared PredefinedSelectedValue with that index as a string. Every type
        /// and level setter in this class writes the same member, so it ends up holding whichever
        /// selection was assigned last.
        /// </summary>
        public ComboData CompressTypeHCView
        {
            get
            {
                return this._compressTypeHCView;
            }
            set
            {
                this._compressTypeHCView = value;
                this.PredefinedSelectedValue = this._compressTypeHCView.Index.ToString();
                this.NotifyPropertyChanged("CompressTypeHCView");
                base.OnRefresh("CompressTypeHCView");
            }
        }

        /// <summary>
        /// Follows the same pattern as the type selection. For example, choosing the entry built
        /// with index 3 sets PredefinedSelectedValue to "3".
        /// </summary>
        public ComboData CompressLevelHCView
        {
            get
            {
                return this._compressLevelHCView;
            }
            set
            {
                this._compressLevelHCView = value;
                this.PredefinedSelectedValue = this._compressLevelHCView.Index.ToString();
                this.NotifyPropertyChanged("CompressLevelHCView");
                base.OnRefresh("CompressLevelHCView");
            }
        }

        /// <summary>
        /// InternalInitView fills this list only while it is null, so a list assigned earlier is
        /// kept as it is.
        /// </summary>
        public List<ComboData> CompressTypeHCListView
        {
            get
            {
                return this._compressTypeHCListView;
            }
            set
            {
                this._compressTypeHCListView = value;
                this.NotifyPropertyChanged("CompressTypeHCListView");
                base.OnRefresh("CompressTypeHCListView");
            }
        }

        /// <summary>
        /// Holds the five level entries, indexed 0 to 4, once InternalInitView has run.
        /// </summary>
        public List<ComboData> CompressLevelHCListView
        {
            get
            {
                return this._compressLevelHCListView;
            }
            set
            {
                this._compressLevelHCListView = value;
                this.NotifyPropertyChanged("CompressLevelHCListView");
                base.OnRefresh("CompressLevelHCListView");
            }
        }

        public bool CompressIView
        {
            get
            {
                return this._compressIView;
            }
            set
            {
                this._compressIView = value;
                this.NotifyPropertyChanged("CompressIView");
                base.OnRefresh("CompressIView");
            }
        }

        /// <summary>
        /// The option list for this group holds only the index 0 entry, so any selection taken from
        /// that list has Index 0.
        /// </summary>
        public ComboData CompressTypeIView
        {
            get
            {
                return this._compressTypeIView;
            }
            set
            {
                this._compressTypeIView = value;
                this.PredefinedSelectedValue = this._compressTypeIView.Index.ToString();
                this.NotifyPropertyChanged("CompressTypeIView");
                base.OnRefresh("CompressTypeIView");
            }
        }

        public ComboData CompressLevelIView
        {
            get
            {
                return this._compressLevelIView;
            }
            set
            {
                this._compressLevelIView = value;
                this.PredefinedSelectedValue = this._compressLevelIView.Index.ToString();
                this.NotifyPropertyChanged("CompressLevelIView");
                base.OnRefresh("CompressLevelIView");
            }
        }

        /// <summary>
        /// Filled with a single ZIP entry by InternalInitView.
        /// </summary>
        public List<ComboData> CompressTypeIListView
        {
            get
            {
                return this._compressTypeIListView;
            }
            set
            {
                this._compressTypeIListView = value;
                this.NotifyPropertyChanged("CompressTypeIListView");
                base.OnRefresh("CompressTypeIListView");
            }
        }

        public List<ComboData> CompressLevelIListView
        {
            get
            {
                return this._compressLevelIListView;
            }
            set
            {
                this._compressLevelIListView = value;
                this.NotifyPropertyChanged("CompressLevelIListView");
                base.OnRefresh("CompressLevelIListView");
            }
        }

        public bool CompressMView
        {
            get
            {
                return this._compressMView;
            }
            set
            {
                this._compressMView = value;
                this.NotifyPropertyChanged("CompressMView");
                base.OnRefresh("CompressMView");
            }
        }

        public ComboData CompressTypeMView
        {
            get
            {
                return this._compressTypeMView;
            }
            set
            {
                this._compressTypeMView = value;
                this.PredefinedSelectedValue = this._compressTypeMView.Index.ToString();
                this.NotifyPropertyChanged("CompressTypeMView");
                base.OnRefresh("CompressTypeMView");
            }
        }

        public ComboData CompressLevelMView
        {
            get
            {
                return this._compressLevelMView;
            }
            set
            {
                this._compressLevelMView = value;
                this.PredefinedSelectedValue = this._compressLevelMView.Index.ToString();
                this.NotifyPropertyChanged("CompressLevelMView");
                base.OnRefresh("CompressLevelMView");
            }
        }

        public List<ComboData> CompressTypeMListView
        {
            get
            {
                return this._compressTypeMListView;
            }
            set
            {
                this._compressTypeMListView = value;
                this.NotifyPropertyChanged("CompressTypeMListView");
                base.OnRefresh("CompressTypeMListView");
            }
        }

        public List<ComboData> CompressLevelMListView
        {
            get
            {
                return this._compressLevelMListView;
            }
            set
            {
                this._compressLevelMListView = value;
                this.NotifyPropertyChanged("CompressLevelMListView");
                base.OnRefresh("CompressLevelMListView");
            }
        }

        public bool CompressTGView
        {
            get
            {
                return this._compressTGView;
            }
            set
            {
                this._compressTGView = value;
                this.NotifyPropertyChanged("CompressTGView");
                base.OnRefresh("CompressTGView");
            }
        }

        public ComboData CompressTypeTGView
        {
            get
            {
                return this._compressTypeTGView;
            }
            set
            {
                this._compressTypeTGView = value;
                this.PredefinedSelectedValue = this._compressTypeTGView.Index.ToString();
                this.NotifyPropertyChanged("CompressTypeTGView");
                base.OnRefresh("CompressTypeTGView");
            }
        }

        /// <summary>
        /// InternalLoadData assigns this selection last, so after loading, PredefinedSelectedValue
        /// holds this entry's index.
        /// </summary>
        public ComboData CompressLevelTGView
        {
            get
            {
                return this._compressLevelTGView;
            }
            set
            {
                this._compressLevelTGView = value;
                this.PredefinedSelectedValue = this._compressLevelTGView.Index.ToString();
                this.NotifyPropertyChanged("CompressLevelTGView");
                base.OnRefresh("CompressLevelTGView");
            }
        }

        public List<ComboData> CompressTypeTGListView
        {
            get
            {
                return this._compressTypeTGListView;
            }
            set
            {
                this._compressTypeTGListView = value;
                this.NotifyPropertyChanged("CompressTypeTGListView");
                base.OnRefresh("CompressTypeTGListView");
            }
        }

        public List<ComboData> CompressLevelTGListView
        {
            get
            {
                return this._compressLevelTGListView;
            }
            set
            {
                this._compressLevelTGListView = value;
                this.NotifyPropertyChanged("CompressLevelTGListView");
                base.OnRefresh("CompressLevelTGListView");
            }
        }

        /// <summary>
        /// Gives the base component its fixed GUID and loads the label dictionary from a relative
        /// pack URI inside the NovaPDFComponent assembly.
        /// </summary>
        public ContentCompressionComponent()
        {
            base.GUID = new Guid("{59171156-913A-4464-98CA-00D727F1458A}");
            this._resources = new ResourceDictionary()
            {
                Source = new Uri("/NovaPDFComponent;component/ContentCompressionComponent/contentcompressionresources.xaml", UriKind.Relative)
            };
        }

        /// <summary>
        /// Builds the option lists. Each entry's index equals its position in its list, and
        /// InternalLoadData depends on that when it indexes a list by an enum value. If a resource
        /// key is missing, the dictionary indexer returns null and ToString throws.
        /// </summary>
        protected override void InternalInitView()
        {
            if (this.CompressTypeHCListView == null)
            {
                this.CompressTypeHCListView = new List<ComboData>();
                // HC is the only group that gets a second type, with JPEG at index 1.
                this.CompressTypeHCListView.Add(new ComboData(0, this._resources["CompressTypeZIP"].ToString()));
                this.CompressTypeHCListView.Add(new ComboData(1, this._resources["CompressTypeJPEG"].ToString()));
            }
            if (this.CompressTypeIListView == null)
            {
                this.CompressTypeIListView = new List<ComboData>();
                // I, M and TG offer only ZIP, at index 0.
                this.CompressTypeIListView.Add(new ComboData(0, this._resources["CompressTypeZIP"].ToString()));
            }
            if (this.CompressTypeMListView == null)
            {
                this.CompressTypeMListView = new List<ComboData>();
                this.CompressTypeMListView.Add(new ComboData(0, this._resources["CompressTypeZIP"].ToString()));
            }
            if (this.CompressTypeTGListView == null)
            {
                this.CompressTypeTGListView = new List<ComboData>();
                this.CompressTypeTGListView.Add(new ComboData(0, this._resources["CompressTypeZIP"].ToString()));
            }
            if (this.CompressLevelHCListView == null)
            {
                this.CompressLevelHCListView = new List<ComboData>();
                // Every group's level list uses the same five labels, from Minimum at 0 up to
                // Maximum at 4.
                this.CompressLevelHCListView.Add(new ComboData(0, this._resources["CompressLevelMinimum"].ToString()));
                this.CompressLevelHCListView.Add(new ComboData(1, this._resources["CompressLevelLow"].ToString()));
                this.CompressLevelHCListView.Add(new ComboData(2, this._resources["CompressLevelMedium"].ToString()));
                this.CompressLevelHCListView.Add(new ComboData(3, this._resources["CompressLevelHigh"].ToString()));
                this.CompressLevelHCListView.Add(new ComboData(4, this._resources["CompressLevelMaximum"].ToString()));
            }
            if (this.CompressLevelIListView == null)
            {
                this.CompressLevelIListView = new List<ComboData>();
                this.CompressLevelIListView.Add(new ComboData(0, this._resources["CompressLevelMinimum"].ToString()));
                this.CompressLevelIListView.Add(new ComboData(1, this._resources["CompressLevelLow"].ToString()));
                this.CompressLevelIListView.Add(new ComboData(2, this._resources["CompressLevelMedium"].ToString()));
                this.CompressLevelIListView.Add(new ComboData(3, this._resources["CompressLevelHigh"].ToString()));
                this.CompressLevelIListView.Add(new ComboData(4, this._resources["CompressLevelMaximum"].ToString()));
            }
            if (this.CompressLevelMListView == null)
            {
                this.CompressLevelMListView = new List<ComboData>();
                this.CompressLevelMListView.Add(new ComboData(0, this._resources["CompressLevelMinimum"].ToString()));
                this.CompressLevelMListView.Add(new ComboData(1, this._resources["CompressLevelLow"].ToString()));
                this.CompressLevelMListView.Add(new ComboData(2, this._resources["CompressLevelMedium"].ToString()));
                this.CompressLevelMListView.Add(new ComboData(3, this._resources["CompressLevelHigh"].ToString()));
                this.CompressLevelMListView.Add(new ComboData(4, this._resources["CompressLevelMaximum"].ToString()));
            }
            if (this.CompressLevelTGListView == null)
            {
                this.CompressLevelTGListView = new List<ComboData>();
                this.CompressLevelTGListView.Add(new ComboData(0, this._resources["CompressLevelMinimum"].ToString()));
                this.CompressLevelTGListView.Add(new ComboData(1, this._resources["CompressLevelLow"].ToString()));
                this.CompressLevelTGListView.Add(new ComboData(2, this._resources["CompressLevelMedium"].ToString()));
                this.CompressLevelTGListView.Add(new ComboData(3, this._resources["CompressLevelHigh"].ToString()));
                this.CompressLevelTGListView.Add(new ComboData(4, this._resources["CompressLevelMaximum"].ToString()));
            }
        }

        /// <summary>
        /// Copies the preset into the view properties. Each enum value is cast to int and used as a
        /// list index. For example, a CompressLevelHC whose int value is 2 selects
        /// CompressLevelHCListView[2], the Medium entry. A value outside the list's range throws
        /// ArgumentOutOfRangeException, such as a type value of 1 for I, M or TG, whose type lists
        /// hold one entry.
        /// </summary>
        protected override void InternalLoadData()
        {
            // The base load runs first, before CurrentPreset is read.
            base.InternalLoadData();

            // CurrentPreset must be a ContentCompressionPreset. For any other type the as cast
            // gives null, and the next line then throws NullReferenceException.
            ContentCompressionPreset contentCompressionPreset = base.CurrentPreset as ContentCompressionPreset;
            this.CompressHCView = contentCompressionPreset.CompressHC;
            // Going through the property setters instead of the fields makes the view receive
            // notifications for each loaded value.
            this.CompressTypeHCView = this.CompressTypeHCListView[(int)contentCompressionPreset.CompressTypeHC];
            this.CompressLevelHCView = this.CompressLevelHCListView[(int)contentCompressionPreset.CompressLevelHC];

            this.CompressIView = contentCompressionPreset.CompressI;
            this.CompressTypeIView = this.CompressTypeIListView[(int)contentCompressionPreset.CompressTypeI];
            this.CompressLevelIView = this.CompressLevelIListView[(int)contentCompressionPreset.CompressLevelI];

            this.CompressMView = contentCompressionPreset.CompressM;
            this.CompressTypeMView = this.CompressTypeMListView[(int)contentCompressionPreset.CompressTypeM];
            this.CompressLevelMView = this.CompressLevelMListView[(int)contentCompressionPreset.CompressLevelM];

            this.CompressTGView = contentCompressionPreset.CompressTG;
            this.CompressTypeTGView = this.CompressTypeTGListView[(int)contentCompressionPreset.CompressTypeTG];
            // This is the last selection assigned, so PredefinedSelectedValue is left holding this
            // index as a string.
            this.CompressLevelTGView = this.CompressLevelTGListView[(int)contentCompressionPreset.CompressLevelTG];

        }

        /// <summary>
        /// Writes the view state back into the preset, the reverse of InternalLoadData. Each
        /// selected entry's Index is cast to CompressType or CompressLevel; for example, a level
        /// entry with index 4 stores the CompressLevel whose int value is 4. All eight selections
        /// must be non-null, which holds once InternalLoadData has run.
        /// </summary>
        protected override void InternalStoreData()
        {
            // The base store runs before this component's fields are written.
            base.InternalStoreData();

            // The same ContentCompressionPreset requirement applies here as in InternalLoadData.
            ContentCompressionPreset contentCompressionPreset = base.CurrentPreset as ContentCompressionPreset;
            contentCompressionPreset.CompressHC = this.CompressHCView;
            // HC can store type 1, because its list holds the JPEG entry. The other groups store
            // only type 0 when their selection comes from their own list.
            contentCompressionPreset.CompressTypeHC = (CompressType)this.CompressTypeHCView.Index;
            contentCompressionPreset.CompressLevelHC = (CompressLevel)this.CompressLevelHCView.Index;
            contentCompressionPreset.CompressI = this.CompressIView;
            contentCompressionPreset.CompressTypeI = (CompressType)this.CompressTypeIView.Index;
            contentCompressionPreset.CompressLevelI = (CompressLevel)this.CompressLevelIView.Index;
            contentCompressionPreset.CompressM = this.CompressMView;
            contentCompressionPreset.CompressTypeM = (CompressType)this.CompressTypeMView.Index;
            contentCompressionPreset.CompressLevelM = (CompressLevel)this.CompressLevelMView.Index;
            contentCompressionPreset.CompressTG = this.CompressTGView;
            contentCompressionPreset.CompressTypeTG = (CompressType)this.CompressTypeTGView.Index;
            contentCompressionPreset.CompressLevelTG = (CompressLevel)this.CompressLevelTGView.Index;
        }

        /// <summary>
        /// Creates a new preset and fills it through Default() before returning it as the base
        /// Preset type.
        /// </summary>
        public override Preset CreateDefaultPresetInstance()
        {
            ContentCompressionPreset result = new ContentCompressionPreset();
            result.Default();
            return result;
        }

        /// <summary>
        /// The type returned here must match the ContentCompressionPreset cast used in
        /// InternalLoadData and InternalStoreData.
        /// </summary>
        public override Type GetPresetType()
        {
            return typeof(ContentCompressionPreset);
        }
    }
}
