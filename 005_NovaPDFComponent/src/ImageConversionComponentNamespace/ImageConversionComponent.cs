using System;
using System.Windows;
using System.Windows.Documents;
using WAFramework;
using NovaPDFUtils;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ComponentModel;

namespace NovaPDFComponent.ImageConversionComponentNamespace
{
    public class ImageConversionComponent : WAFramework.Component
    {
        System.Windows.ResourceDictionary _resources;
        #region constructor
        public ImageConversionComponent()
            : base()
        {
            GUID = new Guid("{F16EF539-BD4E-464E-85AA-6E72CA2276DE}");

            _resources = new ResourceDictionary();
            // Setting Source loads the XAML dictionary, and the dither labels below are looked up
            // in it by key. A key that is not found yields null from the indexer, so the ToString
            // call on it would throw.
            _resources.Source = new Uri("/NovaPDFComponent;component/ImageConversionComponent/imageconversionresources.xaml", System.UriKind.Relative);
        }

        #endregion

        #region internal methods

        protected override void InternalInitView()
        {
            // The list is built only on the first call; later calls keep the existing list and its
            // entries.
            if (DitherTypeListView == null)
            {
                DitherTypeListView = new List<NovaUtil.ComboData>();
                // Each entry's number equals its position in the list, and InternalLoadData relies
                // on that. For example, a preset DitherType of 2 picks position 2, which is the
                // entry with Index 2 and the DitherTypeBayer8 label.
                DitherTypeListView.Add(new NovaUtil.ComboData(0, _resources["DitherTypeFloyd"].ToString()));
                DitherTypeListView.Add(new NovaUtil.ComboData(1, _resources["DitherTypeBayer4"].ToString()));
                DitherTypeListView.Add(new NovaUtil.ComboData(2, _resources["DitherTypeBayer8"].ToString()));
                DitherTypeListView.Add(new NovaUtil.ComboData(3, _resources["DitherTypeOrdered6"].ToString()));
                DitherTypeListView.Add(new NovaUtil.ComboData(4, _resources["DitherTypeOrdered8"].ToString()));
                DitherTypeListView.Add(new NovaUtil.ComboData(5, _resources["DitherTypeOrdered16"].ToString()));
            }
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            // The as cast yields null if the current preset is not an ImageConversionPreset, and
            // the next line would then throw. A dither type outside 0 to 5 makes the list indexer
            // throw ArgumentOutOfRangeException.
            var cp = CurrentPreset as ImageConversionPreset;
            DitherTypeHCView = DitherTypeListView[(int)cp.DitherTypeHC];
            ConvertHCView = cp.ConvertHC;
            DitherHCView = cp.DitherHC;
            ConvertTypeHCView = cp.ConvertTypeHC;
            TresholdHCView = cp.TresholdHC;

            DitherTypeIView = DitherTypeListView[(int)cp.DitherTypeI];
            ConvertIView = cp.ConvertI;
            DitherIView = cp.DitherI;
            ConvertTypeIView = cp.ConvertTypeI;
            TresholdIView = cp.TresholdI;

            // The TG group has no dither flag or dither type, only the conversion flag, the type
            // and the threshold.
            ConvertTGView = cp.ConvertTG;
            ConvertTypeTGView = cp.ConvertTypeTG;
            TresholdTGView = cp.TresholdTG;
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            var cp = CurrentPreset as ImageConversionPreset;
            // This reverses the mapping used when loading: the selected entry's Index is cast back
            // to DitherType, so Index 4 becomes DitherType value 4. If no entry was ever selected,
            // reading Index on null throws.
            cp.DitherTypeHC = (DitherType)DitherTypeHCView.Index;
            cp.ConvertHC = ConvertHCView;
            cp.DitherHC = DitherHCView;
            cp.ConvertTypeHC = ConvertTypeHCView;
            cp.TresholdHC = TresholdHCView;

            cp.DitherTypeI = (DitherType)DitherTypeIView.Index;
            cp.ConvertI = ConvertIView;
            cp.DitherI = DitherIView;
            cp.ConvertTypeI = ConvertTypeIView;
            cp.TresholdI = TresholdIView;

            cp.ConvertTG = ConvertTGView;
            cp.ConvertTypeTG = ConvertTypeTGView;
            cp.TresholdTG = TresholdTGView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            // Default() fills in the preset's default values before it is handed back.
            var cp = new ImageConversionPreset();
            cp.Default();
            return cp;
        }

        /// <summary>
        /// Reports the concrete preset class that this component reads and writes.
        /// </summary>
        public override Type GetPresetType()
        {
            return typeof(ImageConversionPreset);
        }

        #endregion

        #region VM properties

