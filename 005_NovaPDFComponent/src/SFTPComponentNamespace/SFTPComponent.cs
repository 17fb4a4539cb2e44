/*
 * Binds the settings of an SFTP transfer (source file and account, server, port, credentials, key
 * file, allowed authentications, ciphers, MACs, compressions, retry and wait options) to a WPF
 * view, and moves them in and out of a serializable preset. SFTPComponent keeps one notifying View
 * property per setting. InternalLoadData copies an SFTPPreset into those properties and decrypts
 * the three passwords. InternalStoreData copies them back, encrypts the passwords and rebuilds the
 * preset's four feature lists from fresh FeatureInfo copies. The four ObservableCollections must
 * already exist before a load, because loading clears and refills them; InitFeatures is what
 * creates them.
 */
using WAFramework;
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Globalization;
using CryptUtil;

namespace NovaPDFComponent.SFTPComponentNamespace
{
    /// <summary>
    /// Holds an editable copy of the settings while the view is open. The preset itself is read
    /// only in InternalLoadData and written only in InternalStoreData, so edits made in the view
    /// reach the preset only when data is stored.
    /// </summary>
    public class SFTPComponent : WAFramework.Component
    {
        /// <summary>
        /// Resource dictionary loaded from the component's XAML in the constructor. Setting Source
        /// makes WPF load the dictionary at once, so a missing or malformed resource fails when the
        /// component is created.
        /// </summary>
        private ResourceDictionary _resources;

        #region "Properties"

        /// <summary>
        /// Backing fields for the View properties below. Each one is written only through its
        /// property, so every write raises both change notifications.
        /// </summary>
        private bool _useOriginalSourceFileView;
        
        private bool _keepFileNameView;
        
        private String _sourceFileView;
        
        private String _sourceUsernameView;
        
        /// <summary>
        /// Holds plain text while the view is open. The preset keeps this value only in encrypted
        /// form.
        /// </summary>
        private String _sourcePasswordView;
        
        private String _destinationFolderView;
        
        private String _destinationFileView;
        
        private String _serverView;
        
        private int _portView;

        private String _usernameView;
        
        private String _passwordView;
        
        private bool _usePrivateKeyView;
        
        private bool _uploadSpeedCheckView;
        
        private int _uploadSpeedView;
        
        private int _timeoutView;
        
        private String _keyFileNameView;
        
        private String _keyFilePasswordView;
        
        /// <summary>
        /// Editable copies of the preset's feature lists. They stay null until InitFeatures creates
        /// them and fills them with defaults.
        /// </summary>
        private ObservableCollection<FeatureInfo> _authenticationsListView;
        private ObservableCollection<FeatureInfo> _ciphersListView;

        private ObservableCollection<FeatureInfo> _macsListView;

        private ObservableCollection<FeatureInfo> _compressionsListView;
                
        /// <summary>
        /// Retry and wait settings. Each flag is stored alongside its number, and the number is
        /// kept even when the flag is off.
        /// </summary>
        private bool _retryView;

        private int _retryValueView;
                
        private bool _waitView;

        private int _waitValueView;


        #region UseOriginalSourceFileView

        /// <summary>
        /// Every setter below assigns its field and then calls NotifyPropertyChanged and OnRefresh
        /// with the property's own name. It does this even when the value is unchanged. The string
        /// must match the property name exactly, or listeners keyed on that name miss the change.
        /// SFTPPreset.Default sets this flag to true.
        /// </summary>
        public bool UseOriginalSourceFileView
        {
            get
            {
                return _useOriginalSourceFileView;
            }
            set
            {
                _useOriginalSourceFileView = value;
                NotifyPropertyChanged("UseOriginalSourceFileView");
                OnRefresh("UseOriginalSourceFileView");
            }
        }
        #endregion

        #region KeepFileNameView

        /// <summary>
        /// SFTPPreset.Default sets this to true.
        /// </summary>
        public bool KeepFileNameView
        {
            get
            {
                return _keepFileNameView;
            }
            set
            {
                _keepFileNameView = value;
                NotifyPropertyChanged("KeepFileNameView");
                OnRefresh("KeepFileNameView");
            }
        }
        #endregion


        #region SourceFileView

        /// <summary>
        /// Stored unchanged in SFTPPreset.SourceFile. It defaults to an empty string.
        /// </summary>
        public String SourceFileView
        {
            get
            {
                return _sourceFileView;
            }
            set
            {
                _sourceFileView = value;
                NotifyPropertyChanged("SourceFileView");
                OnRefresh("SourceFileView");
            }
        }
        #endregion

        #region SourceUsernameView

        /// <summary>
        /// Paired with SourcePasswordView. The user name is stored as plain text, and only the
        /// password is encrypted.
        /// </summary>
        public String SourceUsernameView
        {
            get
            {
                return _sourceUsernameView;
            }
            set
            {
                _sourceUsernameView = value;
                NotifyPropertyChanged("SourceUsernameView");
                OnRefresh("SourceUsernameView");
            }
        }
        #endregion

