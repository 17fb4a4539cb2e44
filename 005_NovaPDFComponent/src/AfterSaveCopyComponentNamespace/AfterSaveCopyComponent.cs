/*
 * Backs the after-save copy page. Ten private fields hold the values the page's controls bind to
 * through the View properties, and every setter stores its value, raises property-changed and
 * calls OnRefresh with its own name. InternalLoadData fills the fields from the current
 * AfterSaveCopyPreset and turns the stored passwords back into plain text. InternalStoreData
 * writes the fields back and encrypts the passwords again with the same key constant.
 * CreateDefaultPresetInstance and GetPresetType tell the base Component which preset class it
 * edits and what a new one holds.
 */
using System;
using CryptUtil;
using WAFramework;

namespace NovaPDFComponent.AfterSaveCopyComponentNamespace
{
    /// <summary>Page of the after-save copy action (AfterSaveCopyPreset); the atoms use its global values and macro menus.</summary>
    public class AfterSaveCopyComponent : Component
    {
        /// <summary>
        /// One field serves both source radio buttons: true means the saved PDF is the source and
        /// false means the custom file, which UseCustomSourceFileView reads as the negation.
        /// </summary>
        private bool _useOriginalSourceFile;
        private string _customSourceFile;
        private string _sourceUsername;
        /// <summary>
        /// Plain text while the page is loaded; the preset keeps the encrypted form.
        /// </summary>
        private string _sourcePassword;
        private bool _useOriginalDestinationFile;
        private string _customDestinationFolder;
        private bool _keepOriginalFileName;
        private string _customDestinationFile;
        private string _destinationUsername;
        private string _destinationPassword;

        public AfterSaveCopyComponent()
        {
            // Ties the page to the same GUID that each AfterSaveCopyPreset puts in its Component
            // property.
            GUID = AfterSaveCopyPreset.ComponentGuid;
        }

        // The original and the custom choice are two radio buttons over one value.
        public bool UseOriginalSourceFileView { get { return _useOriginalSourceFile; } set { _useOriginalSourceFile = value; NotifyPropertyChanged("UseOriginalSourceFileView", "UseCustomSourceFileView"); OnRefresh("UseOriginalSourceFileView"); } }
        /// <summary>
        /// Writing the custom button goes through UseOriginalSourceFileView, so only one field
        /// changes and both names are notified. Setting this to true stores false, after which
        /// UseOriginalSourceFileView reads false and this reads true.
        /// </summary>
        public bool UseCustomSourceFileView { get { return !_useOriginalSourceFile; } set { UseOriginalSourceFileView = !value; } }
        public string CustomSourceFileView { get { return _customSourceFile; } set { _customSourceFile = value; NotifyPropertyChanged("CustomSourceFileView"); OnRefresh("CustomSourceFileView"); } }
        public string SourceUsernameView { get { return _sourceUsername; } set { _sourceUsername = value; NotifyPropertyChanged("SourceUsernameView"); OnRefresh("SourceUsernameView"); } }
        public string SourcePasswordView { get { return _sourcePassword; } set { _sourcePassword = value; NotifyPropertyChanged("SourcePasswordView"); OnRefresh("SourcePasswordView"); } }
        public bool UseOriginalDestinationFileView { get { return _useOriginalDestinationFile; } set { _useOriginalDestinationFile = value; NotifyPropertyChanged("UseOriginalDestinationFileView", "UseCustomDestinationFolderView"); OnRefresh("UseOriginalDestinationFileView"); } }
        /// <summary>
        /// The destination pair works the same way: true here stores false in
        /// _useOriginalDestinationFile and notifies both buttons.
        /// </summary>
        public bool UseCustomDestinationFolderView { get { return !_useOriginalDestinationFile; } set { UseOriginalDestinationFileView = !value; } }
        public string CustomDestinationFolderView { get { return _customDestinationFolder; } set { _customDestinationFolder = value; NotifyPropertyChanged("CustomDestinationFolderView"); OnRefresh("CustomDestinationFolderView"); } }
        public bool KeepOriginalFileNameView { get { return _keepOriginalFileName; } set { _keepOriginalFileName = value; NotifyPropertyChanged("KeepOriginalFileNameView"); OnRefresh("KeepOriginalFileNameView"); } }
        public string CustomDestinationFileView { get { return _customDestinationFile; } set { _customDestinationFile = value; NotifyPropertyChanged("CustomDestinationFileView"); OnRefresh("CustomDestinationFileView"); } }
        public string DestinationUsernameView { get { return _destinationUsername; } set { _destinationUsername = value; NotifyPropertyChanged("DestinationUsernameView"); OnRefresh("DestinationUsernameView"); } }
        public string DestinationPasswordView { get { return _destinationPassword; } set { _destinationPassword = value; NotifyPropertyChanged("DestinationPasswordView"); OnRefresh("DestinationPasswordView"); } }

        protected override void InternalLoadData()
        {
            // The base load runs first. The cast below needs CurrentPreset to be an
            // AfterSaveCopyPreset; for any other type it gives null, and the first property read
            // throws NullReferenceException.
            base.InternalLoadData();
            AfterSaveCopyPreset p = CurrentPreset as AfterSaveCopyPreset;
            // Each assignment goes through a view setter, so loading raises property-changed and
            // OnRefresh once for each value.
            UseOriginalSourceFileView = p.UseOriginalSourceFile;
            CustomSourceFileView = p.CustomSourceFile;
            SourceUsernameView = p.SourceUsername;
            // The view gets the password decrypted with the same key constant that
            // InternalStoreData encrypts with, so loading and then storing gives back the stored
            // password.
            SourcePasswordView = NovaCryptUtil.DecryptString(p.SourcePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            UseOriginalDestinationFileView = p.UseOriginalDestinationFile;
            CustomDestinationFolderView = p.CustomDestinationFolder;
            KeepOriginalFileNameView = p.KeepOriginalFileName;
            CustomDestinationFileView = p.CustomDestinationFile;
            DestinationUsernameView = p.DestinationUsername;
            DestinationPasswordView = NovaCryptUtil.DecryptString(p.DestinationPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            AfterSaveCopyPreset p = CurrentPreset as AfterSaveCopyPreset;
            // The radio pairs reach the preset only through their original-choice values, because
            // the custom ones are their negation.
            p.UseOriginalSourceFile = UseOriginalSourceFileView;
            p.CustomSourceFile = CustomSourceFileView;
            p.SourceUsername = SourceUsernameView;
            // Encrypted again on every store, so the preset gets the encrypted form and not the
            // typed text.
            p.SourcePassword = NovaCryptUtil.EncryptString(SourcePasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            p.UseOriginalDestinationFile = UseOriginalDestinationFileView;
            p.CustomDestinationFolder = CustomDestinationFolderView;
            p.KeepOriginalFileName = KeepOriginalFileNameView;
            p.CustomDestinationFile = CustomDestinationFileView;
            p.DestinationUsername = DestinationUsernameView;
            p.DestinationPassword = NovaCryptUtil.EncryptString(DestinationPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
        }

        public override Preset CreateDefaultPresetInstance()
        {
            // Default() fills the copy defaults: the saved PDF as source, a custom destination
            // folder, the original file name kept, and empty strings elsewhere.
            AfterSaveCopyPreset preset = new AfterSaveCopyPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(AfterSaveCopyPreset);
        }
    }
}
