/*
 * Connects a profile settings view to a NovaProfilePreset. The component keeps one backing field
 * per on-screen setting and exposes each through a property that raises NotifyPropertyChanged when
 * it is set. InternalInitView builds the PDF version choices from XAML resources loaded in the
 * constructor. InternalLoadData copies the current preset into the view properties and decrypts
 * the two passwords, and InternalStoreData copies them back and encrypts the passwords. The
 * version list must exist before loading, because the preset's version is looked up in it by
 * position. ValidatePDFVersion ties the RGB flag to version 1.4: after a Yes/No prompt it either
 * moves the version to 1.4 or clears the flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using CryptUtil;
using CustomControls;using WAFramework;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.NovaProfileComponentNamespace
{
    /// <summary>
    /// Overrides the base Component hooks for view setup, load, store and preset creation. The
    /// edited values live in the View properties below, and the preset itself is only read or
    /// written inside InternalLoadData and InternalStoreData.
    /// </summary>
    public class NovaProfileComponent : WAFramework.Component
    {
        //For Resources in XAML
        private ResourceDictionary _resources;

        #region I18N
        /// <summary>
        /// Path to file to which to save on disk
        /// </summary>
        private string _compiledSaveFileView;
        /// <summary>
        /// Directory to which to save on disk
        /// </summary>
        private string _compiledSaveDirectoryView;
        /// <summary>
        /// Username for Save Folder Authentication
        /// </summary>
        private string _saveFolderUsernameView;
        /// <summary>
        /// Password for Save Folder Authentication
        /// </summary>
        private string _saveFolderPasswordView;

        /// <summary>
        /// Toggle Append to an existing PDF file
        /// </summary>
        private bool _appendExistingPDFView;

        /// <summary>
        /// Toggle Insert Before
        /// </summary>
        private bool _insertExistingPDFView;

        /// <summary>
        /// The password for appending to and inserting before a PDF with password protection
        /// </summary>
        private string _existingPDFPasswordView;

        /// <summary>
        /// Version of the output PDF
        /// </summary>
        private ComboData _pdfVersionView;

        /// <summary>
        /// Dictionary of PDF version options for the UI
        /// </summary>
        private List<ComboData> _pdfVersionListView;

        /// <summary>
        /// Toggle color mode between RGB and CMYK
        /// </summary>
        private bool _pdfARGBView;

        /// <summary>
        /// Backing value for PDFABView, holding the int form of the preset's PDFAVersion enum; it
        /// is cast from the enum on load and back to it on store.
        /// </summary>
        private int _pdfAB;
        
        /// <summary>
        /// Toggle Linearize PDF option
        /// </summary>
        private bool _pdfLinearView;

        /// <summary>
        /// Show in the Select profiles dialog label
        /// </summary>
        private bool _showInSelectProfilesDialogView;

        /// <summary>
        /// Toggle hyperlink and url detection
        /// </summary>
        private bool _enableLinksDetectionView;

        /// <summary>
        /// Toggle whether to store Document information for the converted PDF file
        /// </summary>
        private bool _enableDocumentInfoView;

        /// <summary>
        /// Toggle Viewer options in the converted PDF file
        /// </summary>
        private bool _enableViewerOptionsView;

        /// <summary>
        /// Toggle compression of JPEG, EMF and PostScript  elements 
        /// </summary>
        private bool _enableContentCompressionView;

        /// <summary>
        /// Enable Conversion of TIFF images to JPEG
        /// </summary>
        private bool _enableImageConversionView;

        /// <summary>
        ///  Enable Image Downsampling
        /// </summary>
        private bool _enableImageDownsamplingView;

        /// <summary>
        /// Enable Document Bookmarks
        /// </summary>
        private bool _enableBookmarksView;

        /// <summary>
        /// Enable Document Security
        /// </summary>
        private bool _enableSecurityView;

        /// <summary>
        /// Shows if the user can edit security settings
        /// </summary>
        private bool _showSecurityDlgView;

        /// <summary>
        /// Shows if the user can edit document info settings
        /// </summary>
        private bool _showDocumentInfoDlgView;

        /// <summary>
        /// Add XMP Metadata to the converted PDF file
        /// </summary>
        private bool _addXMPMetadataView;

        /// <summary>
        /// Toggle the merge settings option
        /// </summary>
        private bool _enableMergeView;

        /// <summary>
        /// Toggle whether or not to show the merge settings dialog
        /// </summary>
        private bool _showMergeDlgView;

        /// <summary>
        /// Enable Custom Properties option
        /// </summary>
        private bool _addCustomPropertiesView;

        /// <summary>
        /// Enable Save rules option
        /// </summary>
        private bool _addSaveRulesView;


        /// <summary>
        /// Enable User Tags
        /// </summary>
        private bool _addUserTagsView;
        /// <summary>
        /// Backing field for EnableSendEmailsView, copied to and from preset.EnableSendEmails like
        /// the other flags.
        /// </summary>
        private bool _enableSendEmailsView;
        #endregion

        /// <summary>
        /// Sets the fixed GUID and loads the resource dictionary without touching any preset or
        /// view data. The view properties therefore keep their defaults (null strings, false flags,
        /// a null version list) until InternalInitView and InternalLoadData run.
        /// </summary>
        public NovaProfileComponent()
        {
            //Setting the profile GUID - please do not modify this value - this can have uneplanned results
            GUID = new Guid("{24a7772a-b55e-4fac-8de2-9811da6d927c}");

            _resources = new ResourceDictionary();
            // Assigning Source loads the XAML dictionary from the NovaPDFComponent assembly
            // through a relative pack URI. If the resource path or the assembly name changes, this
            // assignment throws while the component is being constructed.
            _resources.Source = new Uri("/NovaPDFComponent;component/NovaProfileComponent/profileresources.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Initialize data to display in predefined selection box
        /// </summary>
        protected override void InternalInitView()
        {
            // Because of the null check the list is built only once, so later calls keep the same
            // ComboData instances that PDFVersionView may already point to.
            if (PDFVersionListView == null)
            {
                PDFVersionListView = new List<ComboData>();
                // InternalLoadData picks an entry by list position using the numeric value of
                // preset.PDFVersion, so each entry's position must equal its enum value.
                // Reordering or inserting entries here shifts which version is shown: an enum
                // value of 2 selects the third entry added, which is only correct if that entry's
                // Index is also 2.
                PDFVersionListView.Add(new ComboData((int)PDFVersionListIndex.VERSION1_3, _resources["v1_3"].ToString()));
                PDFVersionListView.Add(new ComboData((int)PDFVersionListIndex.VERSION1_4, _resources["v1_4"].ToString()));
                PDFVersionListView.Add(new ComboData((int)PDFVersionListIndex.VERSION1_5, _resources["v1_5"].ToString()));
                PDFVersionListView.Add(new ComboData((int)PDFVersionListIndex.VERSION1_6, _resources["v1_6"].ToString()));
                PDFVersionListView.Add(new ComboData((int)PDFVersionListIndex.VERSION1_7, _resources["v1_7"].ToString()));
            }
        }

        /// <summary>
        /// Initializing view with preset data
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            // Assumes CurrentPreset is a NovaProfilePreset. Any other type makes the cast give
            // null, and the first property read below then throws NullReferenceException.
            NovaProfilePreset preset = CurrentPreset as NovaProfilePreset;

            // Strings are copied as they are; only the two password fields are transformed on the
            // way in.
            CompiledSaveFileView = preset.CompiledSaveFile;
            CompiledSaveDirectoryView = preset.CompiledSaveDirectory;
            SaveFolderUsernameView = preset.SaveFolderUsername;
            // Both passwords are kept encrypted in the preset and are decrypted here with the same
            // key constant that InternalStoreData uses to encrypt them, so the view holds plain
            // text between load and store.
            SaveFolderPasswordView = NovaCryptUtil.DecryptString(preset.SaveFolderPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            AppendExistingPDFView = preset.AppendExistingPDF;
            InsertExistingPDFView = preset.InsertExistingPDF;
            ExistingPDFPasswordView = NovaCryptUtil.DecryptString(preset.ExistingPDFPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

            // Needs PDFVersionListView to have been filled by InternalInitView. A null list throws
            // here, and so does an enum value outside 0..4, with ArgumentOutOfRangeException.
            // Assigning PDFVersionView also updates PredefinedSelectedValue and calls OnRefresh.
            PDFVersionView = PDFVersionListView[(int)preset.PDFVersion];
            PDFARGBView = preset.PDFARGB;
            PDFABView = (int)preset.PDFAVersion;
            PDFLinearView = preset.PDFLinear;
            ShowInSelectProfilesDialogView = preset.ShowInSelectProfilesDialog;
            EnableLinksDetectionView = preset.EnableLinksDetection;
            EnableDocumentInfoView = preset.EnableDocumentInfo;
            EnableViewerOptionsView = preset.EnableViewerOptions;
            EnableContentCompressionView = preset.EnableContentCompression;
            EnableImageConversionView = preset.EnableImageConversion;
            EnableImageDownsamplingView = preset.EnableImageDownsampling;
            EnableBookmarksView = preset.EnableBookmarks;
            EnableSecurityView = preset.EnableSecurity;
            ShowDocumentInfoDlgView = preset.ShowDocumentInfoDlg;
            ShowSecurityDlgView = preset.ShowSecurityDlg;
            AddXMPMetadataView = preset.AddXMPMetadata;
            EnableMergeView = preset.EnableMerge;
            ShowMergeDlgView = preset.ShowMergeDlg;
            AddCustomPropertiesView = preset.AddCustomProperties;
            AddSaveRulesView = preset.AddSaveRules;
            AddUserTagsView = preset.AddUserTags;
            EnableSendEmailsView = preset.EnableSendEmails;
        }

        /// <summary>
        /// Mirrors InternalLoadData: after the base store runs, it writes back each of the preset
        /// fields that InternalLoadData reads, under the same cast assumption on CurrentPreset.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            NovaProfilePreset preset = CurrentPreset as NovaProfilePreset;

            preset.CompiledSaveFile = CompiledSaveFileView;
            preset.CompiledSaveDirectory = CompiledSaveDirectoryView;
            preset.SaveFolderUsername = SaveFolderUsernameView;
            // Passwords are encrypted before they are assigned, so this method never hands the
            // plain text from the view to the preset.
            preset.SaveFolderPassword = NovaCryptUtil.EncryptString(SaveFolderPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.AppendExistingPDF = AppendExistingPDFView;
            preset.InsertExistingPDF = InsertExistingPDFView;
            preset.ExistingPDFPassword = NovaCryptUtil.EncryptString(ExistingPDFPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.PDFARGB = PDFARGBView;
            preset.PDFAVersion = (PDFAVersion)PDFABView;
            preset.PDFLinear = PDFLinearView;
            preset.ShowInSelectProfilesDialog = ShowInSelectProfilesDialogView;
            // The version is stored from the selected entry's Index, while loading looks it up by
            // list position. A load/store round trip therefore returns the same value only while
            // each entry's Index equals its position. PDFVersionView must be non-null at this
            // point.
            preset.PDFVersion = (PDFVersionListIndex)PDFVersionView.Index;
            preset.EnableLinksDetection = EnableLinksDetectionView;
            preset.EnableDocumentInfo = EnableDocumentInfoView;
            preset.EnableViewerOptions = EnableViewerOptionsView;
            preset.EnableContentCompression = EnableContentCompressionView;
            preset.EnableImageConversion = EnableImageConversionView;
            preset.EnableImageDownsampling = EnableImageDownsamplingView;
            preset.EnableBookmarks = EnableBookmarksView;
            preset.EnableSecurity = EnableSecurityView;
            preset.ShowDocumentInfoDlg = ShowDocumentInfoDlgView;
            preset.ShowSecurityDlg = ShowSecurityDlgView;
            preset.AddXMPMetadata = AddXMPMetadataView;
            preset.EnableMerge = EnableMergeView;
            preset.ShowMergeDlg = ShowMergeDlgView;
            preset.AddCustomProperties = AddCustomPropertiesView;
            preset.AddSaveRules = AddSaveRulesView;
            preset.AddUserTags = AddUserTagsView;
            preset.EnableSendEmails = EnableSendEmailsView;
        }

        /// <summary>
        /// Create the specialized NovaProfilePreset
        /// </summary>
        /// <returns></returns>
        public override Preset CreateDefaultPresetInstance()
        {
            NovaProfilePreset preset = new NovaProfilePreset();
            // Default() fills the new preset with its default values before the framework receives
            // it.
            preset.Default();
            return preset;
        }

        /// <summary>
        /// Return the specialized NovaProfilePreset type
        /// </summary>
        /// <returns></returns>
        public override Type GetPresetType()
        {
            // Reports the concrete preset type, the same type that CreateDefaultPresetInstance
            // creates and that the load and store methods cast CurrentPreset to.
            return (typeof(NovaProfilePreset));
        }

        /// <summary>
        /// Does nothing unless StoreEnabled is true, RGB is on and the selected version is not 1.4.
        /// In that case it asks the user: Yes moves the selection to the 1.4 entry and keeps RGB
        /// on, while No or closing the dialog turns RGB off and leaves the version as it was. For
        /// example, RGB on with 1.7 selected and Yes chosen ends with 1.4 selected and RGB still
        /// on.
        /// </summary>
        public void ValidatePDFVersion()
        {
            if (StoreEnabled)
            {
                // PDFVersionView must already be set, because its Index is read without a null
                // check.
                if (PDFARGBView == true && PDFVersionView.Index != (int)PDFVersionListIndex.VERSION1_4)
                {
                    //Warn the user that a PDFVersion upgrade will be performed
                    MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.Warning, MessageBoxWindow.BoxType.YesNo);
                    msg.MessageCaption = _resources["WarningTitle"].ToString();
                    msg.MessageText = _resources["WarningMessage"].ToString();

                    // The owner and icon come from the main window only when GlobalValues has that
                    // entry; otherwise the dialog opens with no owner. The entry must hold a
                    // Window, because the icon line dereferences the result of the cast.
                    if (GlobalValues.ContainsKey("MainWindow") == true)
                    {
                        //Set the message box owner
                        msg.Owner = GlobalValues["MainWindow"] as Window;
                        //Set the message box icon
                        msg.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                    }

                    // ShowDialog returns a nullable bool, so only an explicit Yes passes this
                    // test. The null returned when the window is closed takes the else branch,
                    // just like No.
                    var res = msg.ShowDialog();
                    if (res == true)
                    {
                        // Selects the 1.4 entry by list position, relying on the same
                        // position-equals-enum ordering as InternalLoadData. The setter then
                        // updates PredefinedSelectedValue and calls OnRefresh.
                        PDFVersionView = PDFVersionListView[(int)PDFVersionListIndex.VERSION1_4];
                        return;
                    }
                    else
                        PDFARGBView = false;
                }
            }
        }

        #region I18N Properties
        /// <summary>
        /// Every property below follows one pattern: store the value, then raise
        /// NotifyPropertyChanged with the property's own name as a string literal, so renaming a
        /// property means updating that literal too. No setter compares against the old value, so
        /// every assignment, including each one in InternalLoadData, raises the notification.
        /// </summary>
        public string CompiledSaveFileView
        {
            get { return _compiledSaveFileView; }
            set
            {
                _compiledSaveFileView = value;
                NotifyPropertyChanged("CompiledSaveFileView");
            }
        }

        public string CompiledSaveDirectoryView
        {
            get { return _compiledSaveDirectoryView; }
            set
            {
                _compiledSaveDirectoryView = value;
                NotifyPropertyChanged("CompiledSaveDirectoryView");
            }
        }

        public string SaveFolderUsernameView
        {
            get { return _saveFolderUsernameView; }
            set
            {
                _saveFolderUsernameView = value;
                NotifyPropertyChanged("SaveFolderUsernameView");
            }
        }

        /// <summary>
        /// Holds the decrypted save-folder password while the view is open; InternalStoreData
        /// encrypts it on the way back to the preset.
        /// </summary>
        public string SaveFolderPasswordView
        {
            get { return _saveFolderPasswordView; }
            set
            {
                _saveFolderPasswordView = value;
                NotifyPropertyChanged("SaveFolderPasswordView");
            }
        }

        public bool AppendExistingPDFView
        {
            get { return _appendExistingPDFView; }
            set
            {
                _appendExistingPDFView = value;
                NotifyPropertyChanged("AppendExistingPDFView");
            }
        }

        public bool InsertExistingPDFView
        {
            get { return _insertExistingPDFView; }
            set
            {
                _insertExistingPDFView = value;
                NotifyPropertyChanged("InsertExistingPDFView");
            }
        }

        /// <summary>
        /// A single decrypted password serves both the append and the insert options;
        /// InternalStoreData encrypts it before saving.
        /// </summary>
        public string ExistingPDFPasswordView
        {
            get { return _existingPDFPasswordView; }
            set
            {
                _existingPDFPasswordView = value;
                NotifyPropertyChanged("ExistingPDFPasswordView");
            }
        }

        /// <summary>
        /// The setter dereferences value, so assigning null throws.
        /// </summary>
        public ComboData PDFVersionView
        {
            get { return _pdfVersionView; }
            set
            {
                _pdfVersionView = value;

                // PredefinedSelectedValue receives the entry's Index as a decimal string; an entry
                // with Index 3, for example, gives "3".
                PredefinedSelectedValue = _pdfVersionView.Index.ToString();//convert <int> to <string>

                NotifyPropertyChanged("PDFVersionView");

                // Among the view properties, only this one, PDFARGBView and EnableSecurityView
                // also call OnRefresh after the change notification.
                OnRefresh("PDFVersionView");
            }
        }

        /// <summary>
        /// Normally filled once by InternalInitView. Assigning a new list here replaces it and
        /// notifies, but PDFVersionView is left unchanged and may still reference an entry of the
        /// old list.
        /// </summary>
        public List<ComboData> PDFVersionListView
        {
            get { return _pdfVersionListView; }
            set
            {
                _pdfVersionListView = value;
                NotifyPropertyChanged("PDFVersionListView");
            }
        }

        public bool PDFARGBView
        {
            get { return _pdfARGBView; }
            set
            {
                _pdfARGBView = value;
                NotifyPropertyChanged("PDFARGBView");
                // This also runs when ValidatePDFVersion sets the flag to false after the user
                // declines the version change.
                OnRefresh("PDFARGBView");
            }
        }

        /// <summary>
        /// The setter accepts any int, and InternalStoreData casts it to PDFAVersion unchanged.
        /// </summary>
        public int PDFABView
        {
            get { return _pdfAB; }
            set
            {
                _pdfAB = value;
                NotifyPropertyChanged("PDFABView");
            }
        }

        public bool PDFLinearView
        {
            get { return _pdfLinearView; }
            set
            {
                _pdfLinearView = value;
                NotifyPropertyChanged("PDFLinearView");
            }
        }

        public bool ShowInSelectProfilesDialogView
        {
            get { return _showInSelectProfilesDialogView; }
            set
            {
                _showInSelectProfilesDialogView = value;
                NotifyPropertyChanged("ShowInSelectProfilesDialogView");
            }
        }

        public bool EnableLinksDetectionView
        {
            get { return _enableLinksDetectionView; }
            set
            {
                _enableLinksDetectionView = value;
                NotifyPropertyChanged("EnableLinksDetectionView");
            }
        }

        public bool EnableDocumentInfoView
        {
            get { return _enableDocumentInfoView; }
            set
            {
                _enableDocumentInfoView = value;
                NotifyPropertyChanged("EnableDocumentInfoView");
            }
        }

        public bool EnableViewerOptionsView
        {
            get { return _enableViewerOptionsView; }
            set
            {
                _enableViewerOptionsView = value;
                NotifyPropertyChanged("EnableViewerOptionsView");
            }
        }

        public bool EnableContentCompressionView
        {
            get { return _enableContentCompressionView; }
            set
            {
                _enableContentCompressionView = value;
                NotifyPropertyChanged("EnableContentCompressionView");
            }
        }

        public bool EnableImageConversionView
        {
            get { return _enableImageConversionView; }
            set
            {
                _enableImageConversionView = value;
                NotifyPropertyChanged("EnableImageConversionView");
            }
        }

        public bool EnableImageDownsamplingView
        {
            get { return _enableImageDownsamplingView; }
            set
            {
                _enableImageDownsamplingView = value;
                NotifyPropertyChanged("EnableImageDownsamplingView");
            }
        }

        public bool EnableBookmarksView
        {
            get { return _enableBookmarksView; }
            set
            {
                _enableBookmarksView = value;
                NotifyPropertyChanged("EnableBookmarksView");
            }
        }

        public bool EnableSecurityView
        {
            get { return _enableSecurityView; }
            set
            {
                _enableSecurityView = value;
                NotifyPropertyChanged("EnableSecurityView");
                // Refreshes under its own name, as PDFVersionView and PDFARGBView do.
                OnRefresh("EnableSecurityView");
            }
        }

        public bool ShowSecurityDlgView
        {
            get { return _showSecurityDlgView; }
            set
            {
                _showSecurityDlgView = value;
                NotifyPropertyChanged("ShowSecurityDlgView");
            }
        }

        public bool ShowDocumentInfoDlgView
        {
            get { return _showDocumentInfoDlgView; }
            set
            {
                _showDocumentInfoDlgView = value;
                NotifyPropertyChanged("ShowDocumentInfoDlgView");
            }
        }

        public bool AddXMPMetadataView
        {
            get { return _addXMPMetadataView; }
            set
            {
                _addXMPMetadataView = value;
                NotifyPropertyChanged("AddXMPMetadataView");
            }
        }

        public bool EnableMergeView
        {
            get { return _enableMergeView; }
            set
            {
                _enableMergeView = value;
                NotifyPropertyChanged("EnableMergeView");
            }
        }

        public bool ShowMergeDlgView
        {
            get { return _showMergeDlgView; }
            set
            {
                _showMergeDlgView = value;
                NotifyPropertyChanged("ShowMergeDlgView");
            }
        }

        public bool AddCustomPropertiesView
        {
            get { return _addCustomPropertiesView; }
            set
            {
                _addCustomPropertiesView = value;
                NotifyPropertyChanged("AddCustomPropertiesView");
            }
        }

        public bool AddSaveRulesView
        {
            get { return _addSaveRulesView; }
            set
            {
                _addSaveRulesView = value;
                NotifyPropertyChanged("AddSaveRulesView");
            }
        }

        public bool AddUserTagsView
        {
            get { return _addUserTagsView; }
            set
            {
                _addUserTagsView = value;
                NotifyPropertyChanged("AddUserTagsView");
            }
        }

        /// <summary>
        /// Within this class this flag, like the others, is written only by InternalLoadData and
        /// read only by InternalStoreData.
        /// </summary>
        public bool EnableSendEmailsView
        {
            get { return _enableSendEmailsView; }
            set
            {
                _enableSendEmailsView = value;
                NotifyPropertyChanged("EnableSendEmailsView");
            }
        }
        #endregion
    }
}
