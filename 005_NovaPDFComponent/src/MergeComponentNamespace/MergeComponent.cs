/*
 * Keeps the merge settings that the page's atoms bind and moves them to and from the current
 * MergePreset. InternalInitView loads the location list, and InternalLoadData then indexes that
 * list with the preset's location, so the view must be initialised before data is loaded. The two
 * passwords are decrypted into the views on load and encrypted again with NovaCryptUtil on store,
 * so the views hold plain text while the preset holds the encrypted form.
 */
using System;
using System.Collections.Generic;
using CryptUtil;
using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace NovaPDFComponent.MergeComponentNamespace
{
    /// <summary>Page of the merge settings (MergePreset); the atoms use its global values and macro menus.</summary>
    public class MergeComponent : Component
    {
        private bool _mergeWithExistingFile;
        private string _mergeFile;
        private MergeType _mergeType;
        private int _insertPage;
        private string _pdfPassword;
        private string _username;
        private string _password;
        private ComboData _location;
        private List<ComboData> _locationList;

        public MergeComponent()
        {
            // Must equal the GUID set in MergePreset.
            GUID = new Guid("{AB23FE26-022B-486B-97D4-2910D0ED97D3}");
        }

        // Merging with the existing PDF and with another file are two radio buttons over one value.
        public bool MergeWithExistingFileView { get { return _mergeWithExistingFile; } set { _mergeWithExistingFile = value; NotifyPropertyChanged("MergeWithExistingFileView", "MergeWithAnotherFileView"); OnRefresh("MergeWithExistingFileView"); } }
        /// <summary>
        /// The inverse of MergeWithExistingFileView, with no field of its own. Setting it goes
        /// through that setter, which notifies both names.
        /// </summary>
        public bool MergeWithAnotherFileView { get { return !_mergeWithExistingFile; } set { MergeWithExistingFileView = !value; } }
        /// <summary>
        /// Also notifies MergeFilePreviewView, since the preview is computed from this file name.
        /// </summary>
        public string MergeFileView { get { return _mergeFile; } set { _mergeFile = value; NotifyPropertyChanged("MergeFileView", "MergeFilePreviewView"); OnRefresh("MergeFileView"); } }
        /// <summary>The other file's name with its macros replaced, as an example.</summary>
        public string MergeFilePreviewView { get { return new MacroPreviewConverter().Convert(new object[] { MergeFileView, GlobalValues }, null, null, null).ToString(); } }
        /// <summary>Where the other file is added: the radio buttons bind it through MergeTypeConverter.</summary>
        public MergeType MergeTypeView { get { return _mergeType; } set { _mergeType = value; NotifyPropertyChanged("MergeTypeView"); OnRefresh("MergeTypeView"); } }
        public int InsertPageView { get { return _insertPage; } set { _insertPage = value; NotifyPropertyChanged("InsertPageView"); OnRefresh("InsertPageView"); } }
        public string PDFPasswordView { get { return _pdfPassword; } set { _pdfPassword = value; NotifyPropertyChanged("PDFPasswordView"); OnRefresh("PDFPasswordView"); } }
        public string UsernameView { get { return _username; } set { _username = value; NotifyPropertyChanged("UsernameView"); OnRefresh("UsernameView"); } }
        public string PasswordView { get { return _password; } set { _password = value; NotifyPropertyChanged("PasswordView"); OnRefresh("PasswordView"); } }
        public ComboData LocationView { get { return _location; } set { _location = value; NotifyPropertyChanged("LocationView"); OnRefresh("LocationView"); } }
        /// <summary>
        /// Unlike the other views, there is no OnRefresh here: the list is not stored in the preset
        /// by InternalStoreData.
        /// </summary>
        public List<ComboData> LocationListView { get { return _locationList; } set { _locationList = value; NotifyPropertyChanged("LocationListView"); } }

        protected override void InternalInitView()
        {
            // Filled from LocationManager here, because InternalLoadData picks the location by its
            // position in this list.
            LocationListView = LocationManager.GetLocations();
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            MergePreset p = CurrentPreset as MergePreset;
            // Loading goes through the setters, so each field raises its change and OnRefresh.
            // This one also notifies the other-file radio button.
            MergeWithExistingFileView = p.MergeWithExistingFile;
            MergeFileView = p.MergeFile;
            MergeTypeView = p.MergeType;
            InsertPageView = p.InsertPage;
            PDFPasswordView = NovaCryptUtil.DecryptString(p.PDFPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            UsernameView = p.Username;
            PasswordView = NovaCryptUtil.DecryptString(p.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            // The enum value is the list index: a LocationType with value 2 selects
            // LocationListView[2], so the list order must follow LocationType.
            LocationView = LocationListView[(int)p.Location];
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            MergePreset p = CurrentPreset as MergePreset;
            p.MergeWithExistingFile = MergeWithExistingFileView;
            p.MergeFile = MergeFileView;
            p.MergeType = MergeTypeView;
            p.InsertPage = InsertPageView;
            p.PDFPassword = NovaCryptUtil.EncryptString(PDFPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            p.Username = UsernameView;
            p.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            // The reverse mapping casts the selected entry's Index back to LocationType.
            p.Location = (LocationType)LocationView.Index;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            // Default() fills the new preset before it is returned.
            MergePreset preset = new MergePreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(MergePreset);
        }
    }
}
