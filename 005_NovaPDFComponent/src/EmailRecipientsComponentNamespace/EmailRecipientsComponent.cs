/*
 * Binds the four e-mail address fields of an EmailRecipientsPreset (from, to, CC, BCC) to view
 * properties a UI can bind to. InternalLoadData copies the preset's addresses into the view
 * properties and InternalStoreData copies them back, each after the base class step.
 * CreateDefaultPresetInstance and GetPresetType tell the framework which preset type this
 * component works with and how to make a default one.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.EmailRecipientsComponentNamespace
{
    public class EmailRecipientsComponent : Component
    {
        /// <summary>
        /// Backing values for the view properties; they hold whatever was last loaded from the
        /// preset or set through the UI, and start as null.
        /// </summary>
        private string _fromAddressView;
        private string _toAddressView;
        private string _ccAddressView;
        private string _bccAddressView;


        public EmailRecipientsComponent()
        {
            // constant the must be kept unchanged
            this.GUID = new System.Guid("{5E7266D6-6850-474A-99D1-6E025807DA91}");
        }

        /// <summary>
        /// Initialize user interface with values from the selected preset
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            // CurrentPreset is taken as an EmailRecipientsPreset, the type GetPresetType reports;
            // each assignment below goes through a setter and so raises its own change notice.
            EmailRecipientsPreset preset = CurrentPreset as EmailRecipientsPreset;
            BCCAddressView = preset.BCCAddress;
            CCAddressView = preset.CCAddress;
            FromAddressView = preset.FromAddress;
            ToAddressView = preset.ToAddress;
        }

        /// <summary>
        /// Stores the information to object passed through CurrentPreset
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            // The current view values are written back as they are, so null or empty text lands in
            // the preset unchanged.
            EmailRecipientsPreset preset = CurrentPreset as EmailRecipientsPreset;
            preset.BCCAddress = BCCAddressView;
            preset.CCAddress = CCAddressView;
            preset.FromAddress = FromAddressView;
            preset.ToAddress = ToAddressView;
        }

        /// <summary>
        /// Creates a default preset data instance
        /// </summary>
        /// <returns>The default preset data instance</returns>
        public override Preset CreateDefaultPresetInstance()
        {
            EmailRecipientsPreset defaultPreset = new EmailRecipientsPreset();
            defaultPreset.Default();
            return defaultPreset;
        }

        /// <summary>
        /// Returns the preset type
        /// </summary>
        /// <returns>Preset type</returns>
        public override System.Type GetPresetType()
        {
            return typeof(EmailRecipientsPreset);
        }

        #region Properties

        public string FromAddressView
        {
            get { return _fromAddressView; }
            set
            {
                // Notifies on every set, even when the value is the same; the other three
                // properties follow this pattern.
                _fromAddressView = value;
                NotifyPropertyChanged("FromAddressView");
            }
        }

        public string ToAddressView
        {
            get { return _toAddressView; }
            set
            {
                _toAddressView = value;
                NotifyPropertyChanged("ToAddressView");
            }
        }

        public string CCAddressView
        {
            get { return _ccAddressView; }
            set
            {
                _ccAddressView = value;
                NotifyPropertyChanged("CCAddressView");
            }
        }

        public string BCCAddressView
        {
            get { return _bccAddressView; }
            set
            {
                _bccAddressView = value;
                NotifyPropertyChanged("BCCAddressView");
            }
        }

        #endregion
    }
}
