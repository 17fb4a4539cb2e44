/*
 * Settings component for an outgoing mail server. On load it copies an SMTPPreset's fields into
 * bindable view properties, and on store it writes them back. The password is decrypted on load
 * and encrypted on store with one fixed key. The setters keep the three security choices (none,
 * SSL, TLS) mutually exclusive: turning one on turns the other two off. Setters raise change
 * notifications, and those that turn a choice off suspend StoreEnabled while notifying, then
 * restore its previous value.
 */
using WAFramework;
using System;
using System.Windows;
using System.Windows.Controls;
using CryptUtil;

namespace NovaPDFComponent.SMTPComponentNamespace
{
    public class SMTPComponent : Component
    {
        /// <summary>
        /// Both InternalLoadData and InternalStoreData use this key, so a stored password decrypts
        /// only while this value stays the same.
        /// </summary>
        private const string key = "ENCRYPTION_KEY_PLACEHOLDER";

        private ResourceDictionary _resources;
        public SMTPComponent()
            : base()
        {
            // Fixed identifier for this component type.
            GUID = new Guid("{17DFC9CC-8283-44e8-9AC3-3563500266E6}");
            _resources = new ResourceDictionary();
            _resources.Source = new Uri("/NovaPDFComponent;component/SMTPComponent/smtpresources.xaml", UriKind.Relative);
            // Starts with no security selected; the setter also clears SSL and TLS.
            NoSecurityView = true;
        }




        override protected void InternalLoadData()
        {
            base.InternalLoadData();
            // CurrentPreset must be an SMTPPreset; otherwise the as-cast yields null and the next
            // line throws.
            SMTPPreset preset = CurrentPreset as SMTPPreset;
            AccountView = preset.Account;
            AuthenticationRequiredView = preset.AuthenticationRequired;
            PasswordView = NovaCryptUtil.DecryptString(preset.Password, key); 
            PortView = preset.Port;
            RequiresSSLView = preset.RequiresSSL;
            RequiresTLSView = preset.RequiresTLS;
            // Recomputed last because the SSL and TLS setters cascade. If a preset has both flags
            // true, setting SSL clears TLS, then setting TLS clears SSL, so TLS wins and this line
            // yields false.
            NoSecurityView = !RequiresSSLView && !RequiresTLSView;
            ServerView = preset.Server;
        }

        override protected void InternalStoreData()
        {
            base.InternalStoreData();
            // The same cast precondition as in loading applies here.
            SMTPPreset preset = CurrentPreset as SMTPPreset;
            preset.Account = AccountView;
            preset.AuthenticationRequired = AuthenticationRequiredView;
            preset.Password = NovaCryptUtil.EncryptString(PasswordView, key); 
            preset.Port = PortView;
            preset.RequiresSSL = RequiresSSLView;
            preset.RequiresTLS = RequiresTLSView;
            preset.Server = ServerView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            // Default() is applied before the new preset is returned, so callers get initialized
            // values.
            SMTPPreset preset = new SMTPPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            // Must match the type that the load and store methods cast CurrentPreset to.
            return typeof(SMTPPreset);
        }

        
        private string _serverView;
        public string ServerView
        {
            get
            {
                return _serverView;
            }
            set
            {
                _serverView = value;
                NotifyPropertyChanged("ServerView");
            }
        }

        private int _portView;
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
            }
        }

        private bool _noSecurityView;
        public bool NoSecurityView
        {
            get
            {
                return _noSecurityView;
            }
            set
            {
                _noSecurityView = value;
                // Only turning a choice on cascades. The other setters, given false, take their
                // else branch and set nothing further, so the mutual updates cannot recurse
                // without end.
                if (_noSecurityView)
                {
                    RequiresSSLView = false;
                    RequiresTLSView = false;
                    NotifyPropertyChanged("NoSecurityView");
                    OnRefresh("NoSecurityView");
                }
                else
                {
                    // Notifies with StoreEnabled off, then restores whatever value it had, so the
                    // flag is unchanged after the setter.
                    bool tmpStoreState = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("NoSecurityView");
                    StoreEnabled = tmpStoreState;
                }
            }
        }

        private bool _requiresSSLView;
        public bool RequiresSSLView
        {
            get
            {
                return _requiresSSLView;
            }
            set
            {
                _requiresSSLView = value;
                // Turning SSL on clears none and TLS; OnRefresh is called only on this branch.
                if (_requiresSSLView)
                {
                    NoSecurityView = false;
                    RequiresTLSView = false;
                    NotifyPropertyChanged("RequiresSSLView");
                    OnRefresh("RequiresSSLView");
                }
                else
                {
                    bool tmpStoreState = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("RequiresSSLView");
                    StoreEnabled = tmpStoreState;
                }
            }
        }

        private bool _requiresTLSView;
        public bool RequiresTLSView
        {
            get
            {
                return _requiresTLSView;
            }
            set
            {
                _requiresTLSView = value;
                // Turning TLS on clears none and SSL; OnRefresh is called only on this branch.
                if (_requiresTLSView)
                {
                    NoSecurityView = false;
                    RequiresSSLView = false;
                    NotifyPropertyChanged("RequiresTLSView");
                    OnRefresh("RequiresTLSView");
                }
                else
                {
                    bool tmpStoreState = StoreEnabled;
                    StoreEnabled = false;
                    NotifyPropertyChanged("RequiresTLSView");
                    StoreEnabled = tmpStoreState;
                }
            }
        }

        private bool _authenticationRequiredView;
        public bool AuthenticationRequiredView
        {
            get
            {
                return _authenticationRequiredView;
            }
            set
            {
                _authenticationRequiredView = value;
                NotifyPropertyChanged("AuthenticationRequiredView");
            }
        }

        private string _accountView;
        public string AccountView
        {
            get
            {
                return _accountView;
            }
            set
            {
                _accountView = value;
                NotifyPropertyChanged("AccountView");
            }
        }

        private string _passwordView;
        public string PasswordView
        {
            get
            {
                return _passwordView;
            }
            set
            {
                _passwordView = value;
                NotifyPropertyChanged("PasswordView");
            }
        }
    }
}
