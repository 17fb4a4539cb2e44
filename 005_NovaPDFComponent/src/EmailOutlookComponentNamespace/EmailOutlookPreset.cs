/*
 * Settings record for one Outlook email preset. It has plain properties with no logic, a copy
 * constructor that copies every property from another preset, and Default, which resets every
 * property. EmailOutlookComponent reads these in InternalLoadData and writes them in
 * InternalStoreData, and ZipPassword holds the encrypted text produced there. A new setting
 * therefore needs a property here, a line in the copy constructor and in Default, and a line in
 * both component methods.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.EmailOutlookComponentNamespace
{
    /// <summary>
    /// For formatters that honour [Serializable], the private backing fields below are what gets
    /// written, by field name.
    /// </summary>
    [Serializable]
    public class EmailOutlookPreset : Preset
    {
        /// <summary>
        /// Stamps the preset with the GUID that EmailOutlookComponent's constructor also assigns.
        /// The fields keep their CLR defaults (false, null, enum value 0) until Default runs.
        /// </summary>
        public EmailOutlookPreset() : base()
        {
            base.Component = new Guid("d5e81884-b4de-4bf6-9521-3810a9b341f5");
        }

        /// <summary>
        /// After the base constructor runs with fromPreset, every property is copied from it.
        /// fromPreset has to be an EmailOutlookPreset, since the cast below is the only source of
        /// the values.
        /// </summary>
        public EmailOutlookPreset(Preset fromPreset) : base(fromPreset)
        {

            base.Component = new Guid("d5e81884-b4de-4bf6-9521-3810a9b341f5");
            EmailOutlookPreset emailOutlookPresetFrom = fromPreset as EmailOutlookPreset;

            this.Compress = emailOutlookPresetFrom.Compress;
            this.ChangeExtension = emailOutlookPresetFrom.ChangeExtension;
            this.AttachPDF = emailOutlookPresetFrom.AttachPDF;
            this.LookupAddress = emailOutlookPresetFrom.LookupAddress;
            this.AttachOtherFiles = emailOutlookPresetFrom.AttachOtherFiles;
            this.OtherFiles = emailOutlookPresetFrom.OtherFiles;
            this.Subject = emailOutlookPresetFrom.Subject;
            this.Body = emailOutlookPresetFrom.Body;
            this.ExtensionText = emailOutlookPresetFrom.ExtensionText;
            this.BCCAddress = emailOutlookPresetFrom.BCCAddress;
            this.CCAddress = emailOutlookPresetFrom.CCAddress;
            this.FromAddress = emailOutlookPresetFrom.FromAddress;
            this.ToAddress = emailOutlookPresetFrom.ToAddress;
            this.Importance = emailOutlookPresetFrom.Importance;
            this.RequestReadReceipt = emailOutlookPresetFrom.RequestReadReceipt;
            this.NoForward = emailOutlookPresetFrom.NoForward;
            this.NoReply = emailOutlookPresetFrom.NoReply;
            this.NoReplyAll = emailOutlookPresetFrom.NoReplyAll;
            this.Category = emailOutlookPresetFrom.Category;
            this.ShowWindow = emailOutlookPresetFrom.ShowWindow;
            this.DeleteAfterSend = emailOutlookPresetFrom.DeleteAfterSend;
            this.PasswordProtection = emailOutlookPresetFrom.PasswordProtection;
            // Copied as stored, still encrypted; no decryption happens here.
            this.ZipPassword = emailOutlookPresetFrom.ZipPassword;
            this.SendAsText = emailOutlookPresetFrom.SendAsText;
            this.AddDefaultSignature = emailOutlookPresetFrom.AddDefaultSignature;
            this.RequestDeliveryReceipt = emailOutlookPresetFrom.RequestDeliveryReceipt;
            this.Sensitivity = emailOutlookPresetFrom.Sensitivity;
        }
        
        private bool _compress;
        public bool Compress
        {
            get { return _compress; }
            set { _compress = value; }
        }

        private bool _changeExtension;
        public bool ChangeExtension
        {
            get { return _changeExtension; }
            set { _changeExtension = value; }
        }

        private bool _attachPDF;
        public bool AttachPDF
        {
            get { return _attachPDF; }
            set { _attachPDF = value; }
        }

        private bool _lookupAddress;
        public bool LookupAddress
        {
            get { return _lookupAddress; }
            set { _lookupAddress = value; }
        }

        private bool _attachOtherFiles;
        public bool AttachOtherFiles
        {
            get { return _attachOtherFiles; }
            set { _attachOtherFiles = value; }
        }

        private string _otherFiles;
        public string OtherFiles
        {
            get { return _otherFiles; }
            set { _otherFiles = value; }
        }

        private string _subject;
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        private string _body;
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        /// <summary>
        /// On load this text either matches a Name in the component's extension list or is appended
        /// there as a new item.
        /// </summary>
        private string _extensionText;
        public string ExtensionText
        {
            get
            {
                return _extensionText;
            }
            set
            {
                _extensionText = value;
            }
        }

        private string _bccAddress;
        public string BCCAddress
        {
            get { return _bccAddress; }
            set { _bccAddress = value; }
        }

        private string _ccAddress;
        public string CCAddress
        {
            get { return _ccAddress; }
            set { _ccAddress = value; }
        }

        private string _fromAddress;
        public string FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }

        private string _toAddress;
        public string ToAddress
        {
            get { return _toAddress; }
            set { _toAddress = value; }
        }

        /// <summary>
        /// On load its integer value picks a position in ImportanceListView, which holds positions
        /// 0 to 2.
        /// </summary>
        private ImportanceLevel _importance;
        public ImportanceLevel Importance
        {
            get { return _importance; }
            set { _importance = value; }
        }

        private bool _requestReadReceipt;
        public bool RequestReadReceipt
        {
            get { return _requestReadReceipt; }
            set { _requestReadReceipt = value; }
        }

        private bool _noForward;
        public bool NoForward
        {
            get { return _noForward; }
            set { _noForward = value; }
        }

        private bool _noReply;
        public bool NoReply
        {
            get { return _noReply; }
            set { _noReply = value; }
        }

        private bool _noReplyAll;
        public bool NoReplyAll
        {
            get { return _noReplyAll; }
            set { _noReplyAll = value; }
        }

        private bool _showWindow;
        public bool ShowWindow
        {
            get { return _showWindow; }
            set { _showWindow = value; }
        }

        private bool _deleteAfterSend;
        public bool DeleteAfterSend
        {
            get { return _deleteAfterSend; }
            set { _deleteAfterSend = value; }
        }

        private string _category;
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        private bool _passwordProtection;
        public bool PasswordProtection
        {
            get { return _passwordProtection; }
            set { _passwordProtection = value; }
        }

        /// <summary>
        /// Holds the text EmailOutlookComponent encrypts in InternalStoreData, not the password
        /// shown in the view.
        /// </summary>
        private string _zipPassword;
        public string ZipPassword
        {
            get { return _zipPassword; }
            set { _zipPassword = value; }
        }

        private bool _sendAsText;
        public bool SendAsText
        {
            get { return _sendAsText; }
            set { _sendAsText = value; }
        }

        private bool _addDefaultSignature;
        public bool AddDefaultSignature
        {
            get { return _addDefaultSignature; }
            set { _addDefaultSignature = value; }
        }

        private bool _requestDeliveryReceipt;
        public bool RequestDeliveryReceipt
        {
            get { return _requestDeliveryReceipt; }
            set { _requestDeliveryReceipt = value; }
        }

        /// <summary>
        /// On load this is matched against the sensitivity list by Index (0 to 3), not by position.
        /// </summary>
        private SensitivityLevel _sensitivity;
        public SensitivityLevel Sensitivity
        {
            get { return _sensitivity; }
            set { _sensitivity = value; }
        }


        /// <summary>
        /// Only AttachPDF, LookupAddress, SendAsText and AddDefaultSignature start true. Every
        /// other flag is false, every text is empty except ExtensionText, and importance and
        /// sensitivity are Normal.
        /// </summary>
        public override void Default()
        {
            this.Compress = false;
            this.ChangeExtension = false;
            this.AttachPDF = true;
            this.LookupAddress = true;
            this.AttachOtherFiles = false;
            this.OtherFiles = string.Empty;
            this.Subject = string.Empty;
            this.Body = string.Empty;
            // Same text as the component's TXT_EXTENSION, so loading a default preset selects the
            // existing first extension item instead of appending a duplicate.
            this.ExtensionText = "txt";
            this.BCCAddress = string.Empty;
            this.CCAddress = string.Empty;
            this.FromAddress = string.Empty;
            this.ToAddress = string.Empty;
            this.Importance = ImportanceLevel.Normal;
            this.RequestReadReceipt = false;
            this.NoForward = false;
            this.NoReply = false;
            this.NoReplyAll = false;
            this.Category = string.Empty;
            this.ShowWindow = false;
            this.DeleteAfterSend = false;
            this.PasswordProtection = false;
            this.ZipPassword = string.Empty;
            this.SendAsText = true;
            this.AddDefaultSignature = true;
            this.RequestDeliveryReceipt = false;
            this.Sensitivity = SensitivityLevel.Normal;
        }
    }
}
