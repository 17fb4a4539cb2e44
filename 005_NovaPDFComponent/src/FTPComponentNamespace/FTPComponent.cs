/*
 * Holds the FTP settings edited in the UI and moves them between the UI and an FTPPreset.
 * InternalLoadData copies every preset field into a View property, and InternalStoreData copies
 * every View property back. The three password fields are decrypted on load and encrypted on store
 * with NovaCryptUtil and the same constant key, so the view holds plain text and the preset holds
 * encrypted text. Each View property setter raises NotifyPropertyChanged and then OnRefresh under
 * its own name, which keeps bound controls such as the destination atoms in step. The component
 * also loads a resource dictionary and creates default presets when the framework asks for one.
 */
using System;
using System.Xml.Serialization;
using WAFramework;
using CryptUtil;
using System.Windows;

namespace NovaPDFComponent.FTPComponentNamespace
{
    // ************************************************************************************************\
    #region Component

    public class FTPComponent : Component
    {
        /// <summary>
        /// Filled in the constructor from ftpresources.xaml, given as a URI relative to this
        /// assembly.
        /// </summary>
        ResourceDictionary _resources;

        public FTPComponent()
            : base()
        {
            // Every instance gets this fixed GUID.
            GUID = new Guid("{E3368B0B-0E4A-456C-AF98-B8511B96DD19}");
            _resources = new ResourceDictionary();
            _resources.Source = new Uri("/NovaPDFComponent;component/FTPComponent/ftpresources.xaml", UriKind.Relative);
        }       

        #region Initialization and data

        /// <summary>
        /// No view setup is needed for a fresh instance; all state lives in the View properties.
        /// </summary>
        protected override void InternalInitView() //fresh instance
        {
    
        }

