using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

using NovaPDFUtils.NovaUtil;
using CryptUtil;
using WAFramework;

using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Controls;

namespace NovaPDFComponent.EmailSmtpComponentNamespace
{
	/// <summary>
	/// Interface Logic for Email SMTP Server Component plugin
	/// </summary>
	public class EmailSmtpComponent : WAFramework.Component
	{
		/// <summary>
		/// Predefined SMTP servers in a dictionary (name of server, predefined settings for the server)
		/// </summary>
		public Dictionary<string, PredefinedSMTP> PredefinedSMTPServers;

        /// <summary>
		/// Hold the available extensions (name-value pairs).
		/// </summary>
		private ObservableCollection<ComboData> _extensionListView;

        /// <summary>
        /// Selects the desired extensions.
        /// </summary>
        private ComboData _extensionView = null;

        /// <summary>
        /// Hold the selected extension text(txt).
        /// Use this for automatically adding a certain extension in the text box.
        /// </summary>
        private string _extensionTextView;

        /// <summary>
		/// Change the extension of the document to be attached. 
		/// <para>The extension is taken from the value presented in the local property <b>extension</b>.</para>
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		private bool _changeExtensionView;

         /// <summary>
        /// Compress the statistics output and attached files in a ZIP file.
        /// </summary>
        /// <remarks>
        /// Default = false.
        /// </remarks>
        private bool _compressView;
        /// <summary>
		/// Attach the generated PDF file to the email.
		/// </summary>
		/// <remarks>
		/// Default = true.
		/// </remarks>
		private bool _attachPDFView;

		/// <summary>
		/// Lookup and replace additional recipient e-mails from a CSV file.
		/// </summary>
		/// <remarks>
		/// Default = false
		/// </remarks>
		private bool _lookupAddressView;

		/// <summary>
		/// Attach other files to the email.
		/// </summary>
		/// <remarks>
		/// Default = true.
		/// </remarks>
		private bool _attachOtherFilesView;

		/// <summary>
		/// The string value of the other files seperated by commas.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _otherFilesView;

		/// <summary>
		/// The email's subject.
		/// </summary>
		/// <remarks>
		/// Default = $(PDFFileName)
		/// </remarks>
		private string _subjectView;

		/// <summary>
		/// The email's body.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _bodyView;

		/// <summary>
		/// The email's from address.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _fromAddressView;

		/// <summary>
		/// The email's to address.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _toAddressView;

		/// <summary>
		/// The email's cc address. It is optional.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _ccAddressView;

		/// <summary>
		/// The email's bcc address. It is optional.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _bccAddressView;

		/// <summary>
		/// The SMTP server for sending emails.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _serverView;

		/// <summary>
		/// The SMTP server port.
		/// </summary>
		/// <remarks>
		/// Default = 25.
		/// </remarks>
		private int _portView;

		/// <summary>
		/// Disable security option for the SMTP connection.
		/// Cannot be used in conjunction with RequiresSSL and RequiresTLS.
		/// </summary>
		/// <remarks>
		/// Default = true.
		/// </remarks>
		private bool _noSecurityView;

		/// <summary>
		/// Requires SSL for the SMTP connection.
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		private bool _requiresSSLView;

		/// <summary>
		/// Requires TLS for the SMTP connection.
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		private bool _requiresTLSView;

		/// <summary>
		/// Authentication required for the SMTP server to accept sending emails.
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		private bool _authenticationRequiredView;

		/// <summary>
		/// The account name. 
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _accountView;

		/// <summary>
		/// The password of the account name.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		private string _passwordView;

		/// <summary>
        /// Password Protection. Default = false;
        /// </summary>
        private bool _passwordProtectionView;

        /// <summary>
        /// Password for ZIP when Compress is checked;
        /// </summary>
        private string _zipPasswordView;

		/// <summary>
		/// Sends the email using the character set that is selected\specified.
		/// </summary>
		bool _sendAsTextView;

