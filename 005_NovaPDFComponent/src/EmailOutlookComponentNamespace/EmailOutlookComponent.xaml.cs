/*
 * Holds the view state behind the Outlook email atoms and moves it to and from an
 * EmailOutlookPreset. InternalInitView seeds the extension list with "txt". InternalLoadData
 * copies every preset value into the matching View property and decrypts the zip password;
 * InternalStoreData copies them all back and encrypts it again. Each setter raises
 * NotifyPropertyChanged with its property name, and the ExtensionView, ImportanceView and
 * SensitivityView setters also overwrite PredefinedSelectedValue. Importance and sensitivity move
 * between preset and view as ComboData.Index values, and their lists are created only inside
 * SetExtensionInList.
 */
using System;

using NovaPDFUtils.NovaUtil;
using WAFramework;
using System.Windows;
using System.Collections.Generic;

using CryptUtil;
using System.Collections.ObjectModel;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    public class EmailOutlookComponent : Component
    {
        /// <summary>Logging settings; the atoms log through it.</summary>
        public ServiceClient.LogRegistryMonitor logMonitor = new ServiceClient.LogRegistryMonitor();
        /// <summary>
        /// Sets the component GUID and loads the resource dictionary that supplies the importance
        /// and sensitivity labels.
        /// </summary>
        public EmailOutlookComponent() : base()
        {
            // Both EmailOutlookPreset constructors assign the same GUID literal to Component; keep
            // the two in step when changing either.
            GUID = new Guid("d5e81884-b4de-4bf6-9521-3810a9b341f5");
            _resources = new ResourceDictionary();
            _resources.Source = new Uri("/NovaPDFComponent;component/EmailOutlookComponent/emailoutlookresources.xaml", UriKind.Relative);
        }
        
        private ResourceDictionary _resources;

        /// <summary>
        /// Creates the extension list only if none exists yet, so extensions added earlier survive
        /// a re-init. It still reselects the first item and resets CompressView and
        /// ChangeExtensionView to false.
        /// </summary>
        protected override void InternalInitView()
        {
            if (this.ExtensionListView == null)
            {
                this.ExtensionListView = new ObservableCollection<ComboData>();
                this.ExtensionListView.Add(new ComboData(0, TXT_EXTENSION));
            }
            
            // Because this goes through the ExtensionView setter, selecting the "txt" item with
            // Index 0 also sets PredefinedSelectedValue to "0".
            this.ExtensionView = this.ExtensionListView[0];
            this.ExtensionTextView = this.ExtensionListView[0].Name;

            this.CompressView = false;
            this.ChangeExtensionView = false;
        }

        protected override void InternalLoadData()
        {
            // The base class loads first. The cast below expects CurrentPreset to be an
            // EmailOutlookPreset.
            base.InternalLoadData();

            EmailOutlookPreset emailOutlookPreset = this.CurrentPreset as EmailOutlookPreset;

            this.AttachOtherFilesView = emailOutlookPreset.AttachOtherFiles;
            this.AttachPDFView = emailOutlookPreset.AttachPDF;
            this.BodyView = emailOutlookPreset.Body;
            this.ChangeExtensionView = emailOutlookPreset.ChangeExtension;
            this.CompressView = emailOutlookPreset.Compress;
            this.LookupAddressView = emailOutlookPreset.LookupAddress;
            this.OtherFilesView = emailOutlookPreset.OtherFiles;
            this.SubjectView = emailOutlookPreset.Subject;
            this.ExtensionTextView = emailOutlookPreset.ExtensionText;

            // This call must come before the importance and sensitivity lines below, because
            // SetExtensionInList is where ImportanceListView and SensitivityListView are created
            // on first load. It also needs ExtensionListView from InternalInitView whenever the
            // extension text is non-empty.
            SetExtensionInList(this.ExtensionTextView);
            
            this.BCCAddressView = emailOutlookPreset.BCCAddress;
            this.CCAddressView = emailOutlookPreset.CCAddress;
            this.FromAddressView = emailOutlookPreset.FromAddress;
            this.ToAddressView = emailOutlookPreset.ToAddress;
            // The enum's integer value is used here as a list position, while InternalStoreData
            // saves ImportanceView.Index. The two agree because the importance list's Index equals
            // its position: 0 Low, 1 Normal, 2 High.
            this.ImportanceView = this.ImportanceListView[(int)emailOutlookPreset.Importance];
            this.RequestReadReceiptView = emailOutlookPreset.RequestReadReceipt;
            this.NoForwardView = emailOutlookPreset.NoForward;
            this.NoReplyView = emailOutlookPreset.NoReply;
            this.NoReplyAllView = emailOutlookPreset.NoReplyAll;
            this.CategoryView = emailOutlookPreset.Category;
            this.ShowWindowView = emailOutlookPreset.ShowWindow;
            this.DeleteAfterSendView = emailOutlookPreset.DeleteAfterSend;
            this.PasswordProtectionView = emailOutlookPreset.PasswordProtection;
            // The preset holds the zip password encrypted with STRING_ENCRYPTION_PASSWORD. It is
            // decrypted here for the view and encrypted again in InternalStoreData.
            this.ZipPasswordView = NovaCryptUtil.DecryptString(emailOutlookPreset.ZipPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            this.SendAsTextView = emailOutlookPreset.SendAsText;
            this.AddDefaultSignatureView = emailOutlookPreset.AddDefaultSignature;
            this.RequestDeliveryReceiptView = emailOutlookPreset.RequestDeliveryReceipt;
            // This looks up the item by Index, since the sensitivity list stores Private as Index 2
            // at position 1 and Personal as Index 1 at position 2; keep that in mind before
            // reordering either the list or the enum.
            this.SensitivityView = this.SensitivityListView.Find(item => item.Index == (int)emailOutlookPreset.Sensitivity);
        }

        /// <summary>
        /// Does two jobs. It selects or appends the given extension in ExtensionListView, and it
        /// builds the importance and sensitivity lists the first time it runs. Null or empty text
        /// leaves the extension selection alone, but the lists are still built.
        /// </summary>
        private void SetExtensionInList(string extensionText)
        {
            if (extensionText != null && extensionText.Length > 0)
            {
                bool found = false;

                // Same lookup as CompressAtom's focus handler, except that ExtensionTextView is
                // not rewritten here. The first exact match wins and ends the search.
                foreach (ComboData item in this.ExtensionListView)
                {
                    if (item.Name == extensionText)
                    {
                        found = true;
                        this.ExtensionView = item;
                        break;
                    }
                }

                if (!found)
                {
                    // Appending "log" to a list holding only "txt" gives it Index 1.
                    // ExtensionView's setter then clears PredefinedSelectedValue, because the name
                    // is not "txt".
                    int indexOfNewString = this.ExtensionListView.Count;

                    this.ExtensionListView.Add(new ComboData(indexOfNewString, extensionText));
                    this.ExtensionView = this.ExtensionListView[indexOfNewString];
                }
            }
            
            // Built only once. Its Index values 0, 1 and 2 double as positions, which
            // InternalLoadData relies on when it indexes by the importance enum.
            if (this.ImportanceListView == null)
            {
                this.ImportanceListView = new List<ComboData>();

                this.ImportanceListView.Add(new ComboData(0, _resources["LowImportance"].ToString()));
                this.ImportanceListView.Add(new ComboData(1, _resources["NormalImportance"].ToString()));
                this.ImportanceListView.Add(new ComboData(2, _resources["HighImportance"].ToString()));
            } 

            // Built only once. Loading uses Find by Index and storing uses the selected Index, so
            // the order here decides only the order of the list.
            if (this.SensitivityListView == null)
            {
                this.SensitivityListView = new List<ComboData>();

                this.SensitivityListView.Add(new ComboData(0, _resources["NormalSensitivity"].ToString()));
                this.SensitivityListView.Add(new ComboData(2, _resources["PrivateSensitivity"].ToString()));
                this.SensitivityListView.Add(new ComboData(1, _resources["PersonalSensitivity"].ToString()));
                this.SensitivityListView.Add(new ComboData(3, _resources["ConfidentialSensitivity"].ToString()));
            }
        }

        /// <summary>
        /// Mirror of InternalLoadData: after the base class stores its part, each View property is
        /// written back to the preset. Importance and sensitivity are saved from the selected
        /// item's Index, so selecting Private, the second sensitivity entry, stores
        /// (SensitivityLevel)2.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            EmailOutlookPreset emailOutlookPreset = this.CurrentPreset as EmailOutlookPreset;

            emailOutlookPreset.AttachOtherFiles = AttachOtherFilesView;
            emailOutlookPreset.AttachPDF = AttachPDFView;
            emailOutlookPreset.Body = BodyView;
            emailOutlookPreset.ChangeExtension = ChangeExtensionView;
            emailOutlookPreset.Compress = CompressView;
            emailOutlookPreset.LookupAddress = LookupAddressView;
            emailOutlookPreset.OtherFiles = OtherFilesView;
            emailOutlookPreset.Subject = SubjectView;
            emailOutlookPreset.ExtensionText = this.ExtensionTextView;
            emailOutlookPreset.BCCAddress = BCCAddressView;
            emailOutlookPreset.CCAddress = CCAddressView;
            emailOutlookPreset.FromAddress = FromAddressView;
            emailOutlookPreset.ToAddress = ToAddressView;
            emailOutlookPreset.Importance = (ImportanceLevel)this.ImportanceView.Index;
            emailOutlookPreset.RequestReadReceipt = RequestReadReceiptView;
            emailOutlookPreset.NoForward = NoForwardView;
            emailOutlookPreset.NoReply = NoReplyView;
            emailOutlookPreset.NoReplyAll = NoReplyAllView;
            emailOutlookPreset.Category = CategoryView;
            emailOutlookPreset.ShowWindow = ShowWindowView;
            emailOutlookPreset.DeleteAfterSend = DeleteAfterSendView;
            emailOutlookPreset.PasswordProtection = PasswordProtectionView;
            // What the preset ends up holding is the encrypted form produced here, not the text
            // shown in the view.
            emailOutlookPreset.ZipPassword = NovaCryptUtil.EncryptString(ZipPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            emailOutlookPreset.SendAsText = SendAsTextView;
            emailOutlookPreset.AddDefaultSignature = AddDefaultSignatureView;
            emailOutlookPreset.RequestDeliveryReceipt = RequestDeliveryReceiptView;
            emailOutlookPreset.Sensitivity = (SensitivityLevel)this.SensitivityView.Index;
        }

        /// <summary>
        /// Returns a new preset filled by EmailOutlookPreset.Default. So a new preset starts with
        /// AttachPDF, LookupAddress, SendAsText and AddDefaultSignature true, and everything else
        /// false or empty.
        /// </summary>
        public override Preset CreateDefaultPresetInstance()
        {
            EmailOutlookPreset emailOutlookPreset = new EmailOutlookPreset();
            emailOutlookPreset.Default();

            return emailOutlookPreset;
        }

        /// <summary>
        /// The preset class this component creates, and the type CurrentPreset is cast to when
        /// loading and storing.
        /// </summary>
        public override Type GetPresetType()
        {
            return typeof(EmailOutlookPreset);
        }

        #region Properties
        
        /// <summary>
        /// Name of the initial extension item. ExtensionView compares the selected item's Name
        /// against it, and EmailOutlookPreset.Default uses the same "txt", so a default preset
        /// selects the existing item instead of appending one.
        /// </summary>
        private readonly string TXT_EXTENSION = "txt";

        private ObservableCollection<ComboData> _extensionListView;
        /// <summary>
        /// An ObservableCollection, so items appended by SetExtensionInList or CompressAtom raise
        /// collection-change notifications. The setter itself notifies only when the whole
        /// collection is replaced.
        /// </summary>
        public ObservableCollection<ComboData> ExtensionListView
        {
            get
            {
                return _extensionListView;
            }
            set
            {
                _extensionListView = value;
                NotifyPropertyChanged("ExtensionListView");
            }
        }

        private ComboData _extensionView;
        public ComboData ExtensionView
        {
            get
            {
                return _extensionView;
            }
            set
            {
                _extensionView = value;

                // Sets PredefinedSelectedValue to the item's Index as a string when the item is
                // named "txt", for example "0". For any other item, or null, it is set to empty.
                if (_extensionView != null && _extensionView.Name == TXT_EXTENSION)
                {
                    this.PredefinedSelectedValue = _extensionView.Index.ToString();
                }
                else
                {
                    this.PredefinedSelectedValue = string.Empty;
                }

                NotifyPropertyChanged("ExtensionView");
            }
        }
        
        private string _extensionTextView;
        /// <summary>
        /// Typed extension text. This setter does not touch ExtensionView; the matching is done by
        /// SetExtensionInList and by CompressAtom's focus handler.
        /// </summary>
        public string ExtensionTextView
        {
            get
            {
                return _extensionTextView;
            }
            set
            {
                _extensionTextView = value;
                NotifyPropertyChanged("ExtensionTextView");
            }
        }

        private bool _changeExtensionView;
        public bool ChangeExtensionView
        {
            get
            {
                return _changeExtensionView;
            }
            set
            {
                _changeExtensionView = value;
                NotifyPropertyChanged("ChangeExtensionView");
            }
        }
        
        private bool _compressView;
        public bool CompressView
        {
            get
            {
                return _compressView;
            }
            set
            {
                _compressView = value;
                NotifyPropertyChanged("CompressView");
            }
        }
        
        private bool _attachPDFView;
        public bool AttachPDFView
        {
            get
            {
                return _attachPDFView;
            }
            set
            {
                _attachPDFView = value;
                NotifyPropertyChanged("AttachPDFView");
            }
        }

        private bool _lookupAddressView;
        public bool LookupAddressView
        {
            get
            {
                return _lookupAddressView;
            }
            set
            {
                _lookupAddressView = value;
                NotifyPropertyChanged("LookupAddressView");
            }
        }
        
        private bool _attachOtherFilesView;
        public bool AttachOtherFilesView
        {
            get
            {
                return _attachOtherFilesView;
            }
            set
            {
                _attachOtherFilesView = value;
                NotifyPropertyChanged("AttachOtherFilesView");
            }
        }

        private string _otherFilesView;
        public string OtherFilesView
        {
            get
            {
                return _otherFilesView;
            }
            set
            {
                _otherFilesView = value;
                NotifyPropertyChanged("OtherFilesView");
            }
        }

        private string _subjectView;
        public string SubjectView
        {
            get
            {
                return _subjectView;
            }
            set
            {
                _subjectView = value;
                NotifyPropertyChanged("SubjectView");
            }
        }

        private string _bodyView;
        public string BodyView
        {
            get
            {
                return _bodyView;
            }
            set
            {
                _bodyView = value;
                NotifyPropertyChanged("BodyView");
            }
        }

        private string _bccAddressView;
        public string BCCAddressView
        {
            get
            {
                return _bccAddressView;
            }
            set
            {
                _bccAddressView = value;
                NotifyPropertyChanged("BCCAddressView");
            }
        }

        private string _ccAddressView;
        public string CCAddressView
        {
            get
            {
                return _ccAddressView;
            }
            set
            {
                _ccAddressView = value;
                NotifyPropertyChanged("CCAddressView");
            }
        }

        private string _fromAddressView;
        public string FromAddressView
        {
            get
            {
                return _fromAddressView;
            }
            set
            {
                _fromAddressView = value;
                NotifyPropertyChanged("FromAddressView");
            }
        }

        private string _toAddressView;
        public string ToAddressView
        {
            get
            {
                return _toAddressView;
            }
            set
            {
                _toAddressView = value;
                NotifyPropertyChanged("ToAddressView");
            }
        }

        private ComboData _importanceView;
        public ComboData ImportanceView
        {
            get
            {
                return _importanceView;
            }
            set
            {
                _importanceView = value;
                // Writes the new item's Index to PredefinedSelectedValue, for example "1" for
                // Normal. It reads back through the property, so it sees the item just assigned.
                this.PredefinedSelectedValue = ImportanceView.Index.ToString();
                NotifyPropertyChanged("ImportanceView");
            }
        }

        private List<ComboData> _importanceListView;
        /// <summary>
        /// Plain List built once in SetExtensionInList; each entry's Index equals its position.
        /// </summary>
        public List<ComboData> ImportanceListView
        {
            get
            {
                return _importanceListView;
            }
            set
            {
                _importanceListView = value;
                NotifyPropertyChanged("ImportanceListView");
            }
        }

        private bool _requestReadReceiptView;
        public bool RequestReadReceiptView
        {
            get
            {
                return _requestReadReceiptView;
            }
            set
            {
                _requestReadReceiptView = value;
                NotifyPropertyChanged("RequestReadReceiptView");
            }
        }

        private bool _noForwardView;
        public bool NoForwardView
        {
            get
            {
                return _noForwardView;
            }
            set
            {
                _noForwardView = value;
                NotifyPropertyChanged("NoForwardView");
            }
        }

        private bool _noReplyView;
        public bool NoReplyView
        {
            get
            {
                return _noReplyView;
            }
            set
            {
                _noReplyView = value;
                NotifyPropertyChanged("NoReplyView");
            }
        }

        private bool _noReplyAllView;
        public bool NoReplyAllView
        {
            get
            {
                return _noReplyAllView;
            }
            set
            {
                _noReplyAllView = value;
                NotifyPropertyChanged("NoReplyAllView");
            }
        }

        private bool _showWindowView;
        public bool ShowWindowView
        {
            get
            {
                return _showWindowView;
            }
            set
            {
                _showWindowView = value;
                NotifyPropertyChanged("ShowWindowView");
            }
        }

        private bool _deleteAfterSendView;
        public bool DeleteAfterSendView
        {
            get
            {
                return _deleteAfterSendView;
            }
            set
            {
                _deleteAfterSendView = value;
                NotifyPropertyChanged("DeleteAfterSendView");
            }
        }

        private string _categoryView;
        public string CategoryView
        {
            get
            {
                return _categoryView;
            }
            set
            {
                _categoryView = value;
                NotifyPropertyChanged("CategoryView");
            }
        }
        
        private bool _passwordProtectionView;
        public bool PasswordProtectionView
        {
            get
            {
                return _passwordProtectionView;
            }
            set
            {
                _passwordProtectionView = value;
                NotifyPropertyChanged("PasswordProtectionView");
            }
        }

        private string _zipPasswordView;
        /// <summary>
        /// Holds the decrypted password while the view is in use. Only the encrypted form goes to
        /// the preset.
        /// </summary>
        public string ZipPasswordView
        {
            get
            {
                return _zipPasswordView;
            }
            set
            {
                _zipPasswordView = value;
                NotifyPropertyChanged("ZipPasswordView");
            }
        }

        private bool _sendAsTextView;
        public bool SendAsTextView
        {
            get
            {
                return _sendAsTextView;
            }
            set
            {
                _sendAsTextView = value;
                NotifyPropertyChanged("SendAsTextView");
            }
        }

        private bool _addDefaultSignatureView;
        public bool AddDefaultSignatureView
        {
            get
            {
                return _addDefaultSignatureView;
            }
            set
            {
                _addDefaultSignatureView = value;
                NotifyPropertyChanged("AddDefaultSignatureView");
            }
        }

        private bool _requestDeliveryReceiptView;
        public bool RequestDeliveryReceiptView
        {
            get
            {
                return _requestDeliveryReceiptView;
            }
            set
            {
                _requestDeliveryReceiptView = value;
                NotifyPropertyChanged("RequestDeliveryReceiptView");
            }
        }

        private ComboData _sensitivityView;
        public ComboData SensitivityView
        {
            get
            {
                return _sensitivityView;
            }
            set
            {
                _sensitivityView = value;
                // Like ImportanceView, this writes the item's Index, not its position, to
                // PredefinedSelectedValue: Personal gives "1".
                this.PredefinedSelectedValue = SensitivityView.Index.ToString();
                NotifyPropertyChanged("SensitivityView");
            }
        }

        private List<ComboData> _sensitivityListView;
        /// <summary>
        /// Built in SetExtensionInList. It is searched with Find by Index rather than read by
        /// position.
        /// </summary>
        public List<ComboData> SensitivityListView
        {
            get
            {
                return _sensitivityListView;
            }
            set
            {
                _sensitivityListView = value;
                NotifyPropertyChanged("SensitivityListView");
            }
        }
        #endregion
    }
}
