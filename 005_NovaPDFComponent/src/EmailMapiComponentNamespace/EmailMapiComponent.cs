/*
 * Holds the editable state of an email settings page and copies it to and from an EmailMapiPreset.
 * InternalInitView sets the extension defaults, InternalLoadData fills every view property from
 * the current preset, and InternalStoreData writes them back. Each view property raises
 * NotifyPropertyChanged when set. OpenDefaultClientView and SendDefaultClientView act as a pair in
 * which turning one on turns the other off. The zip password is decrypted on load and encrypted on
 * store with NovaCryptUtil, so the view field holds the plain text while the preset holds the
 * encrypted form.
 */
using System;
using System.Collections.ObjectModel;

using NovaPDFUtils.NovaUtil;
using CryptUtil;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    public class EmailMapiComponent : WAFramework.Component
    {
        public EmailMapiComponent()
            : base()
        {
            // Gives this component a fixed GUID, set in the constructor after the base constructor
            // has run.
            GUID = new Guid("{DC0A3409-84C7-4A02-BAD6-12D522ADA14E}");
        }

        #region members
        /// <summary>
        /// Backing fields for the two send-action options. The setters keep at most one of them
        /// true.
        /// </summary>
        private bool _openDefaultClientView;
        private bool _sendDefaultClientView;

        private ObservableCollection<ComboData> _extensionListView;
        private ComboData _extensionView;
        private string _extensionTextView;
        private bool _changeExtensionView;
        private bool _compressView;
        private bool _attachPDFView;
        private bool _lookupAddressView;
        private bool _attachOtherFilesView;
        private string _otherFilesView;
        private string _subjectView;
        private string _bodyView;
        private string _bccAddressView;
        private string _ccAddressView;
        private string _fromAddressView;
        private string _toAddressView;
        private bool _passwordProtectionView;
        private string _zipPasswordView;

        /// <summary>
        /// The extension that InternalInitView seeds into an empty list. It is also the only name
        /// for which ExtensionView sets PredefinedSelectedValue to an index.
        /// </summary>
        private readonly string TXT_EXTENSION = "txt";
        #endregion

        #region Init
        /// <summary>
        /// The extension list is created and seeded only when it is still null, so entries added
        /// later by SetExtensionInList survive a later call. The selection, text, compress flag and
        /// change-extension flag are always reset to their defaults.
        /// </summary>
        protected override void InternalInitView()
        {
            if (ExtensionListView == null)
            {
                ExtensionListView = new ObservableCollection<ComboData>();
                ExtensionListView.Add(new ComboData(0, TXT_EXTENSION));
            }
            ExtensionView = ExtensionListView[0];
            ExtensionTextView = ExtensionListView[0].Name;
            CompressView = false;
            ChangeExtensionView = false;
        }
        /// <summary>
        /// The base load runs first, and the current preset is then cast to EmailMapiPreset.
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            //setting UI values
            EmailMapiPreset preset = this.CurrentPreset as EmailMapiPreset;

            // Only the matching option is set to true, and its setter clears the other one. A
            // SendAction that is neither case leaves both options as they were.
            switch (preset.SendAction)
            {
                case SendEmailAction.OpenDefaultClient:
                    OpenDefaultClientView = true;
                    break;
                case SendEmailAction.SendDefaultClient:
                    SendDefaultClientView = true;
                    break;
            }
            AttachOtherFilesView = preset.AttachOtherFiles;
            AttachPDFView = preset.AttachPDF;
            BodyView = preset.Body;
            ChangeExtensionView = preset.ChangeExtension;
            CompressView = preset.Compress;
            LookupAddressView = preset.LookupAddress;
            OtherFilesView = preset.OtherFiles;
            SubjectView = preset.Subject;
            ExtensionTextView = preset.ExtensionText;
            // ExtensionTextView is assigned first, and then the combo selection is brought in line
            // with it.
            SetExtensionInList(ExtensionTextView);
            BCCAddressView = preset.BCCAddress;
            CCAddressView = preset.CCAddress;
            FromAddressView = preset.FromAddress;
            ToAddressView = preset.ToAddress;
            PasswordProtectionView = preset.PasswordProtection;
            // Decrypts with the same key that InternalStoreData uses to encrypt, so values
            // round-trip between load and store.
            ZipPasswordView = NovaCryptUtil.DecryptString(preset.ZipPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

        }
        /// <summary>
        /// Selects the list entry whose Name equals the text. If no entry matches, it appends a new
        /// one whose index is the current count and selects that. For example, with the list
        /// [0:"txt"], the text "pdf" adds 1:"pdf" and selects it. Null or empty text leaves both
        /// the list and the selection unchanged.
        /// </summary>
        private void SetExtensionInList(string extensionText)
        {
            if (extensionText != null && extensionText.Length > 0)
            {
                bool found = false;
                foreach (ComboData item in ExtensionListView)
                {
                    if (item.Name == extensionText)
                    {
                        found = true;
                        ExtensionView = item;
                        break;
                    }
                }
                if (!found)
                {
                    int idx = ExtensionListView.Count;
                    ExtensionListView.Add(new ComboData(idx, extensionText));
                    ExtensionView = ExtensionListView[idx];
                }
            }
        }
        #endregion

        #region Store/Load
        /// <summary>
        /// The base store runs first, and the values are then copied into the current
        /// EmailMapiPreset.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            EmailMapiPreset preset = this.CurrentPreset as EmailMapiPreset;
            // OpenDefaultClient is checked first. If neither option is true, preset.SendAction
            // keeps its previous value.
            if (OpenDefaultClientView)
            {
                preset.SendAction = SendEmailAction.OpenDefaultClient;
            }
            else if (SendDefaultClientView)
            {
                preset.SendAction = SendEmailAction.SendDefaultClient;
            }
            preset.AttachOtherFiles = AttachOtherFilesView;
            preset.AttachPDF = AttachPDFView;
            preset.Body = BodyView;
            preset.ChangeExtension = ChangeExtensionView;
            preset.Compress = CompressView;
            preset.LookupAddress = LookupAddressView;
            preset.OtherFiles = OtherFilesView;
            preset.Subject = SubjectView;
            // Only the typed extension text is stored. The selected ComboData is not written to
            // the preset.
            preset.ExtensionText = ExtensionTextView;
            preset.BCCAddress = BCCAddressView;
            preset.CCAddress = CCAddressView;
            preset.FromAddress = FromAddressView;
            preset.ToAddress = ToAddressView;
            preset.PasswordProtection = PasswordProtectionView;
            // Encrypts with the same key that InternalLoadData uses to decrypt.
            preset.ZipPassword = NovaCryptUtil.EncryptString(ZipPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
        }
        #endregion

        #region Preset
        /// <summary>
        /// Returns a new preset with Default() already applied.
        /// </summary>
        public override WAFramework.Preset CreateDefaultPresetInstance()
        {
            EmailMapiPreset preset = new EmailMapiPreset();
            preset.Default();
            return preset;
        }
        public override Type GetPresetType()
        {
            return typeof(EmailMapiPreset);
        }
        #endregion

        #region View Properties
        /// <summary>
        /// Setting this to true first sets SendDefaultClientView to false. That setter takes its
        /// false branch and notifies with StoreEnabled off, and only then is OpenDefaultClientView
        /// notified under the current StoreEnabled. Setting it to false does not touch the other
        /// option.
        /// </summary>
        public bool OpenDefaultClientView
        {
            get
            {
                return _openDefaultClientView;
            }
            set
            {
                _openDefaultClientView = value;
                if (_openDefaultClientView)
                {
                    SendDefaultClientView = false;
                    NotifyPropertyChanged("OpenDefaultClientView");
                }
                else
                {
                    // The notification for a cleared option is raised with StoreEnabled
                    // temporarily false. The saved value is then restored, so the setting is left
                    // as it was found.
                    bool store = this.StoreEnabled;
                    this.StoreEnabled = false;
                    NotifyPropertyChanged("OpenDefaultClientView");
                    this.StoreEnabled = store;
                }
            }
        }
        /// <summary>
        /// Mirrors OpenDefaultClientView: setting this to true clears OpenDefaultClientView before
        /// it notifies for itself.
        /// </summary>
        public bool SendDefaultClientView
        {
            get
            {
                return _sendDefaultClientView;
            }
            set
            {
                _sendDefaultClientView = value;
                if (_sendDefaultClientView)
                {
                    OpenDefaultClientView = false;
                    NotifyPropertyChanged("SendDefaultClientView");
                }
                else
                {
                    bool store = this.StoreEnabled;
                    this.StoreEnabled = false;
                    NotifyPropertyChanged("SendDefaultClientView");
                    this.StoreEnabled = store;
                }
            }
        }
        public ObservableCollection<ComboData> ExtensionListView
        {
            get { return _extensionListView; }
            set
            {
                _extensionListView = value;
                NotifyPropertyChanged("ExtensionListView");
            }
        }
        /// <summary>
        /// Also sets PredefinedSelectedValue. For the "txt" entry at index 0 that value becomes
        /// "0". For any other entry, or for null, it becomes an empty string.
        /// </summary>
        public ComboData ExtensionView
        {
            get { return _extensionView; }
            set
            {
                _extensionView = value;
                if ((_extensionView != null) && (_extensionView.Name == TXT_EXTENSION))
                {
                    PredefinedSelectedValue = _extensionView.Index.ToString();
                }
                else
                {
                    PredefinedSelectedValue = string.Empty;
                }
                NotifyPropertyChanged("ExtensionView");
            }
        }
        /// <summary>
        /// This setter only stores and notifies. Keeping the combo selection in step with this text
        /// is left to SetExtensionInList.
        /// </summary>
        public string ExtensionTextView
        {
            get { return _extensionTextView; }
            set
            {
                _extensionTextView = value;
                NotifyPropertyChanged("ExtensionTextView");
            }
        }
        public bool ChangeExtensionView
        {
            get { return _changeExtensionView; }
            set
            {
                _changeExtensionView = value;
                NotifyPropertyChanged("ChangeExtensionView");
            }
        }
        public bool CompressView
        {
            get { return _compressView; }
            set
            {
                _compressView = value;
                NotifyPropertyChanged("CompressView");
            }
        }
        public bool AttachPDFView
        {
            get { return _attachPDFView; }
            set
            {
                _attachPDFView = value;
                NotifyPropertyChanged("AttachPDFView");
            }
        }
        public bool LookupAddressView
        {
            get { return _lookupAddressView; }
            set
            {
                _lookupAddressView = value;
                NotifyPropertyChanged("LookupAddressView");
            }
        }
        public bool AttachOtherFilesView
        {
            get { return _attachOtherFilesView; }
            set
            {
                _attachOtherFilesView = value;
                NotifyPropertyChanged("AttachOtherFilesView");
            }
        }
        public string OtherFilesView
        {
            get { return _otherFilesView; }
            set
            {
                _otherFilesView = value;
                NotifyPropertyChanged("OtherFilesView");
            }
        }
        public string SubjectView
        {
            get { return _subjectView; }
            set
            {
                _subjectView = value;
                NotifyPropertyChanged("SubjectView");
            }
        }
        public string BodyView
        {
            get { return _bodyView; }
            set
            {
                _bodyView = value;
                NotifyPropertyChanged("BodyView");
            }
        }
        public string BCCAddressView
        {
            get { return _bccAddressView; }
            set
            {
                _bccAddressView = value;
                NotifyPropertyChanged("BCCAddressView");
            }
        }
        public string CCAddressView
        {
            get { return _ccAddressView; }
            set
            {
                _ccAddressView = value;
                NotifyPropertyChanged("CCAddressView");
            }
        }
        public string FromAddressView
        {
            get { return _fromAddressView; }
            set
            {
                _fromAddressView = value;
                NotifyPropertyChanged("FromAddressView");
            }
        }
        public string ToAddressView
        {
            get { return _toAddressView; }
            set
            {
                _toAddressView = value;
                NotifyPropertyChanged("ToAddressView");
            }
        }
        public bool PasswordProtectionView
        {
            get { return _passwordProtectionView; }
            set
            {
                _passwordProtectionView = value;
                NotifyPropertyChanged("PasswordProtectionView");
            }
        }
        public string ZipPasswordView
        {
            get { return _zipPasswordView; }
            set
            {
                _zipPasswordView = value;
                NotifyPropertyChanged("ZipPasswordView");
            }
        }
        #endregion
    }
}