		/// <summary>
		/// The display name of the email.
		/// </summary>
		string _displayNameView;

		/// <summary>
        /// Hold the TXT extension
        /// </summary>
        private readonly string TXT_EXTENSION = "txt";

		/// <summary>
		/// Constructor
		/// </summary>
		public EmailSmtpComponent()
            : base()
        {
			// This GUID identifies the component, so changing it makes it a different component.
			GUID = new Guid("{C3550D3E-A636-4BB8-B1A7-9043723C1CA9}");

            NoSecurityView = true;
		}

		/// <summary>
		/// InternalInitView
		/// </summary>
		protected override void InternalInitView()
		{
            // The list is only created once. Extensions added by SetExtensionInList stay in it
            // across later loads, and index 0 is always txt.
            if (ExtensionListView == null)
            {
                ExtensionListView = new ObservableCollection<ComboData>();
                ExtensionListView.Add(new ComboData(0, TXT_EXTENSION));
            }
			// Defaults
			ExtensionView = ExtensionListView[0];
			ExtensionTextView = ExtensionListView[0].Name;
            CompressView = false;
            ChangeExtensionView = false;

            // predefined servers (name, (SMTP server, port, checkbox: 0-not; 1-SSL 2-TLS)
            if (PredefinedSMTPServers == null)
            {
                PredefinedSMTPServers = new Dictionary<string, PredefinedSMTP>();
				
                // The third argument selects the security mode: 0 for none, 1 for SSL, 2 for TLS.
                PredefinedSMTPServers.Add("AIM", new PredefinedSMTP("smtp.aim.com", 587, 0));
                PredefinedSMTPServers.Add("AOL", new PredefinedSMTP("smtp.aol.com", 587, 0));
                PredefinedSMTPServers.Add("Google/Gmail", new PredefinedSMTP("smtp.gmail.com", 587, 2));
                PredefinedSMTPServers.Add("Outlook/Hotmail/Live", new PredefinedSMTP("smtp.live.com", 587, 2));
                PredefinedSMTPServers.Add("Yahoo!", new PredefinedSMTP("plus.smtp.mail.yahoo.com", 465, 1));
            }
		}

