/*
 * Holds the settings of the MAPI e-mail component as a serializable preset, exposed as plain
 * read/write properties with no validation. The parameterless constructor only tags the preset
 * with the component's Guid, so fields keep their type defaults until Default is called. The copy
 * constructor sets the same tag and then copies every setting from another EmailMapiPreset.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;
using NovaPDFUtils;
using WAFramework;

namespace NovaPDFComponent.EmailMapiComponentNamespace
{
    /// <summary>
    /// All settings are exposed through public read/write properties backed by the fields below.
    /// </summary>
    [Serializable]
    public class EmailMapiPreset : WAFramework.Preset
    {
        #region members
        /// <summary>
        /// Backing fields; inside this class each one is accessed only through its matching
        /// property.
        /// </summary>
        private SendEmailAction _sendAction;
        private bool _compress;
        private bool _changeExtension;
        private bool _attachPDF;
        private bool _lookupAddress;
        private bool _attachOtherFiles;
        private string _otherFiles;
        private string _subject;
        private string _body;
        private string _extensionText;

        private string _bccAddress;
        private string _ccAddress;
        private string _fromAddress;
        private string _toAddress;
        private bool _passwordProtection;
        private string _zipPassword;
        #endregion

        #region construct/destruct
        /// <summary>
        /// Setup the new preset
        /// </summary>
       public EmailMapiPreset()
        {
            // Both constructors assign this same fixed Guid, so changing it here means changing it
            // in the copy constructor too.
            this.Component = new Guid("{DC0A3409-84C7-4A02-BAD6-12D522ADA14E}");
        }

        /// <summary>
        /// Setup from an existing preset
        /// </summary>
        /// <param name="fromPreset">the existing preset</param>
        public EmailMapiPreset(WAFramework.Preset fromPreset)
            : base(fromPreset)
        {
            this.Component = new Guid("{DC0A3409-84C7-4A02-BAD6-12D522ADA14E}");
            // The as cast yields null when fromPreset is another Preset type, so callers must pass
            // an EmailMapiPreset for the copies below to succeed.
            EmailMapiPreset preset = fromPreset as EmailMapiPreset;

            // Copies all sixteen settings one by one. A setting added to the class must be added
            // here and in Default as well, or it will be lost on copy.
            this.SendAction = preset.SendAction;
            this.Compress = preset.Compress;
            this.ChangeExtension = preset.ChangeExtension;
            this.AttachPDF = preset.AttachPDF;
            this.LookupAddress = preset.LookupAddress;
            this.AttachOtherFiles = preset.AttachOtherFiles;
            this.OtherFiles = preset.OtherFiles;
            this.Subject = preset.Subject;
            this.Body = preset.Body;
            this.ExtensionText = preset.ExtensionText;
            this.BCCAddress = preset.BCCAddress;
            this.CCAddress = preset.CCAddress;
            this.FromAddress = preset.FromAddress;
            this.ToAddress = preset.ToAddress;
            this.PasswordProtection = preset.PasswordProtection;
            this.ZipPassword = preset.ZipPassword;
        }
        #endregion

        #region methods
        /// <summary>
        /// Set the preset to the default values
        /// </summary>
        public override void Default()
        {
            // Defaults: send through the default mail client, attach the PDF and look up
            // addresses. Every other switch is off and every other text is empty.
            this.SendAction = SendEmailAction.OpenDefaultClient;
            this.Compress = false;
            this.ChangeExtension = false;
            this.AttachPDF = true;
            this.LookupAddress = true;
            this.AttachOtherFiles = false;
            this.OtherFiles = string.Empty;
            this.Subject = string.Empty;
            this.Body = string.Empty;
            // ExtensionText is the only text setting with a non-empty default.
            this.ExtensionText = "txt";
            this.BCCAddress = string.Empty;
            this.CCAddress = string.Empty;
            this.FromAddress = string.Empty;
            this.ToAddress = string.Empty;
            // The password starts empty with protection off.
            this.PasswordProtection = false;
            this.ZipPassword = string.Empty;
        }
        #endregion

        #region properties
        /// <summary>
        /// Setters store values as given, nulls included, and raise no change notification.
        /// </summary>
        public SendEmailAction SendAction
        {
            get { return _sendAction; }
            set { _sendAction = value; }
        }
        public bool Compress
        {
            get { return _compress; }
            set { _compress = value; }
        }
        public bool ChangeExtension
        {
            get { return _changeExtension; }
            set { _changeExtension = value; }
        }
        public bool AttachPDF
        {
            get { return _attachPDF; }
            set { _attachPDF = value; }
        }
        public bool LookupAddress
        {
            get { return _lookupAddress; }
            set { _lookupAddress = value; }
        }
        public bool AttachOtherFiles
        {
            get { return _attachOtherFiles; }
            set { _attachOtherFiles = value; }
        }
        public string OtherFiles
        {
            get { return _otherFiles; }
            set { _otherFiles = value; }
        }
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }


        }
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }
        public string ExtensionText
        {
            get { return _extensionText; }
            set { _extensionText = value; }
        }



        public string BCCAddress
        {
            get { return _bccAddress; }
            set { this._bccAddress = value; }
        }
        public string CCAddress
        {
            get { return _ccAddress; }
            set { this._ccAddress = value; }
        }
        public string FromAddress
        {
            get { return _fromAddress; }
            set { this._fromAddress = value; }
        }
        public string ToAddress
        {
            get { return _toAddress; }
            set { this._toAddress = value; }
        }
        /// <summary>
        /// PasswordProtection and ZipPassword are independent; nothing here clears the password
        /// when protection is switched off, or requires one when it is on.
        /// </summary>
        public bool PasswordProtection
        {
            get { return this._passwordProtection; }
            set { this._passwordProtection = value; }
        }
        public string ZipPassword
        {
            get { return this._zipPassword; }
            set { this._zipPassword = value; }
        }
        #endregion
    }
}
