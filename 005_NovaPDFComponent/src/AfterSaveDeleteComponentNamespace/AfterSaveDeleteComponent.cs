/*
 * Backs the after-save delete page. Four private fields hold the bound values, and each View
 * setter stores its value, raises property-changed and calls OnRefresh. InternalLoadData copies
 * the current AfterSaveDeletePreset into the fields and decrypts the password. InternalStoreData
 * copies them back and encrypts the password with the same key constant.
 */
using System;
using CryptUtil;
using WAFramework;

namespace NovaPDFComponent.AfterSaveDeleteComponentNamespace
{
    /// <summary>Page of the after-save delete action (AfterSaveDeletePreset); the atoms use its global values and macro menus.</summary>
    public class AfterSaveDeleteComponent : Component
    {
        /// <summary>
        /// True deletes the saved PDF and false deletes the custom file; DeleteCustomFileView reads
        /// the negation.
        /// </summary>
        private bool _deleteOriginalSourceFile;
        private string _customSourceFile;
        private string _username;
        private string _password;

        public AfterSaveDeleteComponent()
        {
            GUID = AfterSaveDeletePreset.ComponentGuid;
        }

        // The original and the custom choice are two radio buttons over one value.
        public bool DeleteOriginalSourceFileView { get { return _deleteOriginalSourceFile; } set { _deleteOriginalSourceFile = value; NotifyPropertyChanged("DeleteOriginalSourceFileView", "DeleteCustomFileView"); OnRefresh("DeleteOriginalSourceFileView"); } }
        /// <summary>
        /// Setting this to true stores false through DeleteOriginalSourceFileView, which notifies
        /// both radio buttons.
        /// </summary>
        public bool DeleteCustomFileView { get { return !_deleteOriginalSourceFile; } set { DeleteOriginalSourceFileView = !value; } }
        public string CustomSourceFileView { get { return _customSourceFile; } set { _customSourceFile = value; NotifyPropertyChanged("CustomSourceFileView"); OnRefresh("CustomSourceFileView"); } }
        public string UsernameView { get { return _username; } set { _username = value; NotifyPropertyChanged("UsernameView"); OnRefresh("UsernameView"); } }
        public string PasswordView { get { return _password; } set { _password = value; NotifyPropertyChanged("PasswordView"); OnRefresh("PasswordView"); } }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            // Needs CurrentPreset to be an AfterSaveDeletePreset; any other type gives null here,
            // and the next line throws.
            AfterSaveDeletePreset p = CurrentPreset as AfterSaveDeletePreset;
            DeleteOriginalSourceFileView = p.DeleteOriginalSourceFile;
            CustomSourceFileView = p.CustomSourceFile;
            UsernameView = p.Username;
            // Decrypted for display; InternalStoreData encrypts it again before it goes back into
            // the preset.
            PasswordView = NovaCryptUtil.DecryptString(p.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            AfterSaveDeletePreset p = CurrentPreset as AfterSaveDeletePreset;
            p.DeleteOriginalSourceFile = DeleteOriginalSourceFileView;
            p.CustomSourceFile = CustomSourceFileView;
            p.Username = UsernameView;
            p.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
        }

        public override Preset CreateDefaultPresetInstance()
        {
            AfterSaveDeletePreset preset = new AfterSaveDeletePreset();
            // A new preset deletes the saved PDF, with empty file and account fields.
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(AfterSaveDeletePreset);
        }
    }
}