        #region SourcePasswordView

        /// <summary>
        /// Holds the decrypted text after a load. InternalStoreData encrypts it again, so the
        /// preset never stores this value as it appears here.
        /// </summary>
        public String SourcePasswordView
        {
            get
            {
                return _sourcePasswordView;
            }
            set
            {
                _sourcePasswordView = value;
                NotifyPropertyChanged("SourcePasswordView");
                OnRefresh("SourcePasswordView");
            }
        }
        #endregion



        #region DestinationFolderView

        /// <summary>
        /// Copied to and from SFTPPreset.DestinationFolder unchanged.
        /// </summary>
        public String DestinationFolderView
        {
            get
            {
                return _destinationFolderView;
            }
            set
            {
                _destinationFolderView = value;
                NotifyPropertyChanged("DestinationFolderView");
                OnRefresh("DestinationFolderView");
            }
        }
        #endregion

        #region DestinationFileView

        /// <summary>
        /// Copied to and from SFTPPreset.DestinationFile unchanged.
        /// </summary>
        public String DestinationFileView
        {
            get
            {
                return _destinationFileView;
            }
            set
            {
                _destinationFileView = value;
                NotifyPropertyChanged("DestinationFileView");
                OnRefresh("DestinationFileView");
            }
        }
        #endregion


        #region ServerView

        /// <summary>
        /// Server name or address as typed. No parsing or validation happens in this class.
        /// </summary>
        public String ServerView
        {
            get
            {
                return _serverView;
            }
            set
            {
                _serverView = value;
                NotifyPropertyChanged("ServerView");
                OnRefresh("ServerView");
            }
        }
        #endregion

        #region PortView

        /// <summary>
        /// SFTPPreset.Default sets this to 22. There is no range check here, so any int the view
        /// supplies is stored.
        /// </summary>
        public int PortView
        {
            get
            {
                return _portView;
            }
            set
            {
                _portView = value;
                NotifyPropertyChanged("PortView");
                OnRefresh("PortView");
            }
        }
        #endregion

        #region UsernameView

        /// <summary>
        /// Login name for the server. It is stored as plain text, unlike PasswordView.
        /// </summary>
        public String UsernameView
        {
            get
            {
                return _usernameView;
            }
            set
            {
                _usernameView = value;
                NotifyPropertyChanged("UsernameView");
                OnRefresh("UsernameView");
            }
        }
        #endregion

        #region PasswordView

        /// <summary>
        /// Plain-text server password while the view is open. It is encrypted with NovaCryptUtil on
        /// store and decrypted on load.
        /// </summary>
        public String PasswordView
        {
            get
            {
                return _passwordView;
            }
            set
            {
                _passwordView = value;
                NotifyPropertyChanged("PasswordView");
                OnRefresh("PasswordView");
            }
        }
        #endregion



        #region UsePrivateKeyView

        /// <summary>
        /// SFTPPreset.Default sets this to false. KeyFileNameView and KeyFilePasswordView are
        /// stored whatever this flag says.
        /// </summary>
        public bool UsePrivateKeyView
        {
            get
            {
                return _usePrivateKeyView;
            }
            set
            {
                _usePrivateKeyView = value;
                NotifyPropertyChanged("UsePrivateKeyView");
                OnRefresh("UsePrivateKeyView");
            }
        }
        #endregion

        #region UploadSpeedCheckView

        /// <summary>
        /// SFTPPreset.Default sets this to false. UploadSpeedView is saved separately, whether this
        /// flag is set or not.
        /// </summary>
        public bool UploadSpeedCheckView
        {
            get
            {
                return _uploadSpeedCheckView;
            }
            set
            {
                _uploadSpeedCheckView = value;
                NotifyPropertyChanged("UploadSpeedCheckView");
                OnRefresh("UploadSpeedCheckView");
            }
        }
        #endregion

        #region UploadSpeedView

        /// <summary>
        /// SFTPPreset.Default sets this to 200. There is no range check here.
        /// </summary>
        public int UploadSpeedView
        {
            get
            {
                return _uploadSpeedView;
            }
            set
            {
                _uploadSpeedView = value;
                NotifyPropertyChanged("UploadSpeedView");
                OnRefresh("UploadSpeedView");
            }
        }
        #endregion

        #region TimeoutView

        /// <summary>
        /// SFTPPreset.Default sets this to 30. The value is stored as given.
        /// </summary>
        public int TimeoutView
        {
            get
            {
                return _timeoutView;
            }
            set
            {
                _timeoutView = value;
                NotifyPropertyChanged("TimeoutView");
                OnRefresh("TimeoutView");
            }
        }
        #endregion


        #region KeyFileNameView

        /// <summary>
        /// Key file path as entered. It is stored unchanged in SFTPPreset.KeyFileName.
        /// </summary>
        public String KeyFileNameView
        {
            get
            {
                return _keyFileNameView;
            }
            set
            {
                _keyFileNameView = value;
                NotifyPropertyChanged("KeyFileNameView");
                OnRefresh("KeyFileNameView");
            }
        }
        #endregion

