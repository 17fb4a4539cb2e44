/*
 * Backs a settings page for user tags: a list of tag definitions, a policy for removing them, and
 * font, size, style and color criteria for detecting them. UserTagsComponent keeps view-side
 * copies of a UserTagsPreset's values. InternalInitView creates the font list and tag collection,
 * InternalLoadData copies the preset into the view properties, and InternalStoreData copies them
 * back, so the init step has to run before loading. The two atoms pass user actions to the
 * UserTagsComponent held in their DataContext. The converters turn the policy enum into one
 * boolean per radio button, and the tag collection into a has-items flag. The selection setters
 * set StoreEnabled to false while they notify, and the policy radio handler reads that flag.
 */
namespace NovaPDFComponent.UserTagsComponentNamespace
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Markup;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    using CustomControls;

    using WAFramework;
    using NovaPDFUtils.NovaUtil;

    /// <summary>
    /// The remove policy atom.
    /// </summary>
    public partial class RemoveUserTagsPolicyAtom : Atom
    {
        /// <summary>
        /// Loads the atom's markup; the handler below expects the DataContext to be a
        /// UserTagsComponent.
        /// </summary>
        public RemoveUserTagsPolicyAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The remove nothing check_ checked.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void RemoveNothingCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Both the component and the sender are reached through 'as' casts, so the DataContext
            // must be a UserTagsComponent and the sender a RadioButton. The policy is written only
            // while StoreEnabled is false; when it is true the check event is ignored here.
            if (!(this.DataContext as UserTagsComponent).StoreEnabled)
            {
                // The radio button is identified by its Name. A sender whose Name matches none of
                // the three leaves RemovePolicyView unchanged.
                if ((sender as RadioButton).Name == "RemoveNothingRadioButton")
                {
                    (this.DataContext as UserTagsComponent).RemovePolicyView = RemovePolicyType.RemoveNothing;
                }
                else if ((sender as RadioButton).Name == "RemovePagesWithTagsRadioButton")
                {
                    (this.DataContext as UserTagsComponent).RemovePolicyView = RemovePolicyType.RemovePagesWithTags;
                }
                else if ((sender as RadioButton).Name == "RemoveByFontRadioButton")
                {
                    (this.DataContext as UserTagsComponent).RemovePolicyView = RemovePolicyType.RemoveByFont;
                }
            }
        }
        
    }

    /// <summary>
    /// The remove policy converter.
    /// </summary>
    public class RemovePolicyConverter : IValueConverter
    {
        #region IValueConverter

        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true only when the bound policy matches the name in the converter parameter,
            // so several radio buttons can bind to one property, each with its own parameter. For
            // example RemoveByFont with parameter "Font" gives true, and the same value with
            // "Pages" gives false. An unset value or a null or empty parameter gives false.
            if (value != DependencyProperty.UnsetValue && !string.IsNullOrEmpty(parameter as string))
            {
                var rp = parameter as string;
                // The value is unboxed as RemovePolicyType, so the binding source must hold that
                // enum.
                var rpt = (RemovePolicyType)value;

                // kRemoveNothing, kRemovePagesWithTags, kRemoveByFont
                if ((rpt == RemovePolicyType.RemoveNothing && rp == "Nothing")
                    || (rpt == RemovePolicyType.RemovePagesWithTags && rp == "Pages")
                    || (rpt == RemovePolicyType.RemoveByFont && rp == "Font"))
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Maps a checked radio button back to the policy its parameter names: true with
            // "Pages" gives RemovePagesWithTags. A false value, an unset value, an empty parameter
            // or an unknown name all yield RemoveNothing.
            if (value != DependencyProperty.UnsetValue && !string.IsNullOrEmpty(parameter as string))
            {
                var rp = parameter as string;
                // The value is unboxed as bool, so the target must supply a bool.
                var rv = (bool)value;

                // kRemoveNothing, kRemovePagesWithTags, kRemoveByFont
                if (rv && rp == "Nothing")
                {
                    return RemovePolicyType.RemoveNothing;
                }
                if (rv && rp == "Pages")
                {
                    return RemovePolicyType.RemovePagesWithTags;
                }
                if (rv && rp == "Font")
                {
                    return RemovePolicyType.RemoveByFont;
                }
            }
            return RemovePolicyType.RemoveNothing;
        }

        #endregion
    }

    /// <summary>
    /// The user tag data atom.
    /// </summary>
    public partial class UserTagDataAtom : Atom
    {
        public UserTagDataAtom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The text box_ pre view key down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            (this.DataContext as UserTagsComponent).SaveData();
        }
        
    }

    /// <summary>
    /// The user tags component.
    /// </summary>
    public class UserTagsComponent : Component
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UserTagsComponent"/> class.
        /// </summary>
        public UserTagsComponent() : base()
        {
            // Fixed identifier for this component, the same on every instance.
            this.GUID = new Guid("{acb4d7ed-0c99-47de-8930-e15a508dd667}");
        }

        #endregion

        #region Methods

        /// <summary>
        /// The init view.
        /// </summary>
        protected override void InternalInitView()
        {
            // The installed font list is read only on the first call and kept on later calls. The
            // tag collection and selection are reset on every call, to an empty list and index -1.
            if (this.FontListView == null)
            {
                var fr = new FontReader();
                this.FontListView = fr.InstalledFonts;
            }
            this.TagsView = new ObservableCollection<TagDefinition>();
            this.SelectedTagIndexView = -1;
        }

        /// <summary>
        /// The load data.
        /// </summary>
        protected override void InternalLoadData()
        {
            // Base loading runs first, then CurrentPreset is read as a UserTagsPreset. Its values
            // are copied into the view properties, and each tag is wrapped in a new TagDefinition,
            // so the page works on its own instances until InternalStoreData.
            base.InternalLoadData();
            UserTagsPreset preset = this.CurrentPreset as UserTagsPreset;

            // Load Tags data
            if (preset.Tags != null)
            {
                // Any exception from Clear is ignored and the preset's tags are appended anyway.
                // When preset.Tags is null, the current TagsView is left as it is.
                try
                {
                    this.TagsView.Clear();
                }
                catch
                {
                }
                foreach (TagDefinition temp in preset.Tags)
                {
                    this.TagsView.Add(new TagDefinition(temp));
                }
            }
            // The selection is restored after TagsView is filled because GetTagData indexes into
            // it. If the stored index is -1 and tags exist, GetTagData moves the selection to
            // index 0.
            this.SelectedTagIndexView = preset.SelectedTagIndex;
            this.SelectedTagView = this.GetTagData();
            this.RemovePolicyView = preset.RemovePolicy;
            // The detection font is looked up by name among the installed fonts, and the first
            // match wins. If the preset's font is not installed, the Arial entry is used; if Arial
            // is absent too, SelectedDetectionFont becomes null.
            bool found = false;
            foreach (FontData valueType in this.FontListView)
            {
                if (valueType.FontName == preset.FontName)
                {
                    this.SelectedDetectionFont = valueType;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                this.SelectedDetectionFont = this.GetDefaultFont();
            }
                       
            this.DetectFontView = preset.DetectFont;
            this.DetectSizeView = preset.DetectSize;
            this.DetectionSizeView = preset.DetectionSize;
            this.DetectionSizeMarginView = preset.DetectionSizeMargin;
            this.DetectStyleView = preset.DetectStyle;
            this.DetectBoldView = preset.DetectBold;
            this.DetectItalicView = preset.DetectItalic;
            this.DetectColorView = preset.DetectColor;
            this.DetectionColorView = preset.DetectionColor;
        }

        /// <summary>
        /// The store data.
        /// </summary>
        protected override void InternalStoreData()
        {
            // Mirrors InternalLoadData: the view values are written back into CurrentPreset, each
            // tag as a new TagDefinition built from the view's instance. Exceptions from clearing
            // preset.Tags are ignored.
            base.InternalStoreData();
            UserTagsPreset preset = this.CurrentPreset as UserTagsPreset;
            
            // Store Tags data
            if (this.TagsView != null)
            {
                try
                {
                    preset.Tags.Clear();
                }
                catch
                {
                }
                foreach (var valueType in this.TagsView)
                {
                    preset.Tags.Add(new TagDefinition(valueType));
                }
                
            }

            preset.SelectedTagIndex = this.SelectedTagIndexView;
            preset.RemovePolicy = this.RemovePolicyView;
            // Name and type are both read from SelectedDetectionFont, so a font must be selected
            // before storing.
            preset.FontName = this.SelectedDetectionFont.FontName;
            preset.FontType = this.SelectedDetectionFont.FontType;
            preset.DetectFont = this.DetectFontView;
            preset.DetectSize = this.DetectSizeView;
            preset.DetectionSize = this.DetectionSizeView;
            preset.DetectionSizeMargin = this.DetectionSizeMarginView;
            preset.DetectStyle = this.DetectStyleView;
            preset.DetectBold = this.DetectBoldView;
            preset.DetectItalic = this.DetectItalicView;
            preset.DetectColor = this.DetectColorView;
            preset.DetectionColor = this.DetectionColorView;
        }
        
        /// <summary>
        /// The save data.
        /// </summary>
        public void SaveData()
        {
            // Re-raises the TagsView notification without replacing the collection, so bindings on
            // TagsView, such as TagsCountConverter, are evaluated again. UserTagDataAtom calls
            // this on every PreviewKeyDown it handles.
            this.NotifyPropertyChanged("TagsView");
        }

        /// <summary>
        /// The get tag data.
        /// </summary>
        /// <returns>
        /// The NovaPDFComponent.UserTagsComponentNamespace.TagDefinition.
        /// </returns>
        private TagDefinition GetTagData()
        {

            // A non-negative index is used directly. Otherwise the first tag is selected as a side
            // effect: with index -1 and three tags, the index becomes 0 and the first tag is
            // returned. With no tags the result is null and the index is left as it was.
            if (this.SelectedTagIndexView > -1)
            {
                return this.TagsView[this.SelectedTagIndexView];
            }
            if (this.TagsView.Count > 0)
            {
                this.SelectedTagIndexView = 0;
                return this.TagsView[this.SelectedTagIndexView];
            }
            
            return null;
        }

        /// <summary>
        /// The create default preset instance.
        /// </summary>
        /// <returns>
        /// The WAFramework.Preset.
        /// </returns>
        public override Preset CreateDefaultPresetInstance()
        {
            // Builds a preset and fills it through Default before returning it.
            UserTagsPreset newPreset = new UserTagsPreset();
            newPreset.Default();
            return newPreset;
        }
        
        /// <summary>
        /// The get preset type.
        /// </summary>
        /// <returns>
        /// The System.Type.
        /// </returns>
        public override Type GetPresetType()
        {
            // Returns the preset class that this component casts CurrentPreset to.
            return typeof(UserTagsPreset);
        }

        /// <summary>
        /// The get default font.
        /// </summary>
        /// <returns>
        /// The NovaPDFUtils.NovaUtil.FontData.
        /// </returns>
        private FontData GetDefaultFont()
        {
		    // Returns the first installed font named exactly Arial, or null when there is none.
		    FontData result = null;
            foreach (var val in this.FontListView)
            {
                if (val.FontName == "Arial")
                {
                    result = val;
                    break;
                }
            }
            return result;
        }
        
        /// <summary>
        /// The new tag.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="pos">
        /// The pos.
        /// </param>
        public void NewTag(TagDefinition data, int pos)
        {
            TagDefinition td;
            // A null argument creates a default tag. Otherwise a new tag is built from data, so
            // the caller's object itself is not inserted.
            if (data == null)
            {
                td = new TagDefinition();
            }
            else
            {
                td = new TagDefinition(data);
            }

            // pos must lie between 0 and TagsView.Count, or ObservableCollection.Insert throws.
            // The new tag then becomes SelectedTagView.
            this.TagsView.Insert(pos, td);
            this.SelectedTagView = td;
            
            this.NotifyPropertyChanged("TagsView");
        }
        
        /// <summary>
        /// The remove tag.
        /// </summary>
        public void RemoveTag()
        {
            // After removal the selection moves to the previous tag, or to the first one when the
            // removed tag was first. Removing index 2 of 4 selects index 1. If the list is now
            // empty the selection index is reset to -1.
            int pos = this.SelectedTagIndexView;
            // The tag is removed by reference to SelectedTagView. pos is read before the removal,
            // so the new index is worked out from where the tag used to be.
            this.TagsView.Remove(this.SelectedTagView);

            if (this.TagsView.Count > 0)
            {
                if (pos > 0)
                {
                    this.SelectedTagIndexView = pos - 1;
                }
                else
                {
                    this.SelectedTagIndexView = 0;
                }

                this.SelectedTagView = this.TagsView[this.SelectedTagIndexView];
            }
            else
            {
                this.SelectedTagIndexView = -1;
            }

            this.NotifyPropertyChanged("TagsView");
        }

        #endregion
        #region Variables


        /// <summary>
        /// View-side copies of the preset's tag list, selected tag, selected index and removal
        /// policy.
        /// </summary>
        private ObservableCollection<TagDefinition> _tagsView;
        private TagDefinition _selectedTagView;
        private int _selectedTagIndexView;
        private RemovePolicyType _removePolicyView;

        /// <summary>
        /// Installed fonts, and the entry from that list chosen for detection.
        /// </summary>
        private ObservableCollection<FontData> _fontListView;
        private FontData _selectedDetectionFont;

        /// <summary>
        /// Detection criteria: whether to match font, size, style and color, plus the target size,
        /// its margin, bold and italic flags and a color string.
        /// </summary>
        private bool _detectFontView;
        private bool _detectSizeView;
        private double _detectionSizeView;
        private double _detectionSizeMarginView;
        private bool _detectStyleView;
        private bool _detectBoldView;
        private bool _detectItalicView;
        private bool _detectColorView;
        private string _detectionColorView;

        #endregion

        #region Properties

        /// <summary>
        /// Each setter in this region stores the value and raises a change notification under the
        /// property's own name, which bindings pick up.
        /// </summary>
        public ObservableCollection<TagDefinition> TagsView
        {
            get
            {
                return _tagsView;
            }
            set
            {
                _tagsView = value; NotifyPropertyChanged("TagsView");
            }
        }

        /// <summary>
        /// The setter saves StoreEnabled, sets it to false while the change notification runs, then
        /// restores it. Code that runs during the notification therefore sees StoreEnabled as
        /// false.
        /// </summary>
        public TagDefinition SelectedTagView
        {
            get
            {
                return _selectedTagView;
            }
            set
            {
                _selectedTagView = value;
                var storeEnabled = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("SelectedTagView");
                StoreEnabled = storeEnabled;
            }
        }

        /// <summary>
        /// Uses the same StoreEnabled guard as SelectedTagView; -1 means no tag is selected.
        /// </summary>
        public int SelectedTagIndexView
        {
            get
            {
                return _selectedTagIndexView;
            }
            set
            {
                _selectedTagIndexView = value;
                var storeEnabled = StoreEnabled;
                StoreEnabled = false; 
                NotifyPropertyChanged("SelectedTagIndexView");
                StoreEnabled = storeEnabled;
            }
        }

        public RemovePolicyType RemovePolicyView
        {
            get
            {
                return _removePolicyView;
            }
            set
            {
                _removePolicyView = value; 
                NotifyPropertyChanged("RemovePolicyView");
            }
        }

        public ObservableCollection<FontData> FontListView
        { 
            get { return _fontListView; } 
            set { _fontListView = value; NotifyPropertyChanged("FontListView"); }
        }

        /// <summary>
        /// Besides the change notification, a font change also calls OnRefresh with the property
        /// name.
        /// </summary>
        public FontData SelectedDetectionFont
        {
            get { return _selectedDetectionFont; }
            set { _selectedDetectionFont = value; NotifyPropertyChanged("SelectedDetectionFont"); OnRefresh("SelectedDetectionFont");  }
        }

        public bool DetectFontView
        {
            get { return _detectFontView; }
            set { _detectFontView = value; NotifyPropertyChanged("DetectFontView"); }
        }

        public bool DetectSizeView
        {
            get { return _detectSizeView; }
            set { _detectSizeView = value; NotifyPropertyChanged("DetectSizeView"); }
        }

        public double DetectionSizeView
        {
            get { return _detectionSizeView; }
            set { _detectionSizeView = value; NotifyPropertyChanged("DetectionSizeView"); }
        }

        public double DetectionSizeMarginView
        {
            get { return _detectionSizeMarginView; }
            set { _detectionSizeMarginView = value; NotifyPropertyChanged("DetectionSizeMarginView"); }
        }

        public bool DetectStyleView
        {
            get { return _detectStyleView; }
            set { _detectStyleView = value; NotifyPropertyChanged("DetectStyleView"); }
        }

        public bool DetectBoldView
        {
            get { return _detectBoldView; }
            set { _detectBoldView = value; NotifyPropertyChanged("DetectBoldView"); }
        }

        public bool DetectItalicView
        {
            get { return _detectItalicView; }
            set { _detectItalicView = value; NotifyPropertyChanged("DetectItalicView"); }
        }

        public bool DetectColorView
        {
            get { return _detectColorView; }
            set { _detectColorView = value; NotifyPropertyChanged("DetectColorView"); }
        }

        public string DetectionColorView
        {
            get { return _detectionColorView; }
            set { _detectionColorView = value; NotifyPropertyChanged("DetectionColorView"); }
        }

        #endregion
    }

    /// <summary>
    /// Yields true only for a non-null ObservableCollection&lt;TagDefinition&gt; with at least one
    /// item. A collection of another type gives false. SaveData, NewTag and RemoveTag re-raise
    /// TagsView, so this converter runs again after the list changes.
    /// </summary>
    public class TagsCountConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue) 
            {
                var rvc = value as ObservableCollection<TagDefinition>;

                if (rvc != null && rvc.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns a fresh object for any input.
            return new object();
        }
        #endregion
    }
}