        /// <summary>
        /// Precondition: CurrentPreset must be an FTPPreset, because the "as" cast gives null
        /// otherwise and the first property read throws.
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            FTPPreset _ftpPreset = this.CurrentPreset as FTPPreset;
            // Each assignment goes through a setter, so loading raises one NotifyPropertyChanged
            // and one OnRefresh for every property copied.
            UseOriginalSourceFileView = _ftpPreset.UseOriginalSourceFile;
            KeepFileNameView = _ftpPreset.KeepFileName;
            SourceFileView = _ftpPreset.SourceFile;
            SourceUsernameView = _ftpPreset.SourceUsername;
            // The preset keeps passwords encrypted; they are decrypted with the same key used in
            // InternalStoreData so that a store followed by a load gives back the same text.
            SourcePasswordView = NovaCryptUtil.DecryptString(_ftpPreset.SourcePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            DestinationFolderView = _ftpPreset.DestinationFolder;
            DestinationFileView = _ftpPreset.DestinationFile;
            ServerView = _ftpPreset.Server;
            PortView = _ftpPreset.Port;
            UsernameView = _ftpPreset.Username;
            PasswordView = NovaCryptUtil.DecryptString(_ftpPreset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            UploadSpeedCheckView = _ftpPreset.UploadSpeedCheck;
            UploadSpeedView = _ftpPreset.UploadSpeed;
            UsePassiveModeView = _ftpPreset.UsePassiveMode;
            TimeoutView = _ftpPreset.Timeout;
            HostView = _ftpPreset.Host;
            HostPortView = _ftpPreset.HostPort;
            HostUsernameView = _ftpPreset.HostUsername;
            HostPasswordView = NovaCryptUtil.DecryptString(_ftpPreset.HostPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            RetryView = _ftpPreset.Retry;
            RetryValueView = _ftpPreset.RetryValue;
            WaitView = _ftpPreset.Wait;
            WaitValueView = _ftpPreset.WaitValue;
            EnableSSLView = _ftpPreset.EnableSSL;
            UseProxyView = _ftpPreset.UseProxy;
        }

        /// <summary>
        /// Mirror of InternalLoadData: a property added to one method must be added to the other,
        /// or its value is lost when the preset is saved or reloaded.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            FTPPreset _ftpPreset = this.CurrentPreset as FTPPreset;
            _ftpPreset.UseOriginalSourceFile = UseOriginalSourceFileView;
            _ftpPreset.KeepFileName = KeepFileNameView;
            _ftpPreset.SourceFile = SourceFileView;
            _ftpPreset.SourceUsername = SourceUsernameView;
            // Passwords are encrypted here just before they are written to the preset; the View
            // properties keep plain text.
            _ftpPreset.SourcePassword = NovaCryptUtil.EncryptString(SourcePasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            _ftpPreset.DestinationFolder = DestinationFolderView;
            _ftpPreset.DestinationFile = DestinationFileView;
            _ftpPreset.Server = ServerView;
            _ftpPreset.Port = PortView;
            _ftpPreset.Username = UsernameView;
            _ftpPreset.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            _ftpPreset.UploadSpeedCheck = UploadSpeedCheckView;
            _ftpPreset.UploadSpeed = UploadSpeedView;
            _ftpPreset.UsePassiveMode = UsePassiveModeView;
            _ftpPreset.Timeout = TimeoutView;
            _ftpPreset.Host = HostView;
            _ftpPreset.HostPort = HostPortView;
            _ftpPreset.HostUsername = HostUsernameView;
            _ftpPreset.HostPassword = NovaCryptUtil.EncryptString(HostPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            _ftpPreset.Retry = RetryView;
            _ftpPreset.RetryValue = RetryValueView;
            _ftpPreset.Wait = WaitView;
            _ftpPreset.WaitValue = WaitValueView;
            _ftpPreset.EnableSSL = EnableSSLView;
            _ftpPreset.UseProxy = UseProxyView;
        }

        #endregion

        #region IComponent

        /// <summary>
        /// Returns a new FTPPreset after Default() has filled in its starting values.
        /// </summary>
        public override Preset CreateDefaultPresetInstance()
        {
            FTPPreset preset = new FTPPreset();
            preset.Default();

            return preset;
        }

        /// <summary>
        /// Tells the framework which preset class this component uses.
        /// </summary>
        public override Type GetPresetType()
        {
            return typeof(FTPPreset);
        }

        /// <summary>
        /// Every View property follows this pattern: store the value, raise NotifyPropertyChanged,
        /// then OnRefresh with the same string, which must match the property name exactly for
        /// bindings to see the change.
        /// </summary>
        bool _useOriginalSourceFileView = false;
        public bool UseOriginalSourceFileView
        {
            get { return _useOriginalSourceFileView; }
            set
            {
                _useOriginalSourceFileView = value; NotifyPropertyChanged("UseOriginalSourceFileView");
                OnRefresh("UseOriginalSourceFileView");
            }
        }

        bool _keepFileNameView;
        public bool KeepFileNameView
        {
            get { return _keepFileNameView; }
            set
            {
                _keepFileNameView = value; NotifyPropertyChanged("KeepFileNameView");
                OnRefresh("KeepFileNameView");
            }
        }

        string _sourceFileView;
        public string SourceFileView
        {
            get { return _sourceFileView; }
            set
            {
                _sourceFileView = value; NotifyPropertyChanged("SourceFileView");
                OnRefresh("SourceFileView");
            }
        }

        string _sourceUsernameView;
        public string SourceUsernameView
        {
            get { return _sourceUsernameView; }
            set
            {
                _sourceUsernameView = value; NotifyPropertyChanged("SourceUsernameView");
                OnRefresh("SourceUsernameView");
            }
        }

        /// <summary>
        /// Plain text in memory; it is encrypted only when InternalStoreData writes it to the
        /// preset.
        /// </summary>
        string _sourcePasswordView;
        public string SourcePasswordView
        {
            get { return _sourcePasswordView; }
            set
            {
                _sourcePasswordView = value; NotifyPropertyChanged("SourcePasswordView");
                OnRefresh("SourcePasswordView");
            }
        }

        string _destinationFolderView;
        public string DestinationFolderView
        {
            get { return _destinationFolderView; }
            set
            {
                _destinationFolderView = value; NotifyPropertyChanged("DestinationFolderView");
                OnRefresh("DestinationFolderView");
            }
        }

        string _destinationFileView;
        public string DestinationFileView
        {
            get { return _destinationFileView; }
            set
            {
                _destinationFileView = value; NotifyPropertyChanged("DestinationFileView");
                OnRefresh("DestinationFileView");
            }
        }

        string _serverView;
        public string ServerView
        {
            get { return _serverView; }
            set
            {
                _serverView = value; NotifyPropertyChanged("ServerView");
                OnRefresh("ServerView");
            }
        }

        /// <summary>
        /// Stored as given, with no range check in this class.
        /// </summary>
        int _portView;
        public int PortView
        {
            get { return _portView; }
            set
            {
                _portView = value; NotifyPropertyChanged("PortView");
                OnRefresh("PortView");
            }
        }

        string _usernameView;
        public string UsernameView
        {
            get { return _usernameView; }
            set
            {
                _usernameView = value; NotifyPropertyChanged("UsernameView");
                OnRefresh("UsernameView");
            }
        }

        /// <summary>
        /// Holds the decrypted password; set from the preset in InternalLoadData and encrypted
        /// again in InternalStoreData.
        /// </summary>
        string _passwordView;
        public string PasswordView
        {
            get { return _passwordView; }
            set
            {
                _passwordView = value; NotifyPropertyChanged("PasswordView");
                OnRefresh("PasswordView");
            }
        }
        /// <summary>
        /// The flag and UploadSpeedView are copied separately; this class does not clear or check
        /// the speed when the flag is false.
        /// </summary>
        bool _uploadSpeedCheckView = false;
        public bool UploadSpeedCheckView
        {
            get { return _uploadSpeedCheckView; }
            set
            {
                _uploadSpeedCheckView = value; NotifyPropertyChanged("UploadSpeedCheckView");
                OnRefresh("UploadSpeedCheckView");
            }
        }
        int _uploadSpeedView;
        public int UploadSpeedView
        {
            get { return _uploadSpeedView; }
            set
            {
                _uploadSpeedView = value; NotifyPropertyChanged("UploadSpeedView");
                OnRefresh("UploadSpeedView");
            }
        }
        bool _usePassiveModeView = false;
        public bool UsePassiveModeView
        {
            get { return _usePassiveModeView; }
            set
            {
                _usePassiveModeView = value; NotifyPropertyChanged("UsePassiveModeView");
                OnRefresh("UsePassiveModeView");
            }
        }
        /// <summary>
        /// An int copied straight to and from FTPPreset.Timeout with no conversion or bounds check.
        /// </summary>
        int _timeoutView;
        public int TimeoutView
        {
            get { return _timeoutView; }
            set
            {
                _timeoutView = value; NotifyPropertyChanged("TimeoutView");
                OnRefresh("TimeoutView");
            }
        }

        /// <summary>
        /// The Host fields, including HostPassword, are loaded and stored in the same way as the
        /// server fields above.
        /// </summary>
        string _hostView;
        public string HostView
        {
            get { return _hostView; }
            set
            {
                _hostView = value; NotifyPropertyChanged("HostView");
                OnRefresh("HostView");
            }
        }

        int _hostPortView;
        public int HostPortView
        {
            get { return _hostPortView; }
            set
            {
                _hostPortView = value; NotifyPropertyChanged("HostPortView");
                OnRefresh("HostPortView");
            }
        }

        string _hostUsernameView;
        public string HostUsernameView
        {
            get { return _hostUsernameView; }
            set
            {
                _hostUsernameView = value; NotifyPropertyChanged("HostUsernameView");
                OnRefresh("HostUsernameView");
            }
        }

        /// <summary>
        /// Decrypted on load and encrypted on store, like the other two passwords.
        /// </summary>
        string _hostPasswordView;
        public string HostPasswordView
        {
            get { return _hostPasswordView; }
            set
            {
                _hostPasswordView = value; NotifyPropertyChanged("HostPasswordView");
                OnRefresh("HostPasswordView");
            }
        }

        /// <summary>
        /// Retry and RetryValue, like Wait and WaitValue below, are kept as separate values, and
        /// both are always saved whatever the flag says.
        /// </summary>
        bool _retryView = false;
        public bool RetryView
        {
            get { return _retryView; }
            set
            {
                _retryView = value; NotifyPropertyChanged("RetryView");
                OnRefresh("RetryView");
            }
        }

        int _retryValueView;
        public int RetryValueView
        {
            get { return _retryValueView; }
            set
            {
                _retryValueView = value; NotifyPropertyChanged("RetryValueView");
                OnRefresh("RetryValueView");
            }
        }

        bool _waitView = false;
        public bool WaitView
        {
            get { return _waitView; }
            set
            {
                _waitView = value; NotifyPropertyChanged("WaitView");
                OnRefresh("WaitView");
            }
        }
        int _waitValueView;
        public int WaitValueView
        {
            get { return _waitValueView; }
            set
            {
                _waitValueView = value; NotifyPropertyChanged("WaitValueView");
                OnRefresh("WaitValueView");
            }
        }

        /// <summary>
        /// Stays false until InternalLoadData copies the preset's value.
        /// </summary>
        bool _enableSSLView = false;
        public bool EnableSSLView
        {
            get { return _enableSSLView; }
            set
            {
                _enableSSLView = value; NotifyPropertyChanged("EnableSSLView");
                OnRefresh("EnableSSLView");
            }
        }

        /// <summary>
        /// Like the other flags, it starts false and takes the preset's value on load.
        /// </summary>
        bool _useProxyView = false;
        public bool UseProxyView
        {
            get { return _useProxyView; }
            set
            {
                _useProxyView = value; NotifyPropertyChanged("UseProxyView");
                OnRefresh("UseProxyView");
            }
        }
        #endregion
    }

    #endregion
}
