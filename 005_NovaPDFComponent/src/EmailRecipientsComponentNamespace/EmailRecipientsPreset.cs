/*
 * Holds the sender address and the To, CC and BCC address strings of the email recipients settings
 * as a serializable Preset. Both constructors set the same fixed Component Guid. The copy
 * constructor clones another preset of this type, and Default resets all four addresses to empty
 * strings.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.EmailRecipientsComponentNamespace
{
    /// <summary>
    /// EmailRecipientsComponent preset. Encloses the Email addressing settings.
    /// </summary>
    [Serializable]
    public class EmailRecipientsPreset : Preset
    {
        public EmailRecipientsPreset() : base()
        {
            this.Component = new Guid("{5E7266D6-6850-474A-99D1-6E025807DA91}");
        }


        /// <summary>
        /// Use this constructor to deep copy a preset to another
        /// </summary>
        /// <param name="fromPreset"></param>
        public EmailRecipientsPreset(Preset fromPreset) : base(fromPreset)
        {
            this.Component = new Guid("{5E7266D6-6850-474A-99D1-6E025807DA91}");

            // Copy the properties from the source preset
            EmailRecipientsPreset preset = fromPreset as EmailRecipientsPreset;


            // If fromPreset is not an EmailRecipientsPreset, the as cast gives null and this first
            // read throws NullReferenceException. Strings are immutable, so copying the references
            // is enough for a full copy.
            this.FromAddress = preset.FromAddress;
            this.ToAddress = preset.ToAddress;
            this.CCAddress = preset.CCAddress;
            this.BCCAddress = preset.BCCAddress;
        }

        /// <summary>
        /// Resets the preset fields
        /// </summary>
        public override void Default()
        {
            // Empty strings rather than null, so code reading a reset preset always gets a
            // non-null address.
            FromAddress = "";
            ToAddress = "";
            CCAddress = "";
            BCCAddress = "";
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


        private string _ccAddress;
        public string CCAddress
        {
            get { return _ccAddress; }
            set { _ccAddress = value; }
        }


        private string _bccAddress;
        public string BCCAddress
        {
            get { return _bccAddress; }
            set { _bccAddress = value; }
        }

    }
}