        #region KeyFilePasswordView

        /// <summary>
        /// Plain text while editing. It is encrypted with the same NovaCryptUtil key constant as
        /// the other two passwords.
        /// </summary>
        public String KeyFilePasswordView
        {
            get
            {
                return _keyFilePasswordView;
            }
            set
            {
                _keyFilePasswordView = value;
                NotifyPropertyChanged("KeyFilePasswordView");
                OnRefresh("KeyFilePasswordView");
            }
        }
        #endregion

        #region AuthenticationsListView

        /// <summary>
        /// Replacing the collection raises notifications. Adding, removing or toggling items inside
        /// it does not go through this setter; SaveAuthentications raises the same two
        /// notifications for those in-place edits.
        /// </summary>
        public ObservableCollection<FeatureInfo> AuthenticationsListView
        {
            get
            {
                return _authenticationsListView;
            }
            set
            {
                _authenticationsListView = value;
                NotifyPropertyChanged("AuthenticationsListView");
                OnRefresh("AuthenticationsListView");
            }
        }
        #endregion

        #region CiphersListView

        /// <summary>
        /// Same pattern as AuthenticationsListView; SaveCiphers re-raises its notifications.
        /// </summary>
        public ObservableCollection<FeatureInfo> CiphersListView
        {
            get
            {
                return _ciphersListView;
            }
            set
            {
                _ciphersListView = value;
                NotifyPropertyChanged("CiphersListView");
                OnRefresh("CiphersListView");
            }
        }
        #endregion

        #region MACsListView

        /// <summary>
        /// Same pattern as AuthenticationsListView; SaveMACs re-raises its notifications.
        /// </summary>
        public ObservableCollection<FeatureInfo> MACsListView
        {
            get
            {
                return _macsListView;
            }
            set
            {
                _macsListView = value;
                NotifyPropertyChanged("MACsListView");
                OnRefresh("MACsListView");
            }
        }
        #endregion

        #region CompressionsListView

        /// <summary>
        /// Same pattern as AuthenticationsListView; SaveCompressions re-raises its notifications.
        /// </summary>
        public ObservableCollection<FeatureInfo> CompressionsListView
        {
            get
            {
                return _compressionsListView;
            }
            set
            {
                _compressionsListView = value;
                NotifyPropertyChanged("CompressionsListView");
                OnRefresh("CompressionsListView");
            }
        }
        #endregion

        #region RetryView

        /// <summary>
        /// SFTPPreset.Default sets this to true.
        /// </summary>
        public bool RetryView
        {
            get
            {
                return _retryView;
            }
            set
            {
                _retryView = value;
                NotifyPropertyChanged("RetryView");
                OnRefresh("RetryView");
            }
        }
        #endregion

        #region RetryValueView

        /// <summary>
        /// SFTPPreset.Default sets this to 5.
        /// </summary>
        public int RetryValueView
        {
            get
            {
                return _retryValueView;
            }
            set
            {
                _retryValueView = value;
                NotifyPropertyChanged("RetryValueView");
                OnRefresh("RetryValueView");
            }
        }
        #endregion

        #region WaitView

        /// <summary>
        /// SFTPPreset.Default sets this to false.
        /// </summary>
        public bool WaitView
        {
            get
            {
                return _waitView;
            }
            set
            {
                _waitView = value;
                NotifyPropertyChanged("WaitView");
                OnRefresh("WaitView");
            }
        }
        #endregion

        #region WaitValueView

        /// <summary>
        /// SFTPPreset.Default sets this to 60.
        /// </summary>
        public int WaitValueView
        {
            get
            {
                return _waitValueView;
            }
            set
            {
                _waitValueView = value;
                NotifyPropertyChanged("WaitValueView");
                OnRefresh("WaitValueView");
            }
        }
        #endregion

        #endregion //END: Properties

        public SFTPComponent() : base()
        {
            // SFTPPreset sets its Component from the same constant, which ties each preset to this
            // component.
            GUID = new Guid(SFTPComponent.COM_GUID);
            _resources = new ResourceDictionary();
            // Relative pack URI into the NovaPDFComponent assembly. The dictionary loads as soon
            // as Source is assigned.
            _resources.Source = new Uri("/NovaPDFComponent;component/SFTPComponent/sftpresources.xaml", UriKind.Relative);
        }

        /// <summary>
        /// Used for both the component's GUID and every SFTPPreset's Component field, so changing
        /// it changes both at once.
        /// </summary>
        public const String COM_GUID = "{AA1828A2-B2A2-493F-91B6-D366D2E7D2D0}";

