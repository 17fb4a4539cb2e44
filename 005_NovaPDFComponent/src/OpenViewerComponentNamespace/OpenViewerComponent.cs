/*
 * Shows and edits the open-in-viewer settings of an OpenViewerPreset: whether to open the saved
 * PDF or a custom file, that file, and a user name and password. InternalLoadData copies the
 * preset into the view properties and decrypts the password. InternalStoreData writes them back
 * and encrypts it, so the view holds plain text while the preset holds only the encrypted form.
 */
using System;
using CryptUtil;
using WAFramework;

namespace NovaPDFComponent.OpenViewerComponentNamespace
{
    /// <summary>Page of the open-in-viewer action (OpenViewerPreset): the saved PDF or a custom file, and the account that reaches it.</summary>
    public class OpenViewerComponent : Component
    {
        /// <summary>
        /// Backing fields; _openOriginalFile alone also answers OpenCustomFileView.
        /// </summary>
        private bool _openOriginalFile;
        private string _customSourceFile;
        private string _username;
        private string _password;

        public OpenViewerComponent()
        {
            // The GUID set in OpenViewerPreset.
            GUID = new Guid("{5891437E-57C0-4065-BD4D-6E86B034DF23}");
        }

        // The original and the custom choice are two radio buttons over one value.
        public bool OpenOriginalFileView { get { return _openOriginalFile; } set { _openOriginalFile = value; NotifyPropertyChanged("OpenOriginalFileView", "OpenCustomFileView"); OnRefresh("OpenOriginalFileView"); } }
        /// <summary>
        /// Has no field of its own: setting it writes the opposite into OpenOriginalFileView, which
        /// raises change notices for both names.
        /// </summary>
        public bool OpenCustomFileView { get { return !_openOriginalFile; } set { OpenOriginalFileView = !value; } }
        public string CustomSourceFileView { get { return _customSourceFile; } set { _customSourceFile = value; NotifyPropertyChanged("CustomSourceFileView"); OnRefresh("CustomSourceFileView"); } }
        public string UsernameView { get { return _username; } set { _username = value; NotifyPropertyChanged("UsernameView"); OnRefresh("UsernameView"); } }
        public string PasswordView { get { return _password; } set { _password = value; NotifyPropertyChanged("PasswordView"); OnRefresh("PasswordView"); } }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            // CurrentPreset must be an OpenViewerPreset.
            OpenViewerPreset p = CurrentPreset as OpenViewerPreset;
            OpenOriginalFileView = p.OpenOriginalFile;
            CustomSourceFileView = p.CustomSourceFile;
            UsernameView = p.Username;
            // Decryption here and encryption on store use the same key constant, so a stored
            // password round-trips through the page unchanged.
            PasswordView = NovaCryptUtil.DecryptString(p.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            OpenViewerPreset p = CurrentPreset as OpenViewerPreset;
            p.OpenOriginalFile = OpenOriginalFileView;
            p.CustomSourceFile = CustomSourceFileView;
            p.Username = UsernameView;
            p.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
        }

        public override Preset CreateDefaultPresetInstance()
        {
            OpenViewerPreset preset = new OpenViewerPreset();
            // Default fills in the values a new preset starts with before it is handed to the
            // framework.
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(OpenViewerPreset);
        }
    }
}