        /// <summary>
        /// Every view property below follows the same pattern. Its setter stores the value, raises
        /// NotifyPropertyChanged and then calls OnRefresh with the same property name. It does this
        /// on every assignment, even when the value is unchanged.
        /// </summary>
        bool _convertHCView;
        public bool ConvertHCView
        {
            get { return _convertHCView; }
            set
            {
                _convertHCView = value;
                NotifyPropertyChanged("ConvertHCView");
                OnRefresh("ConvertHCView");
            }
        }

        bool _ditherHCView;
        public bool DitherHCView
        {
            get { return _ditherHCView; }
            set
            {
                _ditherHCView = value;
                NotifyPropertyChanged("DitherHCView");
                OnRefresh("DitherHCView");
            }
        }

        int _convertTypeHCView;
        public int ConvertTypeHCView
        {
            get { return _convertTypeHCView; }
            set
            {
                _convertTypeHCView = value;
                NotifyPropertyChanged("ConvertTypeHCView");
                OnRefresh("ConvertTypeHCView");
            }
        }

        int _tresholdHCView;
        public int TresholdHCView
        {
            get { return _tresholdHCView; }
            set
            {
                _tresholdHCView = value;
                NotifyPropertyChanged("TresholdHCView");
                OnRefresh("TresholdHCView");
            }
        }

        NovaUtil.ComboData _ditherTypeHCView;
        public NovaUtil.ComboData DitherTypeHCView
        {
            get { return _ditherTypeHCView; }
            set
            {
                _ditherTypeHCView = value;
                // The selected index is also published as a string; for example, Index 3 becomes
                // "3". This setter dereferences the value, so assigning null throws.
                PredefinedSelectedValue = _ditherTypeHCView.Index.ToString();
                NotifyPropertyChanged("DitherTypeHCView");
                OnRefresh("DitherTypeHCView");
            }
        }

        List<NovaUtil.ComboData> _ditherTypeListView;
        /// <summary>
        /// This is the shared choice list for both dither type selectors; their selected entries
        /// are items taken from it.
        /// </summary>
        public List<NovaUtil.ComboData> DitherTypeListView
        {
            get { return _ditherTypeListView; }
            set
            {
                _ditherTypeListView = value;
                NotifyPropertyChanged("DitherTypeListView");
                OnRefresh("DitherTypeListView");
            }
        }

        bool _convertIView;
        public bool ConvertIView
        {
            get { return _convertIView; }
            set
            {
                _convertIView = value;
                NotifyPropertyChanged("ConvertIView");
                OnRefresh("ConvertIView");
            }
        }

        bool _ditherIView;
        public bool DitherIView
        {
            get { return _ditherIView; }
            set
            {
                _ditherIView = value;
                NotifyPropertyChanged("DitherIView");
                OnRefresh("DitherIView");
            }
        }

        int _convertTypeIView;
        public int ConvertTypeIView
        {
            get { return _convertTypeIView; }
            set
            {
                _convertTypeIView = value;
                NotifyPropertyChanged("ConvertTypeIView");
                OnRefresh("ConvertTypeIView");
            }
        }

        int _tresholdIView;
        public int TresholdIView
        {
            get { return _tresholdIView; }
            set
            {
                _tresholdIView = value;
                NotifyPropertyChanged("TresholdIView");
                OnRefresh("TresholdIView");
            }
        }

        NovaUtil.ComboData _ditherTypeIView;
        public NovaUtil.ComboData DitherTypeIView
        {
            get { return _ditherTypeIView; }
            set
            {
                _ditherTypeIView = value;
                // This property writes the same PredefinedSelectedValue as DitherTypeHCView, so
                // whichever selector was set last decides its value.
                PredefinedSelectedValue = _ditherTypeIView.Index.ToString();
                NotifyPropertyChanged("DitherTypeIView");
                OnRefresh("DitherTypeIView");
            }
        }

        /// <summary>
        /// The TG group's properties are loaded and stored like the other groups', apart from the
        /// dither settings it lacks.
        /// </summary>
        bool _convertTGView;
        public bool ConvertTGView
        {
            get { return _convertTGView; }
            set
            {
                _convertTGView = value;
                NotifyPropertyChanged("ConvertTGView");
                OnRefresh("ConvertTGView");
            }
        }

        int _convertTypeTGView;
        public int ConvertTypeTGView
        {
            get { return _convertTypeTGView; }
            set
            {
                _convertTypeTGView = value;
                NotifyPropertyChanged("ConvertTypeTGView");
                OnRefresh("ConvertTypeTGView");
            }
        }

        /// <summary>
        /// This threshold is copied as a plain int in both directions; neither this setter nor the
        /// load and store methods check its range.
        /// </summary>
        int _tresholdTGView;
        public int TresholdTGView
        {
            get { return _tresholdTGView; }
            set
            {
                _tresholdTGView = value;
                NotifyPropertyChanged("TresholdTGView");
                OnRefresh("TresholdTGView");
            }
        }

        #endregion
    }
}