        /// <summary>
        /// Creates the default feature collections. InternalLoadData calls Clear on them and needs
        /// them to be non-null.
        /// </summary>
        protected override void InternalInitView()
        {
            InitFeatures();
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            // CurrentPreset must be an SFTPPreset. For any other type the as-cast gives null, and
            // the first property read throws NullReferenceException.
            SFTPPreset temp = CurrentPreset as SFTPPreset;

            UseOriginalSourceFileView = temp.UseOriginalSourceFile;
            KeepFileNameView = temp.KeepFileName;
            SourceFileView = temp.SourceFile;
            SourceUsernameView = temp.SourceUsername;
            // The preset stores passwords encrypted. Decrypting here gives the view plain text,
            // and InternalStoreData reverses this with the same key constant.
            SourcePasswordView = NovaCryptUtil.DecryptString(temp.SourcePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            DestinationFolderView = temp.DestinationFolder;
            DestinationFileView = temp.DestinationFile;
            ServerView = temp.Server;
            PortView = temp.Port;
            UsernameView = temp.Username;
            PasswordView = NovaCryptUtil.DecryptString(temp.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            UsePrivateKeyView = temp.UsePrivateKey;
            UploadSpeedCheckView = temp.UploadSpeedCheck;
            UploadSpeedView = temp.UploadSpeed;
            TimeoutView = temp.Timeout;
            KeyFileNameView = temp.KeyFileName;
            KeyFilePasswordView = NovaCryptUtil.DecryptString(temp.KeyFilePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            // Clears the collection rather than replacing it, so anything bound to the existing
            // instance stays attached and sees the reload as a reset of its items.
            AuthenticationsListView.Clear();
            // Adds copies of the preset's FeatureInfo objects. InternalStoreData later
            // writes fresh copies back into the preset's lists.
            foreach (FeatureInfo feature in temp.AuthenticationsList)
            {
                AuthenticationsListView.Add(new FeatureInfo(feature));
            }
            CiphersListView.Clear();
            foreach (FeatureInfo cipher in temp.CiphersList)
            {
                CiphersListView.Add(new FeatureInfo(cipher));
            }
            MACsListView.Clear();
            foreach (FeatureInfo mac in temp.MACsList)
            {
                MACsListView.Add(new FeatureInfo(mac));
            }
            CompressionsListView.Clear();
            foreach (FeatureInfo comp in temp.CompressionsList)
            {
                CompressionsListView.Add(new FeatureInfo(comp));
            }

            // These come last only by layout; they do not depend on the lists.
            RetryView = temp.Retry;
            RetryValueView = temp.RetryValue;
            WaitView = temp.Wait;
            WaitValueView = temp.WaitValue;
        }

        /// <summary>
        /// Creates and fills each collection only while it is still null, so calling this again
        /// keeps any edits. Every entry starts with IsSupported true, and list order follows
        /// insertion: 3 authentications, 16 ciphers starting with aes256-ctr, 8 MACs and 2
        /// compressions. The names and order are the same as in SFTPPreset.InitFeatures.
        /// </summary>
        private void InitFeatures()
        {
            if (AuthenticationsListView == null)
            {
                AuthenticationsListView = new ObservableCollection<FeatureInfo>();

                AuthenticationsListView.Add(new FeatureInfo("publickey", true));
                AuthenticationsListView.Add(new FeatureInfo("password", true));
                AuthenticationsListView.Add(new FeatureInfo("keyboard-interactive", true));
            }
            if (CiphersListView == null)
            {
                CiphersListView = new ObservableCollection<FeatureInfo>();

                CiphersListView.Add(new FeatureInfo("aes256-ctr", true));
                CiphersListView.Add(new FeatureInfo("3des-cbc", true));
                CiphersListView.Add(new FeatureInfo("aes128-cbc", true));
                CiphersListView.Add(new FeatureInfo("aes192-cbc", true));
                CiphersListView.Add(new FeatureInfo("aes256-cbc", true));
                CiphersListView.Add(new FeatureInfo("blowfish-cbc", true));
                CiphersListView.Add(new FeatureInfo("twofish-cbc", true));
                CiphersListView.Add(new FeatureInfo("twofish192-cbc", true));
                CiphersListView.Add(new FeatureInfo("twofish128-cbc", true));
                CiphersListView.Add(new FeatureInfo("twofish256-cbc", true));
                CiphersListView.Add(new FeatureInfo("arcfour", true));
                CiphersListView.Add(new FeatureInfo("arcfour128", true));
                CiphersListView.Add(new FeatureInfo("arcfour256", true));
                CiphersListView.Add(new FeatureInfo("cast128-cbc", true));
                CiphersListView.Add(new FeatureInfo("aes128-ctr", true));
                CiphersListView.Add(new FeatureInfo("aes192-ctr", true));
            }
            if (MACsListView == null)
            {
                MACsListView = new ObservableCollection<FeatureInfo>();

                MACsListView.Add(new FeatureInfo("hmac-md5", true));
                MACsListView.Add(new FeatureInfo("hmac-sha1", true));
                MACsListView.Add(new FeatureInfo("hmac-sha2-256", true));
                MACsListView.Add(new FeatureInfo("hmac-sha2-256-96", true));
                MACsListView.Add(new FeatureInfo("hmac-ripemd160", true));
                MACsListView.Add(new FeatureInfo("hmac-ripemd160@openssh.com", true));
                MACsListView.Add(new FeatureInfo("hmac-md5-96", true));
                MACsListView.Add(new FeatureInfo("hmac-sha1-96", true));
            }

            if (CompressionsListView == null)
            {
                CompressionsListView = new ObservableCollection<FeatureInfo>();

                CompressionsListView.Add(new FeatureInfo("none", true));
                CompressionsListView.Add(new FeatureInfo("zlib", true));
            }
        }

        /// <summary>
        /// Raises the same two notifications as the AuthenticationsListView setter without
        /// replacing the collection, so listeners learn about changes made to its items in place.
        /// Nothing is written to the preset here; that happens in InternalStoreData.
        /// </summary>
        public void SaveAuthentications()
        {
            NotifyPropertyChanged("AuthenticationsListView");
            OnRefresh("AuthenticationsListView");
        }

        /// <summary>
        /// Re-raises the CiphersListView notifications, as SaveAuthentications does for
        /// authentications.
        /// </summary>
        public void SaveCiphers()
        {
            NotifyPropertyChanged("CiphersListView");
            OnRefresh("CiphersListView");
        }

        /// <summary>
        /// Re-raises the MACsListView notifications without touching the preset.
        /// </summary>
        public void SaveMACs()
        {
            NotifyPropertyChanged("MACsListView");
            OnRefresh("MACsListView");
        }

        /// <summary>
        /// Re-raises the CompressionsListView notifications without touching the preset.
        /// </summary>
        public void SaveCompressions()
        {
            NotifyPropertyChanged("CompressionsListView");
            OnRefresh("CompressionsListView");
        }

        /// <summary>
        /// Mirror of InternalLoadData. It writes every View property back into CurrentPreset after
        /// the base class has stored its own data.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            // Same requirement as in InternalLoadData: a preset of any other type leaves temp null
            // and the next line throws.
            SFTPPreset temp = CurrentPreset as SFTPPreset;

            temp.UseOriginalSourceFile = UseOriginalSourceFileView;
            temp.KeepFileName = KeepFileNameView;
            temp.SourceFile = SourceFileView;
            temp.SourceUsername = SourceUsernameView;
            // Encrypts with the same key constant used for decryption on load. The three password
            // fields are the only ones transformed.
            temp.SourcePassword = NovaCryptUtil.EncryptString(SourcePasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            temp.DestinationFolder = DestinationFolderView;
            temp.DestinationFile = DestinationFileView;
            temp.Server = ServerView;
            temp.Port = PortView;
            temp.Username = UsernameView;
            temp.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            temp.UsePrivateKey = UsePrivateKeyView;
            temp.UploadSpeedCheck = UploadSpeedCheckView;
            temp.UploadSpeed = UploadSpeedView;
            temp.Timeout = TimeoutView;
            temp.KeyFileName = KeyFileNameView;
            temp.KeyFilePassword = NovaCryptUtil.EncryptString(KeyFilePasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);

            // The preset's lists are cleared and refilled rather than replaced, so the preset
            // keeps the same list instances. Each entry is a new FeatureInfo, so later edits in
            // the view do not change the stored preset.
            temp.AuthenticationsList.Clear();
            foreach (FeatureInfo feature in AuthenticationsListView)
            {
                temp.AuthenticationsList.Add(new FeatureInfo { Name = feature.Name, IsSupported = feature.IsSupported});
            }
            temp.CiphersList.Clear();
            foreach (FeatureInfo cipher in CiphersListView)
            {
                temp.CiphersList.Add(new FeatureInfo { Name = cipher.Name, IsSupported = cipher.IsSupported });
            }
            temp.MACsList.Clear();
            foreach (FeatureInfo mac in MACsListView)
            {
                temp.MACsList.Add(new FeatureInfo { Name = mac.Name, IsSupported = mac.IsSupported });
            }
            // temp.CompressionsList must be non-null here. The parameterless SFTPPreset
            // constructor does not create it; Default and the copying constructor do.
            temp.CompressionsList.Clear();
            foreach (FeatureInfo comp in CompressionsListView)
            {
                temp.CompressionsList.Add(new FeatureInfo { Name = comp.Name, IsSupported = comp.IsSupported });
            }

            temp.Retry = RetryView;
            temp.RetryValue = RetryValueView;
            temp.Wait = WaitView;
            temp.WaitValue = WaitValueView;
        }

        /// <summary>
        /// Default is what fills in the settings and lists. Without it the bare constructor leaves
        /// CompressionsList null and the other three lists empty.
        /// </summary>
        public override WAFramework.Preset CreateDefaultPresetInstance()
        {
            SFTPPreset defaultPreset = new SFTPPreset();
            defaultPreset.Default();

            return defaultPreset;
        }

        /// <summary>
        /// Matches the type that InternalLoadData and InternalStoreData cast CurrentPreset to.
        /// </summary>
        public override Type GetPresetType()
        {
            return typeof(SFTPPreset);
        }
    }

    /// <summary>
    /// Returns true only when both values are set ints, the first greater than 1 and the second
    /// greater than 0. For example, {3, 1} gives true, while {3, 0} and {1, 1} give false. A null
    /// array, a null entry or UnsetValue gives false.
    /// </summary>
    public class UpConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                // UnsetValue appears while a binding has no value yet, and checking for it first
                // keeps it away from the int casts. Any other non-int value still throws on the
                // cast, and the array needs at least two elements.
                if (values[0] != null && values[1] != null && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                {
                    if ((int)values[0] > 1 && (int)values[1] > 0)
                        return true;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns an array with two null slots, one for each bound value. Nothing is derived from
        /// value.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[2];
        }
    }

    /// <summary>
    /// Returns true when the first value is greater than 1, the second is at least 0, and the
    /// second plus 1 is less than the first. For {3, 1}, 2 &lt; 3 gives true; for {3, 2}, 3 &lt; 3
    /// gives false; {3, -1} gives false.
    /// </summary>
    public class DownConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values != null)
            {
                // Same guards as UpConverter: null or UnsetValue entries return false before any
                // cast, and a non-int still throws.
                if (values[0] != null && values[1] != null && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
                {
                    if ((int)values[0] > 1 && (int)values[1] + 1 < (int)values[0] && (int)values[1] >= 0)
                        return true;
                    return false;
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new object[2];
        }
    }

    /// <summary>
    /// A name-and-flag pair used both in the view's ObservableCollections and in the preset's
    /// Lists. Each property set raises PropertyChanged, so editing a single item updates the view
    /// without replacing the list.
    /// </summary>
    [Serializable]
    public class FeatureInfo : INotifyPropertyChanged
    {
        private String _name;

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private bool _isSupported;

        public bool IsSupported
        {
            get
            {
                return _isSupported;
            }
            set
            {
                _isSupported = value;
                NotifyPropertyChanged("IsSupported");
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// NonSerialized on the backing field keeps binary serialization of a preset from trying to
        /// serialize whatever handlers are subscribed to this event.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Does nothing when there are no subscribers, which is always the case for the copies
        /// stored in the preset until something subscribes.
        /// </summary>
        protected void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Used by the object initializers in InternalStoreData. A new item starts with an empty
        /// name and false.
        /// </summary>
        public FeatureInfo()
        {
            Name = String.Empty;
            IsSupported = false;
        }

        /// <summary>
        /// Copies only the two values, and the new object starts with no PropertyChanged
        /// subscribers. A null feature throws.
        /// </summary>
        public FeatureInfo(FeatureInfo feature)
        {
            Name = feature.Name;
            IsSupported = feature.IsSupported;
        }

        public FeatureInfo(string name, bool isSupported)
        {
            Name = name;
            IsSupported = isSupported;
        }
    }

    /// <summary>
    /// Stored form of the settings, with all three passwords kept encrypted. It raises no change
    /// notifications; SFTPComponent copies values in and out of it.
    /// </summary>
    [Serializable]
    public class SFTPPreset : Preset
    {
        #region "Properties"

                
        private bool _useOriginalSourceFile;
        
        private bool _keepFileName;
        
        private String _sourceFile;
        
        private String _sourceUsername;
        
        /// <summary>
        /// Encrypted string, as written by InternalStoreData with NovaCryptUtil.
        /// </summary>
        private String _sourcePassword;
        
        private String _destinationFolder;
        
        private String _destinationFile;
        
        private String _server;
        
        private int _port;

        private String _username;
        
        private String _password;
        
        private bool _usePrivateKey;
        
        private bool _uploadSpeedCheck;
        
        private int _uploadSpeed;
        
        private int _timeout;
        
        private String _keyFileName;
        
        private String _keyFilePassword;

        /// <summary>
        /// Plain Lists of FeatureInfo. The order of entries is kept exactly as the view had it when
        /// data was stored.
        /// </summary>
        private List<FeatureInfo> _authenticationsList;

        private List<FeatureInfo> _ciphersList;

        private List<FeatureInfo> _macsList;
        
        private List<FeatureInfo> _compressionsList;
                
        private bool _retry;

        private int _retryValue;
                
        private bool _wait;
        
        private int _waitValue;



        public bool UseOriginalSourceFile
        {
            get
            {
                return _useOriginalSourceFile;
            }
            set
            {
                _useOriginalSourceFile = value;
            }
        }

        public bool KeepFileName
        {
            get
            {
                return _keepFileName;
            }
            set
            {
                _keepFileName = value;
            }
        }

        public String SourceFile
        {
            get
            {
                return _sourceFile;
            }
            set
            {
                _sourceFile = value;
            }
        }

        public String SourceUsername
        {
            get
            {
                return _sourceUsername;
            }
            set
            {
                _sourceUsername = value;
            }
        }

        /// <summary>
        /// Returns the encrypted string. SFTPComponent decrypts it only when loading it into the
        /// view.
        /// </summary>
        public String SourcePassword
        {
            get
            {
                return _sourcePassword;
            }
            set
            {
                _sourcePassword = value;
            }
        }

        public String DestinationFolder
        {
            get
            {
                return _destinationFolder;
            }
            set
            {
                _destinationFolder = value;
            }
        }

        public String DestinationFile
        {
            get
            {
                return _destinationFile;
            }
            set
            {
                _destinationFile = value;
            }
        }

        public String Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
            }
        }

        /// <summary>
        /// Default 22. Any int is accepted.
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        public String Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        /// <summary>
        /// Encrypted, like SourcePassword and KeyFilePassword.
        /// </summary>
        public String Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        public bool UsePrivateKey
        {
            get
            {
                return _usePrivateKey;
            }
            set
            {
                _usePrivateKey = value;
            }
        }

        public bool UploadSpeedCheck
        {
            get
            {
                return _uploadSpeedCheck;
            }
            set
            {
                _uploadSpeedCheck = value;
            }
        }

        public int UploadSpeed
        {
            get
            {
                return _uploadSpeed;
            }
            set
            {
                _uploadSpeed = value;
            }
        }

        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        public String KeyFileName
        {
            get
            {
                return _keyFileName;
            }
            set
            {
                _keyFileName = value;
            }
        }

        public String KeyFilePassword
        {
            get
            {
                return _keyFilePassword;
            }
            set
            {
                _keyFilePassword = value;
            }
        }

        /// <summary>
        /// Setting this replaces the list. InitFeatures and InternalStoreData both add to whatever
        /// list is present, so it must be non-null first.
        /// </summary>
        public List<FeatureInfo> AuthenticationsList
        {
            get
            {
                return _authenticationsList;
            }
            set
            {
                _authenticationsList = value;
            }
        }

        public List<FeatureInfo> CiphersList
        {
            get
            {
                return _ciphersList;
            }
            set
            {
                _ciphersList = value;
            }
        }

        public List<FeatureInfo> MACsList
        {
            get
            {
                return _macsList;
            }
            set
            {
                _macsList = value;
            }
        }

        /// <summary>
        /// Left null by the parameterless constructor until Default or InitFeatures assigns it.
        /// </summary>
        public List<FeatureInfo> CompressionsList
        {
            get
            {
                return _compressionsList;
            }
            set
            {
                _compressionsList = value;
            }
        }

        public bool Retry
        {
            get
            {
                return _retry;
            }
            set
            {
                _retry = value;
            }
        }

        public int RetryValue
        {
            get
            {
                return _retryValue;
            }
            set
            {
                _retryValue = value;
            }
        }

        public bool Wait
        {
            get
            {
                return _wait;
            }
            set
            {
                _wait = value;
            }
        }

        public int WaitValue
        {
            get
            {
                return _waitValue;
            }
            set
            {
                _waitValue = value;
            }
        }
        #endregion

        /// <summary>
        /// Creates three empty lists but no CompressionsList and no default values. Call Default to
        /// get a usable preset.
        /// </summary>
        public SFTPPreset() : base() 
        {
            Component = new Guid(SFTPComponent.COM_GUID);
            AuthenticationsList = new List<FeatureInfo>();
            CiphersList = new List<FeatureInfo>();
            MACsList = new List<FeatureInfo>();
        }

        /// <summary>
        /// Adds to the existing AuthenticationsList but assigns new lists to the other three. A
        /// second call would therefore add three more authentication entries, while ciphers, MACs
        /// and compressions stay at 16, 8 and 2. Default empties every list before calling this.
        /// </summary>
        private void InitFeatures()
        {
            CompressionsList = new List<FeatureInfo>();

            AuthenticationsList.Add(new FeatureInfo("publickey", true));
            AuthenticationsList.Add(new FeatureInfo("password", true));
            AuthenticationsList.Add(new FeatureInfo("keyboard-interactive", true));

            CiphersList = new List<FeatureInfo>();

            CiphersList.Add(new FeatureInfo("aes256-ctr", true));
            CiphersList.Add(new FeatureInfo("3des-cbc", true));
            CiphersList.Add(new FeatureInfo("aes128-cbc", true));
            CiphersList.Add(new FeatureInfo("aes192-cbc", true));
            CiphersList.Add(new FeatureInfo("aes256-cbc", true));
            CiphersList.Add(new FeatureInfo("blowfish-cbc", true));
            CiphersList.Add(new FeatureInfo("twofish-cbc", true));
            CiphersList.Add(new FeatureInfo("twofish192-cbc", true));
            CiphersList.Add(new FeatureInfo("twofish128-cbc", true));
            CiphersList.Add(new FeatureInfo("twofish256-cbc", true));
            CiphersList.Add(new FeatureInfo("arcfour", true));
            CiphersList.Add(new FeatureInfo("arcfour128", true));
            CiphersList.Add(new FeatureInfo("arcfour256", true));
            CiphersList.Add(new FeatureInfo("cast128-cbc", true));
            CiphersList.Add(new FeatureInfo("aes128-ctr", true));
            CiphersList.Add(new FeatureInfo("aes192-ctr", true));

            MACsList = new List<FeatureInfo>();

            MACsList.Add(new FeatureInfo("hmac-md5", true));
            MACsList.Add(new FeatureInfo("hmac-sha1", true));
            MACsList.Add(new FeatureInfo("hmac-sha2-256", true));
            MACsList.Add(new FeatureInfo("hmac-sha2-256-96", true));
            MACsList.Add(new FeatureInfo("hmac-ripemd160", true));
            MACsList.Add(new FeatureInfo("hmac-ripemd160@openssh.com", true));
            MACsList.Add(new FeatureInfo("hmac-md5-96", true));
            MACsList.Add(new FeatureInfo("hmac-sha1-96", true));

            CompressionsList = new List<FeatureInfo>();

            CompressionsList.Add(new FeatureInfo("none", true));
            CompressionsList.Add(new FeatureInfo("zlib", true));
        }

        /// <summary>
        /// fromPreset must be an SFTPPreset; otherwise temp is null and the first read throws.
        /// </summary>
        public SFTPPreset(Preset fromPreset) : base(fromPreset) 
        {
            Component = new Guid(SFTPComponent.COM_GUID);
            
            SFTPPreset temp = fromPreset as SFTPPreset;

            UseOriginalSourceFile = temp.UseOriginalSourceFile;
            KeepFileName = temp.KeepFileName;
            SourceFile = temp.SourceFile;
            SourceUsername = temp.SourceUsername;
            // Passwords are copied still encrypted, with no decryption or re-encryption.
            SourcePassword = temp.SourcePassword;
            DestinationFolder = temp.DestinationFolder;
            DestinationFile = temp.DestinationFile;
            Server = temp.Server;
            Port = temp.Port;
            Username = temp.Username;
            Password = temp.Password;
            UsePrivateKey = temp.UsePrivateKey;
            UploadSpeedCheck = temp.UploadSpeedCheck;
            UploadSpeed = temp.UploadSpeed;
            Timeout = temp.Timeout;
            KeyFileName = temp.KeyFileName;
            KeyFilePassword = temp.KeyFilePassword;

            // The constructor chains to base(fromPreset) rather than this(), so the lists may
            // still be null here. Each list is created if needed and then filled with copies, so
            // the new preset shares no FeatureInfo with the source.
            if (AuthenticationsList == null)
            {
                AuthenticationsList = new List<FeatureInfo>();
            }
            foreach (FeatureInfo feature in temp.AuthenticationsList)
            {
                AuthenticationsList.Add(new FeatureInfo(feature));
            }
            if (CiphersList == null)
            {
                CiphersList = new List<FeatureInfo>();
            }
            foreach (FeatureInfo cipher in temp.CiphersList)
            {
                CiphersList.Add(new FeatureInfo(cipher));
            }
            if (MACsList == null)
            {
                MACsList = new List<FeatureInfo>();
            }
            foreach (FeatureInfo mac in temp.MACsList)
            {
                MACsList.Add(new FeatureInfo(mac));
            }
            if (CompressionsList == null)
            {
                CompressionsList = new List<FeatureInfo>();
            }
            foreach (FeatureInfo comp in temp.CompressionsList)
            {
                CompressionsList.Add(new FeatureInfo(comp));
            }

            Retry = temp.Retry;
            RetryValue = temp.RetryValue;
            Wait = temp.Wait;
            WaitValue = temp.WaitValue;
        }


        /// <summary>
        /// Resets every setting, for example Port 22, Timeout 30, UploadSpeed 200, Retry true with
        /// RetryValue 5, and Wait false with WaitValue 60.
        /// </summary>
        public override void Default()
        {
            UseOriginalSourceFile = true;
            KeepFileName = true;
            SourceFile = String.Empty;
            SourceUsername = String.Empty;
            SourcePassword = String.Empty;
            DestinationFolder = String.Empty;
            DestinationFile = String.Empty;
            Server = String.Empty;
            Port = 22;
            Username = String.Empty;
            Password = String.Empty;
            UsePrivateKey = false;
            UploadSpeedCheck = false;
            UploadSpeed = 200;
            Timeout = 30;
            KeyFileName = String.Empty;
            KeyFilePassword = String.Empty;
            // Fresh empty lists must exist before InitFeatures runs, because it appends the
            // authentications to the existing list instead of creating one.
            AuthenticationsList = new List<FeatureInfo>();
            CiphersList = new List<FeatureInfo>();
            MACsList = new List<FeatureInfo>();
            CompressionsList = new List<FeatureInfo>();
            Retry = true;
            RetryValue = 5;
            Wait = false;
            WaitValue = 60;

            InitFeatures();
        }
    }
}
