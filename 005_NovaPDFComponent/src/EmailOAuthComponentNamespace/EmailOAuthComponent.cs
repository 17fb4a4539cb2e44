/*
 * Holds the view model, saved settings and binding converters for an e-mail step with an OAuth
 * provider choice, recipients, attachments and optional zip password. EmailOAuthComponent exposes
 * bindable View properties that each raise a change notification. InternalInitView seeds the
 * extension and provider lists, InternalLoadData copies an EmailOAuthPreset into the View
 * properties, and InternalStoreData copies them back. Loading reads the provider list and adds to
 * the extension list that InternalInitView creates. The zip password stays encrypted in the preset
 * and is plain text only in the view. The converters turn account name, image and usage type into
 * display values and radio-button states.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using NovaPDFUtils;
using WAFramework;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    /// <summary>
    /// Component the atoms bind to. The View properties are the working copy, and the current
    /// preset is written only in InternalStoreData.
    /// </summary>
    public class EmailOAuthComponent : WAFramework.Component
    {
        /// <summary>Logging settings; the atoms log through it.</summary>
        public ServiceClient.LogRegistryMonitor logMonitor = new ServiceClient.LogRegistryMonitor();
        /// <summary>
        /// Static and reassigned by every constructor, so all instances share the dictionary loaded
        /// by the most recent one. InternalInitView reads the provider labels from it.
        /// </summary>
        public static ResourceDictionary _resources;

        /// <summary>
        /// Backs the editable extension combo. Items added by SetExtensionInList, InternalInitView
        /// and CompressAtom's focus handler get an Index equal to their position.
        /// </summary>
        private ObservableCollection<NovaPDFUtils.NovaUtil.ComboData> _extensionListView;
        private NovaPDFUtils.NovaUtil.ComboData _extensionView;
        private string _extensionTextView;

        private bool _changeExtensionView;
        private bool _compressView;
        private bool _attachPDFView;
        private bool _attachOtherFilesView;
        private string _otherFilesView;
        private string _subjectView;
        private string _bodyView;
        private string _toAddressView;
        private string _ccAddressView;
        private string _bccAddressView;
        private bool _passwordProtectionView;
        private string _zipPasswordView;
        private bool _sendAsTextView;
        private string _accountNameView;
        private string _accountImageURLView;
        /// <summary>
        /// Together with _reuseAccountView, this encodes the preset's AccountUsageType. See
        /// InternalStoreData for how the two flags combine.
        /// </summary>
        private bool _sameAccountView;
        private bool _reuseAccountView;

        /// <summary>
        /// InternalLoadData picks the entry at position (int)preset.OAuthEmail, and
        /// InternalStoreData casts Index back to the enum. An entry's position, its Index and the
        /// enum value therefore have to line up.
        /// </summary>
        private NovaPDFUtils.NovaUtil.ComboData _oauthEmailTypeView;
        private List<NovaPDFUtils.NovaUtil.ComboData> _oauthEmailTypeListView;

        /// <summary>
        /// The default extension. It is also the only name for which the ExtensionView setter
        /// writes a non-empty PredefinedSelectedValue.
        /// </summary>
        private readonly string TXT_EXTENSION = "txt";

        public EmailOAuthComponent()
        {
            // Both EmailOAuthPreset constructors assign this same GUID to the preset's Component
            // property.
            this.GUID = new Guid("{24B5C884-21B8-4825-A400-F9E3E3C969B0}");

            // Loaded from a relative pack URI. InternalInitView reads the "GmailType" and
            // "HotMailType" labels from it.
            _resources = new ResourceDictionary();
            _resources.Source = new Uri("/NovaPDFComponent;component/EmailOAuthComponent/emailoauthresources.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Creates each list only when it is null. An existing extension list keeps its items, but
        /// the selection is reset to item 0 with its name as the text, and both compression and
        /// extension change are turned off. The provider list gets Gmail at index 0 and Hotmail at
        /// 1.
        /// </summary>
        protected override void InternalInitView()
        {
            if (ExtensionListView == null)
            {
                ExtensionListView = new ObservableCollection<NovaUtil.ComboData>();
                ExtensionListView.Add(new NovaPDFUtils.NovaUtil.ComboData(0, TXT_EXTENSION));
            }
            // Requires item 0 to exist. On a fresh list it is "txt", so the ExtensionView setter
            // also sets PredefinedSelectedValue to "0".
            ExtensionView = ExtensionListView[0];
            ExtensionTextView = ExtensionListView[0].Name;
            CompressView = false;
            ChangeExtensionView = false;

            if (OAuthEmailTypeListView == null)
            {
                OAuthEmailTypeListView = new List<NovaPDFUtils.NovaUtil.ComboData>();
                OAuthEmailTypeListView.Add(new NovaPDFUtils.NovaUtil.ComboData(0, _resources["GmailType"].ToString()));
                OAuthEmailTypeListView.Add(new NovaPDFUtils.NovaUtil.ComboData(1, _resources["HotMailType"].ToString()));
            }
        }

        /// <summary>
        /// Copies the current preset into the View properties after the base load. The cast expects
        /// CurrentPreset to be an EmailOAuthPreset.
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            EmailOAuthPreset preset = CurrentPreset as EmailOAuthPreset;
            this.AttachOtherFilesView = preset.AttachOtherFiles;
            this.AttachPDFView = preset.AttachPDF;
            this.BodyView = preset.Body;
            this.ChangeExtensionView = preset.ChangeExtension;
            this.CompressView = preset.Compress;
            this.OtherFilesView = preset.OtherFiles;
            this.SubjectView = preset.Subject;
            // The text is set first, and SetExtensionInList then selects the matching item or
            // appends one. For example, a preset holding "csv" over a list of just "txt" adds
            // "csv" at index 1 and selects it.
            this.ExtensionTextView = preset.ExtensionText;
            this.SetExtensionInList(this.ExtensionTextView);

            this.BCCAddressView = preset.BCCAddress;
            this.CCAddressView = preset.CCAddress;
            this.ToAddressView = preset.ToAddress;

            this.PasswordProtectionView = preset.PasswordProtection;
            // The preset keeps the password encrypted with the shared key constant. The view holds
            // the decrypted text until InternalStoreData encrypts it again.
            this.ZipPasswordView = CryptUtil.NovaCryptUtil.DecryptString(preset.ZipPassword, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            this.SendAsTextView = preset.SendAsText;
            this.AccountNameView = preset.AccountName;
            this.AccountImageURLView = preset.AccountImageURL;
            // Only SameAccount turns this flag on. ReuseAccountView comes from the separate
            // ReuseAccount field, not from AccountType.
            this.SameAccountView = preset.AccountType == AccountUsageType.SameAccount;
            this.ReuseAccountView = preset.ReuseAccount;

            // Uses the enum's integer value as a list position, so a value past the last entry
            // throws ArgumentOutOfRangeException. Because this assignment comes last,
            // PredefinedSelectedValue ends up holding the provider index rather than what the
            // ExtensionView setter wrote.
            this.OAuthEmailTypeView = this.OAuthEmailTypeListView[(int)(preset.OAuthEmail)];
        }

        /// <summary>
        /// Matches like CompressAtom's focus handler but leaves ExtensionTextView untouched. Null
        /// or empty text changes neither the list nor the selection. The compare is an exact,
        /// case-sensitive string equality, so "TXT" is added as a separate entry beside "txt".
        /// </summary>
        private void SetExtensionInList(string extensionText)
        {
            if (extensionText != null && extensionText.Length > 0)
            {
                bool RecordFound = false;
                foreach (NovaPDFUtils.NovaUtil.ComboData item in ExtensionListView)
                {
                    if (item.Name == extensionText)
                    {
                        RecordFound = true;
                        ExtensionView = item;
                        break;
                    }
                }

                if (!RecordFound)
                {
                    int index = ExtensionListView.Count;
                    ExtensionListView.Add(new NovaPDFUtils.NovaUtil.ComboData(index, extensionText));
                    ExtensionView = ExtensionListView[index];
                }
            }
        }

        /// <summary>
        /// Inverse of InternalLoadData: writes every View property back into the current preset
        /// after the base store.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            EmailOAuthPreset preset = CurrentPreset as EmailOAuthPreset;
            preset.AttachOtherFiles = this.AttachOtherFilesView;
            preset.AttachPDF = this.AttachPDFView;
            preset.Body = this.BodyView;
            preset.ChangeExtension = this.ChangeExtensionView;
            preset.Compress = this.CompressView;
            preset.OtherFiles = this.OtherFilesView;
            preset.Subject = this.SubjectView;
            // Saves the typed text, not ExtensionView.Name. Whatever is in the box is stored even
            // if it never became a list item.
            preset.ExtensionText = this.ExtensionTextView;
            preset.BCCAddress = this.BCCAddressView;
            preset.CCAddress = this.CCAddressView;
            preset.ToAddress = this.ToAddressView;

            preset.PasswordProtection = this.PasswordProtectionView;
            // Encrypted before saving, so the preset never holds the plain password that the view
            // shows.
            preset.ZipPassword = CryptUtil.NovaCryptUtil.EncryptString(this.ZipPasswordView, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.SendAsText = this.SendAsTextView;
            preset.AccountName = this.AccountNameView;
            preset.AccountImageURL = this.AccountImageURLView;
            // Derives AccountType from the two flags, with SameAccountView winning. If both are
            // true, SameAccount is stored while ReuseAccount is still saved as true. If both are
            // false, DifferentAccountAsk is stored.
            if (this.SameAccountView)
            {
                preset.AccountType = AccountUsageType.SameAccount;
            }
            else if (this.ReuseAccountView)
            {
                preset.AccountType = AccountUsageType.DifferentAccountReuse;
            }
            else
            {
                preset.AccountType = AccountUsageType.DifferentAccountAsk;
            }
            preset.ReuseAccount = this.ReuseAccountView;

            // The enum value is the selected item's Index, not its label.
            preset.OAuthEmail = (OAuthEmailType)(this.OAuthEmailTypeView.Index);
        }

        /// <summary>
        /// Returns a new preset already filled by Default().
        /// </summary>
        public override Preset CreateDefaultPresetInstance()
        {
            EmailOAuthPreset preset = new EmailOAuthPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(EmailOAuthPreset);
        }

        public ObservableCollection<NovaPDFUtils.NovaUtil.ComboData> ExtensionListView
        {
            get { return _extensionListView; }
            set
            {
                _extensionListView = value;
                NotifyPropertyChanged("ExtensionListView");
            }
        }

        /// <summary>
        /// Setting the selection also sets PredefinedSelectedValue. It becomes the item's Index as
        /// text for the "txt" entry and an empty string for any other item or null.
        /// OAuthEmailTypeView writes the same property, so whichever setter runs last decides its
        /// value.
        /// </summary>
        public NovaPDFUtils.NovaUtil.ComboData ExtensionView
        {
            get { return _extensionView; }
            set
            {
                _extensionView = value;
                if (_extensionView != null && _extensionView.Name == TXT_EXTENSION)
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

        public string ToAddressView
        {
            get { return _toAddressView; }
            set
            {
                _toAddressView = value;
                NotifyPropertyChanged("ToAddressView");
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

        public string BCCAddressView
        {
            get { return _bccAddressView; }
            set
            {
                _bccAddressView = value;
                NotifyPropertyChanged("BCCAddressView");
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

        public bool SendAsTextView
        {
            get { return _sendAsTextView; }
            set
            {
                _sendAsTextView = value;
                NotifyPropertyChanged("SendAsTextView");
            }
        }

        public string AccountNameView
        {
            get { return _accountNameView; }
            set
            {
                _accountNameView = value;
                NotifyPropertyChanged("AccountNameView");
            }
        }

        public string AccountImageURLView
        {
            get { return _accountImageURLView; }
            set
            {
                _accountImageURLView = value;
                NotifyPropertyChanged("AccountImageURLView");
            }
        }

        public bool SameAccountView
        {
            get { return _sameAccountView; }
            set
            {
                _sameAccountView = value;
                NotifyPropertyChanged("SameAccountView");
            }
        }

        public bool ReuseAccountView
        {
            get { return _reuseAccountView; }
            set
            {
                _reuseAccountView = value;
                NotifyPropertyChanged("ReuseAccountView");
            }
        }

        public NovaPDFUtils.NovaUtil.ComboData OAuthEmailTypeView
        {
            get { return _oauthEmailTypeView; }
            set
            {
                _oauthEmailTypeView = value;
                // Overwrites PredefinedSelectedValue with the provider's index, for example "1"
                // for the second entry.
                this.PredefinedSelectedValue = _oauthEmailTypeView.Index.ToString();
                NotifyPropertyChanged("OAuthEmailTypeView");
            }
        }

        public List<NovaPDFUtils.NovaUtil.ComboData> OAuthEmailTypeListView
        {
            get { return _oauthEmailTypeListView; }
            set
            {
                _oauthEmailTypeListView = value;
                NotifyPropertyChanged("OAuthEmailTypeListView");
            }
        }
    }

    /// <summary>
    /// Multi-binding converter that expects the image URL at position 0 and the same-account flag
    /// at position 1. It returns a BitmapImage only when the flag is true and the URL is non-empty.
    /// Otherwise, including while either binding is still unset, it returns an empty string.
    /// </summary>
    public class AccountImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[0] != DependencyProperty.UnsetValue &&
                values[1] != DependencyProperty.UnsetValue)
            {
                string imageUrl = values[0] as string;
                bool sameAccount = (bool)values[1];

                if (sameAccount && !string.IsNullOrEmpty(imageUrl))
                {
                    // Uri(string) accepts only absolute URIs, so a relative path here throws
                    // UriFormatException.
                    return new BitmapImage(new Uri(imageUrl));
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// One-way only: returns an array of two nulls.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[2];
        }
    }

    /// <summary>
    /// Shows the stored account name when the same-account flag is true and the name is non-empty.
    /// Otherwise it shows the NoAccountLabel text.
    /// </summary>
    public class AccountNameConverter : IMultiValueConverter
    {
        ResourceDictionary resources = new ResourceDictionary();

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Loaded on the first Convert call and then reused by this converter instance.
            if (resources.Source == null)
            {
                resources.Source = new Uri("/NovaPDFComponent;component/EmailOAuthComponent/emailoauthresources.xaml", UriKind.RelativeOrAbsolute);
            }

            if (values[0] != DependencyProperty.UnsetValue &&
                values[1] != DependencyProperty.UnsetValue)
            {
                string accountName = values[0] as string;
                bool sameAccount = (bool)values[1];

                if (sameAccount && !string.IsNullOrEmpty(accountName))
                {
                    return accountName;
                }
            }

            return resources["NoAccountLabel"].ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[2];
        }
    }

    /// <summary>
    /// Maps an AccountUsageType to a radio-button state, with the ConverterParameter "Ask", "Reuse"
    /// or "Same" naming the button. Convert is true only when the type matches that button. For
    /// example, DifferentAccountReuse gives true with "Reuse" and false with "Same".
    /// </summary>
    public class AccountUsageTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                string targetValue = parameter as string;
                AccountUsageType usageType = (AccountUsageType)value;
                if ((usageType == AccountUsageType.DifferentAccountAsk && targetValue == "Ask") ||
                    (usageType == AccountUsageType.DifferentAccountReuse && targetValue == "Reuse") ||
                    (usageType == AccountUsageType.SameAccount && targetValue == "Same"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A checked button returns the type its parameter names. An unchecked button, an unknown
        /// parameter or an unset value all return DifferentAccountReuse.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                string targetValue = parameter as string;
                bool checkedNess = (bool)value;
                if (checkedNess && targetValue == "Ask")
                {
                    return AccountUsageType.DifferentAccountAsk;
                }
                else if (checkedNess && targetValue == "Reuse")
                {
                    return AccountUsageType.DifferentAccountReuse;
                }
                else if (checkedNess && targetValue == "Same")
                {
                    return AccountUsageType.SameAccount;
                }
            }

            return AccountUsageType.DifferentAccountReuse;
        }
    }

    /// <summary>
    /// EmailOAuthComponent preset
    /// </summary>
    [Serializable]
    public class EmailOAuthPreset : Preset
    {
        /// <summary>
        /// Field-backed settings with no change notification. The component copies them in and out,
        /// and as the class is [Serializable], these fields are included when it is serialized.
        /// </summary>
        bool _compress;
        bool _changeExtension;
        bool _attachPDF;
        bool _attachOtherFiles;

        string _otherFiles;

        string _subject;

        string _body;

        string _extensionText;

        string _toAddress;

        string _ccAddress;

        string _bccAddress;

        bool _passwordProtection;

        /// <summary>
        /// Holds the password in the encrypted form written by InternalStoreData.
        /// </summary>
        string _zipPassword;

        bool _sendAsText;

        string _accountName;

        string _accountImageURL;

        AccountUsageType _accountType;

        OAuthEmailType _oauthEmail;

        bool _reuseAccount;

        /// <summary>
        /// Constructor
        /// </summary>
        public EmailOAuthPreset()
        {
            this.Component = new Guid("{24B5C884-21B8-4825-A400-F9E3E3C969B0}");
        }

        /// <summary>
        /// Copy constructor that copies the base data, then each setting field by field. The cast
        /// expects the source to be an EmailOAuthPreset. ZipPassword is copied still encrypted.
        /// </summary>
        public EmailOAuthPreset(Preset fromPreset)
            : base(fromPreset)
        {
            this.Component = new Guid("{24B5C884-21B8-4825-A400-F9E3E3C969B0}");
            EmailOAuthPreset srcPreset = fromPreset as EmailOAuthPreset;
            this.Compress = srcPreset.Compress;
            this.ChangeExtension = srcPreset.ChangeExtension;
            this.AttachPDF = srcPreset.AttachPDF;
            this.AttachOtherFiles = srcPreset.AttachOtherFiles;
            this.OtherFiles = srcPreset.OtherFiles;

            this.Subject = srcPreset.Subject;
            this.Body = srcPreset.Body;

            this.ExtensionText = srcPreset.ExtensionText;

            this.ToAddress = srcPreset.ToAddress;
            this.CCAddress = srcPreset.CCAddress;
            this.BCCAddress = srcPreset.BCCAddress;

            this.PasswordProtection = srcPreset.PasswordProtection;
            this.ZipPassword = srcPreset.ZipPassword;

            this.SendAsText = srcPreset.SendAsText;
            this.AccountName = srcPreset.AccountName;
            this.AccountImageURL = srcPreset.AccountImageURL;
            this.AccountType = srcPreset.AccountType;

            this.OAuthEmail = srcPreset.OAuthEmail;
            this.ReuseAccount = srcPreset.ReuseAccount;
        }

        /// <summary>
        /// Factory settings: PDF attached, send as text on, "txt" extension and Gmail provider.
        /// AccountType is DifferentAccountReuse with ReuseAccount true, which InternalLoadData
        /// shows as same-account off and reuse on.
        /// </summary>
        public override void Default()
        {
            this.Compress = false;
            this.ChangeExtension = false;
            this.AttachPDF = true;
            this.AttachOtherFiles = false;

            this.OtherFiles = "";

            this.Subject = "";
            this.Body = "";

            this.ExtensionText = "txt";

            this.ToAddress = "";
            this.CCAddress = "";
            this.BCCAddress = "";

            this.PasswordProtection = false;
            this.ZipPassword = string.Empty;

            this.SendAsText = true;
            this.AccountName = string.Empty;
            this.AccountImageURL = string.Empty;
            this.AccountType = AccountUsageType.DifferentAccountReuse;

            this.OAuthEmail = OAuthEmailType.Gmail;
            this.ReuseAccount = true;
        }

        public bool Compress
        {
            get { return _compress; }
            set
            {
                _compress = value;
            }
        }

        public bool ChangeExtension
        {
            get { return _changeExtension; }
            set
            {
                _changeExtension = value;
            }
        }

        public bool AttachPDF
        {
            get { return _attachPDF; }
            set
            {
                _attachPDF = value;
            }
        }

        public bool AttachOtherFiles
        {
            get { return _attachOtherFiles; }
            set
            {
                _attachOtherFiles = value;
            }
        }

        public string OtherFiles
        {
            get { return _otherFiles; }
            set
            {
                _otherFiles = value;
            }
        }

        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
            }
        }

        public string Body
        {
            get { return _body; }
            set
            {
                _body = value;
            }
        }

        public string ExtensionText
        {
            get { return _extensionText; }
            set
            {
                _extensionText = value;
            }
        }

        public string ToAddress
        {
            get { return _toAddress; }
            set
            {
                _toAddress = value;
            }
        }

        public string CCAddress
        {
            get { return _ccAddress; }
            set
            {
                _ccAddress = value;
            }
        }

        public string BCCAddress
        {
            get { return _bccAddress; }
            set
            {
                _bccAddress = value;
            }
        }

        public bool PasswordProtection
        {
            get { return _passwordProtection; }
            set
            {
                _passwordProtection = value;
            }
        }

        public string ZipPassword
        {
            get { return _zipPassword; }
            set
            {
                _zipPassword = value;
            }
        }

        public bool SendAsText
        {
            get { return _sendAsText; }
            set
            {
                _sendAsText = value;
            }
        }

        public string AccountName
        {
            get { return _accountName; }
            set
            {
                _accountName = value;
            }
        }

        public string AccountImageURL
        {
            get { return _accountImageURL; }
            set
            {
                _accountImageURL = value;
            }
        }

        public AccountUsageType AccountType
        {
            get { return _accountType; }
            set
            {
                _accountType = value;
            }
        }

        public OAuthEmailType OAuthEmail
        {
            get { return _oauthEmail; }
            set
            {
                _oauthEmail = value;
            }
        }

        public bool ReuseAccount
        {
            get { return _reuseAccount; }
            set
            {
                _reuseAccount = value;
            }
        }
    }
}
