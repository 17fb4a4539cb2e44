/*
 * Holds the proxy fields that the settings dialog edits. Each setter stores the value and raises
 * PropertyChanged with the property's name, even when the value has not changed. The dialog reads
 * the values back to build proxy data for the connection test.
 */
using System.ComponentModel;

namespace ActivationClientLibrary
{
    public class ProxySettingsViewModel : INotifyPropertyChanged
    {
        private bool _useProxy;
        private string _server;
        private int _port;
        private bool _requireAuthentication;
        private string _username;
        private string _pass;

        /// <summary>
        /// Defaults mean no proxy, no authentication, port 0 and empty strings, so Server and
        /// Username are never null before binding.
        /// </summary>
        public ProxySettingsViewModel()
        {
            _useProxy = false;
            _server = string.Empty;
            _port = 0;
            _requireAuthentication = false;
            _username = string.Empty;
            _pass = string.Empty;
        }

        public bool UseProxy
        {
            get
            {
                return _useProxy;
            }
            set
            {
                _useProxy = value;
                // The name passed here must match the property name exactly, or bindings to
                // UseProxy will not refresh; the same holds for every setter below.
                OnPropertyChanged("UseProxy");
            }
        }


        public string Server
        {
            get
            {
                return _server;
            }
            set
            {
                _server = value;
                OnPropertyChanged("Server");
            }
        }

        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }

        public bool RequireAuthentication
        {
            get
            {
                return _requireAuthentication;
            }
            set
            {
                _requireAuthentication = value;
                OnPropertyChanged("RequireAuthentication");
            }
        }


        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// The PasswordBox in the dialog can't be bound; its PasswordChanged handler sets this value.
        /// </summary>
        public string Pass
        {
            get
            {
                return _pass;
            }
            set
            {
                _pass = value;
                OnPropertyChanged("Pass");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

    }
}