		/// <summary>
		/// InternalLoadData
		/// </summary>
		protected override void InternalLoadData()
        {
            // The base class loads its own state before the fields specific to this preset are
            // read.
            base.InternalLoadData();

            // Get default we want to present from the current preset
            EmailSmtpPreset preset = CurrentPreset as EmailSmtpPreset;

			// Set ViewComponent

			AttachOtherFilesView = preset.AttachOtherFiles;
			AttachPDFView = preset.AttachPDF;
			BodyView = preset.Body;
			ChangeExtensionView = preset.ChangeExtension;
			CompressView = preset.Compress;
			LookupAddressView = preset.LookupAddress;
			OtherFilesView = preset.OtherFiles;
			SubjectView = preset.Subject;
            ExtensionTextView = preset.ExtensionText;
            // This has to run after ExtensionTextView is loaded. It selects the matching combo
            // entry, or adds the stored text as a new one.
            SetExtensionInList(ExtensionTextView);
			BCCAddressView = preset.BCCAddress;
			CCAddressView = preset.CCAddress;
			FromAddressView = preset.FromAddress;
			ToAddressView = preset.ToAddress;
			AccountView = preset.Account;
			AuthenticationRequiredView = preset.AuthenticationRequired;
			// The stored password is encrypted. It must be decrypted with the same key that
			// InternalStoreData uses to encrypt it.
			PasswordView = NovaCryptUtil.DecryptString(preset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            PortView = preset.Port;
			// SSL is set before TLS. If a preset has both flags true, setting TLS clears SSL, so
			// TLS wins.
			RequiresSSLView = preset.RequiresSSL;
			RequiresTLSView = preset.RequiresTLS;
			NoSecurityView = !RequiresSSLView && !RequiresTLSView;
			ServerView = preset.Server;
            PasswordProtectionView = preset.PasswordProtection;
            // The ZIP password uses the same key pairing as the account password.
            ZipPasswordView = NovaCryptUtil.DecryptString(preset.ZipPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            SendAsTextView = preset.SendAsText;
            DisplayNameView = preset.DisplayName;
		}

        /// <summary>
        /// Check to see if there is a corespondent with the same name in the extension list.
        /// If not, add new extension in the combo box list.
        /// </summary>
        /// <param name="extensionText">The extension text from the edit box</param>
        private void SetExtensionInList(string extensionText)
        {
            // A null or empty extension leaves ExtensionView on whatever is already selected,
            // which is the txt entry set in InternalInitView.
            if (extensionText != null && extensionText.Length > 0)
            {
				// Check to see if there is a corespondent with the same name in the extension list
                bool found = false;
                foreach (ComboData extensionElement in ExtensionListView)
                {
                    // The match is exact and case-sensitive. For example, "TXT" does not match
                    // "txt" and is added as a new entry.
                    if (extensionElement.Name == extensionText)
                    {
                        found = true;
                        ExtensionView = extensionElement;
                        break;
                    }
                }
                if (!found)
                {
					// add new extension in the combo box list
					int pos = ExtensionListView.Count;
                    ExtensionListView.Add(new ComboData(pos, extensionText));
                    ExtensionView = ExtensionListView[pos];
                }
            }
        }

        /// <summary>
        /// Store the data to preset
        /// </summary>
        protected override void InternalStoreData()
        {
            // The base class stores its own state before this preset's fields are written.
            base.InternalStoreData();

            // Get the current preset to update it
            EmailSmtpPreset preset = CurrentPreset as EmailSmtpPreset;

			preset.AttachOtherFiles = AttachOtherFilesView;
			preset.AttachPDF = AttachPDFView;
			preset.Body = BodyView;
			preset.ChangeExtension = ChangeExtensionView;
			preset.Compress = CompressView;
			preset.LookupAddress = LookupAddressView;
			preset.OtherFiles = OtherFilesView;
			preset.Subject = SubjectView;
			preset.ExtensionText = ExtensionTextView;
			preset.BCCAddress = BCCAddressView;
			preset.CCAddress = CCAddressView;
			preset.FromAddress = FromAddressView;
			preset.ToAddress = ToAddressView;
			preset.Account = AccountView;
			preset.AuthenticationRequired = AuthenticationRequiredView;
			// Passwords are encrypted on every store, so the preset never receives the plain text
			// typed in the view.
			preset.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
			preset.Port = PortView;
            preset.RequiresSSL = RequiresSSLView;
			preset.RequiresTLS = RequiresTLSView;
			preset.Server = ServerView;
            preset.PasswordProtection = PasswordProtectionView;
            preset.ZipPassword = NovaCryptUtil.EncryptString(ZipPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.SendAsText = SendAsTextView;
            preset.DisplayName = DisplayNameView;
        }

        /// <summary>
		/// CreateDefaultPresetInstance
		/// </summary>
		/// <returns></returns>
		public override Preset CreateDefaultPresetInstance() { EmailSmtpPreset defPreset = new EmailSmtpPreset(); defPreset.Default(); return defPreset; }

		/// <summary>
		/// GetPresetType
		/// </summary>
		/// <returns></returns>
		public override Type GetPresetType() { return typeof(EmailSmtpPreset); }

		/// <summary>
		/// Data structure for the extension combo box.
		/// </summary>
        public ObservableCollection<ComboData> ExtensionListView
        {
            get { return _extensionListView; }
            set { _extensionListView = value; NotifyPropertyChanged("ExtensionListView"); }
        }

        /// <summary>
		/// Data structure for the extension combo box.
		/// </summary>
		public ComboData ExtensionView
		{
            get { return _extensionView; }
            set
            {
                _extensionView = value;

                // PredefinedSelectedValue only holds an index for the txt entry, and is empty for
                // every other extension. For example, txt at index 0 gives "0".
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

        /// <summary>
		/// Selected/edit extension text
		/// </summary>
		public string ExtensionTextView
		{
            get { return _extensionTextView; }
            set { _extensionTextView = value; NotifyPropertyChanged("ExtensionTextView"); }
		}

		/// <summary>
		/// ChangeExtensionView.
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		public bool ChangeExtensionView
		{
            get { return _changeExtensionView; }
            set { _changeExtensionView = value; NotifyPropertyChanged("ChangeExtensionView"); }
		}

        /// <summary>
		/// CompressView. Compress the statistics output in a ZIP file
		/// </summary>
		public bool CompressView
		{
            get { return _compressView; }
            set { _compressView = value; NotifyPropertyChanged("CompressView"); }
		}

		/// <summary>
		/// AttachPDFView.
		/// </summary>
		/// <remarks>
		/// Default = true.
		/// </remarks>
		public bool AttachPDFView
		{
            get { return _attachPDFView; }
            set { _attachPDFView = value; NotifyPropertyChanged("AttachPDFView"); }
		}

		/// <summary>
		/// LookupAddressView.
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		public bool LookupAddressView
		{
            get { return _lookupAddressView; }
            set { _lookupAddressView = value; NotifyPropertyChanged("LookupAddressView"); }
		}

		/// <summary>
		/// AttachOtherFilesView.
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		public bool AttachOtherFilesView
		{
            get { return _attachOtherFilesView; }
            set { _attachOtherFilesView = value; NotifyPropertyChanged("AttachOtherFilesView"); }
		}

		/// <summary>
		/// OtherFilesView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string OtherFilesView
		{
            get { return _otherFilesView; }
            set { _otherFilesView = value; NotifyPropertyChanged("OtherFilesView"); }
		}

		/// <summary>
		/// SubjectView.
		/// </summary>
		/// <remarks>
		/// Default = $(PDFFileName).
		/// </remarks>
		public string SubjectView
		{
            get { return _subjectView; }
            set { _subjectView = value; NotifyPropertyChanged("SubjectView"); }
		}

		/// <summary>
        /// Body Content
        /// </summary>
		public string BodyView
		{
            get { return _bodyView; }
            set { _bodyView = value; NotifyPropertyChanged("BodyView"); }
		}

		/// <summary>
		/// FromAddressView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string FromAddressView
		{
            get { return _fromAddressView; }
            set { _fromAddressView = value; NotifyPropertyChanged("FromAddressView"); }
		}

		/// <summary>
		/// ToAddressView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string ToAddressView
		{
            get { return _toAddressView; }
            set { _toAddressView = value; NotifyPropertyChanged("ToAddressView"); }
		}

		/// <summary>
		/// CCAddressView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string CCAddressView
		{
            get { return _ccAddressView; }
            set { _ccAddressView = value; NotifyPropertyChanged("CCAddressView"); }
		}

		/// <summary>
		/// BCCAddressView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string BCCAddressView
		{
            get { return _bccAddressView; }
            set { _bccAddressView = value; NotifyPropertyChanged("BCCAddressView"); }
		}

		/// <summary>
		/// ServerView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string ServerView
		{
            get { return _serverView; }
            set { _serverView = value; NotifyPropertyChanged("ServerView"); }
		}

		/// <summary>
		/// PortView.
		/// </summary>
		/// <remarks>
		/// Default = 25.
		/// </remarks>
		public int PortView
		{
            get { return _portView; }
            set { _portView = value; NotifyPropertyChanged("PortView"); }
		}

		/// <summary>
		/// NoSecurityView must be set back in true when RequiresSSLView is set back in false and 
		/// RequiresTLSView is set back in false
		/// </summary>
		/// <remarks>
		/// Default = true.
		/// </remarks>
		public bool NoSecurityView
		{
            get { return _noSecurityView; }
            set
            {
                _noSecurityView = value;
                // Setting the siblings to false cannot loop back here, because their false branch
                // only sends a notification.
                if (_noSecurityView)
                {
                    RequiresSSLView = false;
					RequiresTLSView = false;
					NotifyPropertyChanged("NoSecurityView");
					OnRefresh("NoSecurityView");
                }
                else
				{
					// The notification for a false value runs with StoreEnabled off and the
					// previous value restored afterwards. This way, clearing an option as a side
					// effect of choosing another one does not trigger a store of its own.
					bool storeEnabled = StoreEnabled;
					StoreEnabled = false;
					NotifyPropertyChanged("NoSecurityView");
					StoreEnabled = storeEnabled;
				}
            }
		}

		/// <summary>
		/// NoSecurityView cannot be used in conjunction with RequiresTLSView
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		public bool RequiresSSLView
		{
            get { return _requiresSSLView; }
            set
            {
                _requiresSSLView = value;
                if (_requiresSSLView)
                {
                    NoSecurityView = false;
					RequiresTLSView = false;
					NotifyPropertyChanged("RequiresSSLView");
					OnRefresh("RequiresSSLView");
                }
				else
				{
					bool storeEnabled = StoreEnabled;
					StoreEnabled = false;
					NotifyPropertyChanged("RequiresSSLView");
					StoreEnabled = storeEnabled;
				}
            }
		}

		/// <summary>
		/// NoSecurityView cannot be used in conjunction with RequiresSSLView
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		public bool RequiresTLSView
		{
            get { return _requiresTLSView; }
            set
            {
                _requiresTLSView = value;
                if (_requiresTLSView)
                {
                    NoSecurityView = false;
                    RequiresSSLView = false;
					NotifyPropertyChanged("RequiresTLSView");
					OnRefresh("RequiresTLSView");
                }
				else
				{
					bool storeEnabled = StoreEnabled;
					StoreEnabled = false;
					NotifyPropertyChanged("RequiresTLSView");
					StoreEnabled = storeEnabled;
				}
            }
		}

		/// <summary>
		/// AuthenticationRequired.
		/// </summary>
		/// <remarks>
		/// Default = false.
		/// </remarks>
		public bool AuthenticationRequiredView
		{
            get { return _authenticationRequiredView; }
            set { _authenticationRequiredView = value; NotifyPropertyChanged("AuthenticationRequiredView"); }
		}

		/// <summary>
		/// AccountView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string AccountView
		{
            get { return _accountView; }
            set { _accountView = value; NotifyPropertyChanged("AccountView"); }
		}

		/// <summary>
		/// PasswordView.
		/// </summary>
		/// <remarks>
		/// Default = empty.
		/// </remarks>
		public string PasswordView
		{
            get { return _passwordView; }
            set { _passwordView = value; NotifyPropertyChanged("PasswordView"); }
		}

		/// <summary>
        /// PasswordProtectionView. 
        /// </summary>
        public bool PasswordProtectionView
		{
            get { return _passwordProtectionView; }
            set { _passwordProtectionView = value; NotifyPropertyChanged("PasswordProtectionView"); }
		}

		/// <summary>
        /// ZipPasswordView. 
        /// </summary>
        public string ZipPasswordView
		{
            get { return _zipPasswordView; }
            set { _zipPasswordView = value; NotifyPropertyChanged("ZipPasswordView"); }
		}

		/// <summary>
        /// SendAsText. Send email using UTF-8 character set. Otherwise, send email using ASCII character set.
        /// </summary>
        public bool SendAsTextView
		{
            get { return _sendAsTextView; }
            set { _sendAsTextView = value; NotifyPropertyChanged("SendAsTextView"); }
		}

		/// <summary>
        /// DisplayName value
        /// </summary>
		public string DisplayNameView
		{
            get { return _displayNameView; }
            set { _displayNameView = value; NotifyPropertyChanged("DisplayNameView"); }
		}

    }
}
