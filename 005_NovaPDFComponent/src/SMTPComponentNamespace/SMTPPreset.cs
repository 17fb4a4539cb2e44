/*
 * Holds the SMTP server settings as a serializable Preset: host, port, SSL and TLS flags, whether
 * authentication is needed, and the account and password. Both constructors set the same fixed
 * Component Guid. The copy constructor clones all seven settings from another SMTPPreset, and
 * Default restores their initial values.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.SMTPComponentNamespace
{
    /// <summary>
    /// SMTPComponent preset. Encloses the SMTP addressing settings.
    /// </summary>
    [Serializable]
    public class SMTPPreset : Preset
    {
        public SMTPPreset() : base()
        {
            this.Component = new Guid("{17DFC9CC-8283-44e8-9AC3-3563500266E6}");
        }


        /// <summary>
        /// Use this constructor to deep copy a preset to another
        /// </summary>
        /// <param name="fromPreset"></param>
        public SMTPPreset(Preset fromPreset) : base(fromPreset)
        {
            this.Component = new Guid("{17DFC9CC-8283-44e8-9AC3-3563500266E6}");

            // Copy the properties from the source preset
            SMTPPreset preset = fromPreset as SMTPPreset;

            // The as cast gives null when fromPreset is a different Preset type, so this first
            // read then throws NullReferenceException. All seven values are strings, ints or
            // bools, so plain assignment copies them fully.
            this.Server = preset.Server;
            this.Port = preset.Port;
            this.RequiresSSL = preset.RequiresSSL;
            this.RequiresTLS = preset.RequiresTLS;
            this.AuthenticationRequired = preset.AuthenticationRequired;
            this.Account = preset.Account;
            this.Password = preset.Password;
        }

        /// <summary>
        /// Resets the preset fields
        /// </summary>
        public override void Default()
        {
            Server = String.Empty;
            // 25 is the standard SMTP port; the other settings return to empty strings or false.
            Port = 25;
            RequiresSSL = false;
            // RequiresSSL and RequiresTLS are independent flags; nothing here stops both from
            // being true.
            RequiresTLS = false;
            AuthenticationRequired = false;
            Account = String.Empty;
            Password = String.Empty;
        }


        private string _server;
        public string Server
        {
            get { return _server; }
            set { _server = value; } 
        }


        private int _port;
        public int Port
        {
            get { return _port; }
            set { _port = value; } 
        }


        private bool _requiresSSL;
        public bool RequiresSSL
        {
            get { return _requiresSSL; }
            set { _requiresSSL = value; }
        }


        private bool _requiresTLS;
        public bool RequiresTLS
        {
            get { return _requiresTLS; }
            set { _requiresTLS = value; }
        }


        /// <summary>
        /// AuthenticationRequired is a separate flag; Account and Password keep their values
        /// whether it is true or false.
        /// </summary>
        private bool _authenticationRequired;
        public bool AuthenticationRequired
        {
            get { return _authenticationRequired; }
            set { _authenticationRequired = value; }
        }


        private string _account;
        public string Account
        {
            get { return _account; }
            set { _account = value; }
        }


        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

    }
}
