/*
 * Shows and stores a PDF security preset: an encryption level, user and owner passwords, and a set
 * of permission flags. SecurityComponent builds the encryption-level choices from two feature
 * flags in InternalInitView. InternalLoadData maps the preset's EncryptionLevel onto that list and
 * decrypts the passwords into view properties, and InternalStoreData writes everything back,
 * encrypting the passwords again. Each view property raises both NotifyPropertyChanged and
 * OnRefresh. SecurityPreset is the stored form with plain properties, and
 * HighLevelEnabledConverter turns the selected level into a bool for bindings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WAFramework;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using System.Globalization;
using CryptUtil;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    /// <summary>
    /// The GUID set here also appears in SecurityPreset's constructors, which is what pairs the
    /// preset with this component.
    /// </summary>
    public class SecurityComponent : Component
    {
        private ResourceDictionary _resources;

        /// <summary>
        /// Both flags are false after construction. They must be set before InternalInitView builds
        /// the level list, because the list is built only once.
        /// </summary>
        public bool HasAESFeature;
        public bool Has40And128BitFeature;

        public SecurityComponent()
        {
            GUID = new Guid("{A517BBBB-65B2-48c2-BD56-D98B619AF04D}");
            _resources = new System.Windows.ResourceDictionary() { Source = new Uri("/NovaPDFComponent;component/SecurityComponent/securityresources.xaml", UriKind.Relative) };

            HasAESFeature = false;
            Has40And128BitFeature = false;
        }

        /// <summary>
        /// Builds the list only when it is still null, so later changes to the feature flags do not
        /// rebuild it. Each entry's Index matches the integer value cast to EncryptionLevel in
        /// InternalStoreData. With neither flag set, the list stays empty.
        /// </summary>
        protected override void InternalInitView()
        {
            if (EncryptionLevelListView == null)
            {
                EncryptionLevelListView = new List<ComboData>();

                if (Has40And128BitFeature)
                {
                    EncryptionLevelListView.Add(new ComboData(0, _resources["EncryptionLevelLowLevel"].ToString()));
                    EncryptionLevelListView.Add(new ComboData(1, _resources["EncryptionLevelHighLevel"].ToString()));
                }

                if (HasAESFeature)
                {
                    EncryptionLevelListView.Add(new ComboData(2, _resources["EncryptionLevelAES128"].ToString()));
                    EncryptionLevelListView.Add(new ComboData(3, _resources["EncryptionLevelAES256"].ToString()));
                }
            }
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            SecurityPreset s = CurrentPreset as SecurityPreset;

            // With an empty list, the level selection is left unchanged.
            if (EncryptionLevelListView.Count > 0)
            {
                // Maps the stored level to a list position. If the level is AES but AES is off, it
                // falls back to position 1, the high level. If it is a 40/128-bit level but those
                // are off, it falls back to position 0, the first AES entry. With 40/128 on,
                // positions 0–3 equal the enum values. With only AES on, the list holds two
                // entries, so the value minus 2 is used: the level with integer value 3 maps to
                // position 1.
                if (!HasAESFeature && (s.SelectedEncryptionLevel == EncryptionLevel.AES128 || s.SelectedEncryptionLevel == EncryptionLevel.AES256))
                {
                    SelectedEncryptionLevelView = EncryptionLevelListView[1];
                }
                else if (!Has40And128BitFeature && (s.SelectedEncryptionLevel == EncryptionLevel.LowLevel || s.SelectedEncryptionLevel == EncryptionLevel.HighLevel))
                {
                    SelectedEncryptionLevelView = EncryptionLevelListView[0];
                }
                else if (Has40And128BitFeature)
                    SelectedEncryptionLevelView = EncryptionLevelListView[(int)s.SelectedEncryptionLevel];
                else
                    SelectedEncryptionLevelView = EncryptionLevelListView[(int)s.SelectedEncryptionLevel - 2];
            }

            // The preset keeps passwords in encrypted form. They are decrypted with the fixed key
            // from NovaCryptUtil into the view fields, and InternalStoreData encrypts them with
            // the same key.
            UserPasswordView = NovaCryptUtil.DecryptString(s.UserPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            OwnerPasswordView = NovaCryptUtil.DecryptString(s.OwnerPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

            // Each permission flag is copied one to one. InternalStoreData writes the same eleven
            // flags back in the same order.
            PrintDocumentView = s.PrintDocument;
            ModifyDocumentView = s.ModifyDocument;
            ExtractTextView = s.ExtractText;
            ModifyAnnotationsView = s.ModifyAnnotations;
            PrintHighResolutionView = s.PrintHighResolution;
            AssembleDocumentView = s.AssembleDocument;
            AdvancedExtractView = s.AdvancedExtract;
            AdvancedFillView = s.AdvancedFill;
            EncryptXMPMetadataView = s.EncryptXMPMetadata;
            AllowChangingOwnerPasswordView = s.AllowChangingOwnerPassword;
            AllowChangingUserPasswordView = s.AllowChangingUserPassword;

        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            SecurityPreset s = CurrentPreset as SecurityPreset;

            // If nothing is selected, the preset keeps its previous level. Otherwise the combo
            // Index is cast straight to EncryptionLevel.
            if (SelectedEncryptionLevelView != null)
                s.SelectedEncryptionLevel = (EncryptionLevel)SelectedEncryptionLevelView.Index;
            // Both passwords are encrypted again on every store, whether or not they changed.
            s.UserPassword = NovaCryptUtil.EncryptString(UserPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            s.OwnerPassword = NovaCryptUtil.EncryptString(OwnerPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

            s.PrintDocument = PrintDocumentView;
            s.ModifyDocument = ModifyDocumentView;
            s.ExtractText = ExtractTextView;
            s.ModifyAnnotations = ModifyAnnotationsView;
            s.PrintHighResolution = PrintHighResolutionView;
            s.AssembleDocument = AssembleDocumentView;
            s.AdvancedExtract = AdvancedExtractView;
            s.AdvancedFill = AdvancedFillView;
            s.EncryptXMPMetadata = EncryptXMPMetadataView;
            s.AllowChangingOwnerPassword = AllowChangingOwnerPasswordView;
            s.AllowChangingUserPassword = AllowChangingUserPasswordView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            SecurityPreset s = new SecurityPreset();
            s.Default();
            return s;
        }

        public override Type GetPresetType()
        {
            return typeof(SecurityPreset);
        }

        #region Properties

        /// <summary>
        /// Setting the list raises NotifyPropertyChanged and OnRefresh, as the other view
        /// properties here do.
        /// </summary>
        public List<ComboData> EncryptionLevelListView
        {
            get { return _encryptionLevelListView; }
            set
            {
                _encryptionLevelListView = value;
                NotifyPropertyChanged("EncryptionLevelListView");
                OnRefresh("EncryptionLevelListView");
            }
        }
        
        /// <summary>
        /// The setter reads value.Index, so the value must not be null. PredefinedSelectedValue
        /// holds the chosen level number as text, for example "3" for the second AES entry.
        /// </summary>
        public ComboData SelectedEncryptionLevelView
        {
            get { return _selectedEncryptionLevelView; }
            set
            {
                _selectedEncryptionLevelView = value;
                 PredefinedSelectedValue = _selectedEncryptionLevelView.Index.ToString();
            
                NotifyPropertyChanged("SelectedEncryptionLevelView");
                OnRefresh("SelectedEncryptionLevelView");
            }
        }


        /// <summary>
        /// The password properties hold plain text while the view is open. Encryption happens only
        /// in InternalStoreData.
        /// </summary>
        public string UserPasswordView
        {
            get { return _userPasswordView; }
            set
            {
                _userPasswordView = value;
                NotifyPropertyChanged("UserPasswordView");
                OnRefresh("UserPasswordView");
            }
        }

        public string OwnerPasswordView
        {
            get { return _ownerPasswordView; }
            set
            {
                _ownerPasswordView = value;
                NotifyPropertyChanged("OwnerPasswordView");
                OnRefresh("OwnerPasswordView");
            }
        }

        /// <summary>
        /// The permission view properties below all follow one pattern: store the value, raise
        /// NotifyPropertyChanged, then OnRefresh with the same name.
        /// </summary>
        public bool PrintDocumentView
        {
            get { return _printDocumentView; }
            set
            {
                _printDocumentView = value;
                NotifyPropertyChanged("PrintDocumentView");
                OnRefresh("PrintDocumentView");
            }
        }

        public bool ModifyDocumentView
        {
            get { return _modifyDocumentView; }
            set
            {
                _modifyDocumentView = value;
                NotifyPropertyChanged("ModifyDocumentView");
                OnRefresh("ModifyDocumentView");
            }
        }
        public bool ExtractTextView
        {
            get { return _extractTextView; }
            set
            {
                _extractTextView = value;
                NotifyPropertyChanged("ExtractTextView");
                OnRefresh("ExtractTextView");
            }
        }
        public bool ModifyAnnotationsView
        {
            get { return _modifyAnnotationsView; }
            set
            {
                _modifyAnnotationsView = value;
                NotifyPropertyChanged("ModifyAnnotationsView");
                OnRefresh("ModifyAnnotationsView");
            }
        }
        public bool PrintHighResolutionView
        {
            get { return _printHighResolutionView; }
            set
            {
                _printHighResolutionView = value;
                NotifyPropertyChanged("PrintHighResolutionView");
                OnRefresh("PrintHighResolutionView");
            }
        }
        public bool AssembleDocumentView
        {
            get { return _assembleDocumentView; }
            set
            {
                _assembleDocumentView = value;
                NotifyPropertyChanged("AssembleDocumentView");
                OnRefresh("AssembleDocumentView");
            }
        }
        public bool AdvancedExtractView
        {
            get { return _advancedExtractView; }
            set
            {
                _advancedExtractView = value;
                NotifyPropertyChanged("AdvancedExtractView");
                OnRefresh("AdvancedExtractView");
            }
        }
        public bool AdvancedFillView
        {
            get { return _advancedFillView; }
            set
            {
                _advancedFillView = value;
                NotifyPropertyChanged("AdvancedFillView");
                OnRefresh("AdvancedFillView");
            }
        }

        public bool EncryptXMPMetadataView
        {
            get { return _encryptXMPMetadataView; }
            set
            {
                _encryptXMPMetadataView = value;
                NotifyPropertyChanged("EncryptXMPMetadataView");
                OnRefresh("EncryptXMPMetadataView");
            }
        }

        public bool AllowChangingOwnerPasswordView
        {
            get { return _allowChangingOwnerPasswordView; }
            set
            {
                _allowChangingOwnerPasswordView = value;
                NotifyPropertyChanged("AllowChangingOwnerPasswordView");
                OnRefresh("AllowChangingOwnerPasswordView");
            }
        }

        public bool AllowChangingUserPasswordView
        {
            get { return _allowChangingUserPasswordView; }
            set
            {
                _allowChangingUserPasswordView = value;
                NotifyPropertyChanged("AllowChangingUserPasswordView");
                OnRefresh("AllowChangingUserPasswordView");
            }
        }

        #endregion

        #region DacVars
        //view
        List<ComboData> _encryptionLevelListView;
        /// <summary>
        /// Backing fields for the view properties above. They are filled by InternalLoadData and
        /// read by InternalStoreData.
        /// </summary>
        ComboData _selectedEncryptionLevelView;
        private string _userPasswordView;
        private string _ownerPasswordView;
        private bool _printDocumentView;
        private bool _modifyDocumentView;
        private bool _extractTextView;
        private bool _modifyAnnotationsView;
        private bool _printHighResolutionView;
        private bool _assembleDocumentView;
        private bool _advancedExtractView;
        private bool _advancedFillView;
        private bool _encryptXMPMetadataView;
        private bool _allowChangingOwnerPasswordView;
        private bool _allowChangingUserPasswordView;

        #endregion
    }

    /// <summary>
    /// Returns false for null or for the entry with Index 0, and true for any other ComboData. A
    /// non-null value that is not a ComboData throws InvalidCastException.
    /// </summary>
    public class HighLevelEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (((ComboData)value).Index == 0) return false;
                else return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Passes the value back unchanged, with no mapping from bool back to ComboData.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Stored form of the security settings. Its properties are plain fields with no change
    /// notification, unlike the view properties in SecurityComponent.
    /// </summary>
    [Serializable]
    public class SecurityPreset : Preset
    {
        private EncryptionLevel _selectedEncryptionLevel;
        //passwords are stored encrypted
        private string _userPassword;
        private string _ownerPassword;

        private bool _printDocument;
        private bool _modifyDocument;
        private bool _extractText;
        private bool _modifyAnnotations;
        private bool _printHighResolution;
        private bool _assembleDocument;
        private bool _advancedExtract;
        private bool _advancedFill;
        private bool _encryptXMPMetadata;
        private bool _allowChangingOwnerPassword;
        private bool _allowChangingUserPassword;


        public SecurityPreset()
        {
            // Marks the preset as belonging to SecurityComponent by using the same GUID.
            Component = new Guid("{A517BBBB-65B2-48c2-BD56-D98B619AF04D}");
        }

        public SecurityPreset(Preset fromPreset) : base(fromPreset)
        {
            Component = new Guid("{A517BBBB-65B2-48c2-BD56-D98B619AF04D}");
            // Expects fromPreset to be a SecurityPreset. Otherwise p is null and the first
            // property read throws NullReferenceException. The passwords are copied as stored,
            // still encrypted.
            SecurityPreset p = fromPreset as SecurityPreset;

            SelectedEncryptionLevel = p.SelectedEncryptionLevel;
            UserPassword = p.UserPassword;
            OwnerPassword = p.OwnerPassword;

            PrintDocument = p.PrintDocument;
            ModifyDocument = p.ModifyDocument;
            ExtractText = p.ExtractText;
            ModifyAnnotations = p.ModifyAnnotations;
            PrintHighResolution = p.PrintHighResolution;
            AssembleDocument = p.AssembleDocument;
            AdvancedExtract = p.AdvancedExtract;
            AdvancedFill = p.AdvancedFill;
            EncryptXMPMetadata = p.EncryptXMPMetadata;
            AllowChangingOwnerPassword = p.AllowChangingOwnerPassword;
            AllowChangingUserPassword = p.AllowChangingUserPassword;
        }

        /// <summary>
        /// The defaults are AES256, empty passwords, every document permission off, and XMP
        /// metadata encryption and both password-change options on. The empty passwords are stored
        /// as they are, not passed through EncryptString.
        /// </summary>
        public override void Default()
        {
            SelectedEncryptionLevel = EncryptionLevel.AES256;
            UserPassword = "";
            OwnerPassword = "";

            PrintDocument = false;
            ModifyDocument = false;
            ExtractText = false;
            ModifyAnnotations = false;
            PrintHighResolution = false;
            AssembleDocument = false;
            AdvancedExtract = false;
            AdvancedFill = false;
            EncryptXMPMetadata = true;
            AllowChangingOwnerPassword = true;
            AllowChangingUserPassword = true;
        }

        #region Properties

        public EncryptionLevel SelectedEncryptionLevel
        {
            get
            {
                return _selectedEncryptionLevel;
            }
            set
            {
                _selectedEncryptionLevel = value;
            }
        }
        public string UserPassword
        {
            get
            {
                return _userPassword;
            }
            set
            {
                _userPassword = value;
            }
        }
        public string OwnerPassword
        {
            get
            {
                return _ownerPassword;
            }
            set
            {
                _ownerPassword = value;
            }
        }

        public bool PrintDocument
        {
            get
            {
                return _printDocument;
            }
            set
            {
                _printDocument = value;
            }
        }
        public bool ModifyDocument
        {
            get
            {
                return _modifyDocument;
            }
            set
            {
                _modifyDocument = value;
            }
        }
        public bool ExtractText
        {
            get
            {
                return _extractText;
            }
            set
            {
                _extractText = value;
            }
        }

        public bool ModifyAnnotations
        {
            get
            {
                return _modifyAnnotations;
            }
            set
            {
                _modifyAnnotations = value;
            }
        }
        public bool PrintHighResolution
        {
            get
            {
                return _printHighResolution;
            }
            set
            {
                _printHighResolution = value;
            }
        }
        public bool AssembleDocument
        {
            get
            {
                return _assembleDocument;
            }
            set
            {
                _assembleDocument = value;
            }
        }


        public bool AdvancedExtract
        {
            get
            {
                return _advancedExtract;
            }
            set
            {
                _advancedExtract = value;
            }
        }

        public bool AdvancedFill
        {
            get
            {
                return _advancedFill;
            }
            set
            {
                _advancedFill = value;
            }
        }

        public bool EncryptXMPMetadata
        {
            get { return _encryptXMPMetadata; }
            set { _encryptXMPMetadata = value; }
        }

        public bool AllowChangingOwnerPassword
        {
            get { return _allowChangingOwnerPassword; }
            set { _allowChangingOwnerPassword = value; }
        }

        public bool AllowChangingUserPassword
        {
            get { return _allowChangingUserPassword; }
            set { _allowChangingUserPassword = value; }
        }

        #endregion
    }
}
