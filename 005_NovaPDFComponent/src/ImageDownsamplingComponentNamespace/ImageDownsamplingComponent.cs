using System.Windows;
using System;
using System.Collections.Generic;
using WAFramework;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.ImageDownsamplingComponentNamespace
{
    /// <summary>
    /// This class holds the image downsampling component actual implementation.
    /// It contains the view code and the code for saving to and loading from the preset
    /// </summary>
    public class ImageDownsamplingComponent : Component
    {
        // Making this resource for language dependable implementations
        /// <summary>
        /// the resources dictionary from the current langugage and from the current component
        /// </summary>
        private ResourceDictionary _resources;

        // Properties exposed to view
        private bool _downsampleHCView;
        private ComboData _downsampleTypeHCView;
        private int _resolutionHCView;

        private bool _downsampleIView;
        private ComboData _downsampleTypeIView;
        private int _resolutionIView;

        private List<ComboData> _downsampleTypeListView;
        private List<int> _resolutionListView;

        private bool _downsampleMView;
        private ComboData _downsampleTypeMView;
        private int _resolutionMView;

        /// <summary>
        /// Constructor.
        /// It initializes the GUID and loads the needed specific resources depending on the loaded language
        /// </summary>
        public ImageDownsamplingComponent()
            : base()
        {
            // specify the global unique identifer for the component. This GUID should not be altered across program version changes.
            // as long as we keed the GUID, all the component and presets will be migrated to new version, just by analyzing the version file
            GUID = new Guid("{0646B699-BBC0-41F3-B996-EE8B801FB2B0}");

            // create resource
            _resources = new ResourceDictionary();
            // The keys read in InternalInitView must exist in this dictionary.
            _resources.Source = new Uri("/NovaPDFComponent;component/ImageDownsamplingComponent/imagedownsamplingresources.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Inits the view for this component and populates the local observable list backed properties
        /// needed for ComboBox lists.
        /// Here, the Combobox content is a list of <see cref="ComboData">ComboData</see> elements
        /// </summary>
        protected override void InternalInitView()
        {
            // This list is filled only when it is still null, so repeated view initialisation
            // keeps one list.
            if (ResolutionListView == null)
            {
                ResolutionListView = new List<int>();
                // The resolution choices are offered in ascending order. A preset resolution
                // outside this list is still loaded and stored unchanged, because the int is
                // copied without checking.
                ResolutionListView.Add(72);
                ResolutionListView.Add(96);
                ResolutionListView.Add(144);
                ResolutionListView.Add(150);
                ResolutionListView.Add(288);
                ResolutionListView.Add(360);
                ResolutionListView.Add(600);
                ResolutionListView.Add(720);
                ResolutionListView.Add(1200);
                ResolutionListView.Add(1440);
                ResolutionListView.Add(2400);
            }

            // The list is built only on the first call. Later calls keep the same ComboData
            // instances, so values taken from it in InternalLoadData stay members of the bound
            // list.
            if (DownsampleTypeListView == null)
            {
                DownsampleTypeListView = new List<ComboData>();
                // Each display text is read from _resources. A key missing from the dictionary
                // makes the indexer yield null, and ToString then throws.
                DownsampleTypeListView.Add(new ComboData((int)DownsampleType.Box, _resources["DownsampleTypeBox"].ToString()));
                DownsampleTypeListView.Add(new ComboData((int)DownsampleType.Bilinear, _resources["DownsampleTypeBilinear"].ToString()));
                DownsampleTypeListView.Add(new ComboData((int)DownsampleType.BSpline, _resources["DownsampleTypeBSpline"].ToString()));
                DownsampleTypeListView.Add(new ComboData((int)DownsampleType.Bicubic, _resources["DownsampleTypeBicubic"].ToString()));
                DownsampleTypeListView.Add(new ComboData((int)DownsampleType.CatmullRom, _resources["DownsampleTypeCatmullRom"].ToString()));
                DownsampleTypeListView.Add(new ComboData((int)DownsampleType.Lanczos, _resources["DownsampleTypeLanczos"].ToString()));
            }
        }

        /// <summary>
        /// Loads data from current preset to the properly bound properties
        /// This is called for both initial loading and after preset switching
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            // casting to local type is mandatory;
            ImageDownsamplingPreset currentPreset = CurrentPreset as ImageDownsamplingPreset;

            DownsampleHCView = currentPreset.DownsampleHC;
            ResolutionHCView= currentPreset.ResolutionHC;
            // The stored enum value is used directly as a list position, so each entry added in
            // InternalInitView must sit at the index equal to its DownsampleType value. Reordering
            // or inserting entries there would select the wrong method, or throw
            // ArgumentOutOfRangeException for values past the end. InternalInitView must have
            // filled the list before this runs.
            DownsampleTypeHCView = DownsampleTypeListView[(int)currentPreset.DownsampleTypeHC];

            DownsampleIView = currentPreset.DownsampleI;
            ResolutionIView = currentPreset.ResolutionI;
            DownsampleTypeIView = DownsampleTypeListView[(int)currentPreset.DownsampleTypeI];

            DownsampleMView = currentPreset.DownsampleM;
            ResolutionMView = currentPreset.ResolutionM;
            DownsampleTypeMView = DownsampleTypeListView[(int)currentPreset.DownsampleTypeM];
        }

        /// <summary>
        /// Stores data from the internal component properties to the current preset
        /// This is called before switching to another preset or when the Ok button is hit
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            // casting to local type is mandatory;
            ImageDownsamplingPreset currentPreset = CurrentPreset as ImageDownsamplingPreset;

            currentPreset.DownsampleHC = DownsampleHCView;
            currentPreset.ResolutionHC = ResolutionHCView;
            // This reverses the mapping in InternalLoadData, since each ComboData was built from
            // (int)DownsampleType. A null selection in any of the three type properties throws
            // NullReferenceException here.
            currentPreset.DownsampleTypeHC = (DownsampleType)DownsampleTypeHCView.Index;

            currentPreset.DownsampleI = DownsampleIView;
            currentPreset.ResolutionI = ResolutionIView;
            currentPreset.DownsampleTypeI = (DownsampleType)DownsampleTypeIView.Index;

            currentPreset.DownsampleM = DownsampleMView;
            currentPreset.ResolutionM = ResolutionMView;
            currentPreset.DownsampleTypeM = (DownsampleType)DownsampleTypeMView.Index;

        }

        /// <summary>
        /// Creates the default preset instance.
        /// May be called twice in the preset's lifetime:
        ///		When there's no precreated content for the component, to act as default factory preset
        ///		When reset to factory defaults is hit, to create a new preset (unsaved) that will contain the default values
        /// </summary>
        /// <returns>A new default preset</returns>
        public override Preset CreateDefaultPresetInstance()
        {
            // Each call returns a new instance, so a factory reset never shares state with the
            // preset being replaced.
            ImageDownsamplingPreset defaultPreset = new ImageDownsamplingPreset();
            defaultPreset.Default();

            return defaultPreset;
        }

        /// <summary>
        /// Returns the current preset type
        /// </summary>
        public override Type GetPresetType()
        {
            // This must name the type that InternalLoadData and InternalStoreData cast
            // CurrentPreset to.
            return typeof(ImageDownsamplingPreset);
        }

        // Implementing Properties exposed to view
        #region Properties exposed to view

        public bool DownsampleHCView
        {
            get
            {
                return _downsampleHCView;
            }
            set
            {
                _downsampleHCView = value;

                NotifyPropertyChanged("DownsampleHCView");
                OnRefresh("DownsampleHCView");
            }
        }

        public ComboData DownsampleTypeHCView
        {
            get
            {
                return _downsampleTypeHCView;
            }
            set
            {
                _downsampleTypeHCView = value;
                // All three type setters write this one value, so it holds the index of whichever
                // was assigned last. After InternalLoadData that is DownsampleTypeMView. A null
                // value throws before any change notification is raised.
                PredefinedSelectedValue = _downsampleTypeHCView.Index.ToString();

                NotifyPropertyChanged("DownsampleTypeHCView");
                OnRefresh("DownsampleTypeHCView");
            }
        }

        public int ResolutionHCView
        {
            get
            {
                return _resolutionHCView;
            }
            set
            {
                _resolutionHCView = value;

                NotifyPropertyChanged("ResolutionHCView");
                OnRefresh("ResolutionHCView");
            }
        }
        public bool DownsampleIView
        {
            get
            {
                return _downsampleIView;
            }

            set
            {
                _downsampleIView = value;

                NotifyPropertyChanged("DownsampleIView");
                OnRefresh("DownsampleIView");
            }
        }

        public ComboData DownsampleTypeIView
        {
            get
            {
                return _downsampleTypeIView;
            }

            set
            {
                _downsampleTypeIView = value;
                PredefinedSelectedValue = _downsampleTypeIView.Index.ToString();

                NotifyPropertyChanged("DownsampleTypeIView");
                OnRefresh("DownsampleTypeIView");
            }
        }

        public int ResolutionIView
        {
            get
            {
                return _resolutionIView;
            }

            set
            {
                _resolutionIView = value;

                NotifyPropertyChanged("ResolutionIView");
                OnRefresh("ResolutionIView");
            }
        }

        public List<ComboData> DownsampleTypeListView
        {
            get
            {
                return _downsampleTypeListView;
            }

            set
            {
                _downsampleTypeListView = value;

                NotifyPropertyChanged("DownsampleTypeListView");
                OnRefresh("DownsampleTypeListView");
            }
        }

        public List<int> ResolutionListView
        {
            get
            {
                return _resolutionListView;
            }

            set
            {
                _resolutionListView = value;

                NotifyPropertyChanged("ResolutionListView");
                OnRefresh("ResolutionListView");
            }
        }

        public bool DownsampleMView
        {
            get
            {
                return _downsampleMView;
            }

            set
            {
                _downsampleMView = value;

                NotifyPropertyChanged("DownsampleMView");
                OnRefresh("DownsampleMView");
            }
        }

        public ComboData DownsampleTypeMView
        {
            get
            {
                return _downsampleTypeMView;
            }

            set
            {
                _downsampleTypeMView = value;
                PredefinedSelectedValue = _downsampleTypeMView.Index.ToString();

                NotifyPropertyChanged("DownsampleTypeMView");
                OnRefresh("DownsampleTypeMView");
            }
        }

        public int ResolutionMView
        {
            get
            {
                return _resolutionMView;
            }

            set
            {
                _resolutionMView = value;

                NotifyPropertyChanged("ResolutionMView");
                OnRefresh("ResolutionMView");
            }
        }

        #endregion // Properties exposed to view
    }
}
