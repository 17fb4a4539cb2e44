/*
 * Maps the single SendAction choice of a SendEmailsPreset onto three boolean view properties that
 * behave like a radio group, and back again. Loading sets just the flag that matches the stored
 * action, and each setter, when given true, clears the other two, so at most one stays true.
 * Storing turns the first true flag, checked in a fixed order, back into a SendEmailsAction.
 * CreateDefaultPresetInstance and GetPresetType tie the component to SendEmailsPreset.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.SendEmailsComponentNamespace
{
	public class SendEmailsComponent : Component
	{
        #region Call-backs

        /// <summary>
        /// One flag per SendEmailsAction value; all start false until InternalLoadData runs.
        /// </summary>
        private bool _openDefaultClientView;
        private bool _sendDefaultClientView;
        private bool _useSMTPServerView;
        
        #endregion

		/// <summary>
		/// This GUID equals the Component value that SendEmailsPreset assigns in its constructors.
		/// </summary>
		public SendEmailsComponent() 
		{
			// constant the must be kept unchanged
            this.GUID = new System.Guid("{D36219F8-E9F3-4121-92F8-BDF83F468332}");
		}
        
        /// <summary>
        /// Initialize view with UI elements such as listboxes, buttons, callbacks etc.
        /// </summary>
        protected override void InternalInitView()
        {
        }

        /// <summary>
        /// Initialize user interface with values from the selected preset
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            SendEmailsPreset preset = CurrentPreset as SendEmailsPreset;
            // Example: with SendAction equal to SendSMTP, UseSMTPServerView is set true, and its
            // setter sets OpenDefaultClientView and SendDefaultClientView to false before
            // notifying its own change. An action value outside the three cases leaves every flag
            // as it was.
            switch (preset.SendAction)
            {
                case SendEmailsAction.OpenDefaultClient:
                    OpenDefaultClientView = true;
                    break;
                case SendEmailsAction.SendDefaultClient:
                    SendDefaultClientView = true;
                    break;
                case SendEmailsAction.SendSMTP:
                    UseSMTPServerView = true;
                    break;
            }
		}

        /// <summary>
        /// Stores the information to object passed through CurrentPreset
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            SendEmailsPreset preset = CurrentPreset as SendEmailsPreset;
            // OpenDefaultClientView is checked first, then SendDefaultClientView, then
            // UseSMTPServerView; if none is true, SendAction keeps its previous value.
            if(OpenDefaultClientView)
                preset.SendAction = SendEmailsAction.OpenDefaultClient;
            else if (SendDefaultClientView)
                preset.SendAction = SendEmailsAction.SendDefaultClient;
            else if (UseSMTPServerView)
                preset.SendAction = SendEmailsAction.SendSMTP;
        }
        
        /// <summary>
        /// Creates a default preset data instance
        /// </summary>
        /// <returns>The default preset data instance</returns>
        public override Preset CreateDefaultPresetInstance()
        {
            SendEmailsPreset defaultPreset = new SendEmailsPreset();
            defaultPreset.Default();
            return defaultPreset;
        }

        /// <summary>
        /// Returns the preset type
        /// </summary>
        /// <returns>Preset type</returns>
        public override System.Type GetPresetType()
        {
            return typeof(SendEmailsPreset);
        }

        #region Properties

        public bool OpenDefaultClientView
        {
            get { return _openDefaultClientView; }

            set
            {
                _openDefaultClientView = value;
                // Clearing the other two runs their setters with false, which take the else branch
                // and set nothing else, so the calls go no deeper.
                if (_openDefaultClientView)
                {
                    SendDefaultClientView = false;
                    UseSMTPServerView = false;
                    NotifyPropertyChanged("OpenDefaultClientView");
                }
                else
                {
                    // StoreEnabled is turned off only around the notification of a false value and
                    // then restored to what it was, so a flag cleared as a side effect announces
                    // its change while StoreEnabled is false; the flag set to true notifies with
                    // StoreEnabled as it was.
                    bool enableStore = this.StoreEnabled;
                    this.StoreEnabled = false;
                    NotifyPropertyChanged("OpenDefaultClientView");
                    this.StoreEnabled = enableStore;
                }
            }
        }

        public bool SendDefaultClientView
        {
            get { return _sendDefaultClientView; }

            set
            {
                _sendDefaultClientView = value;
                // Same pattern as OpenDefaultClientView, with the other two flags cleared.
                if (_sendDefaultClientView)
                {
                    OpenDefaultClientView = false;
                    UseSMTPServerView = false;
                    NotifyPropertyChanged("SendDefaultClientView");
                }
                else
                {
                    bool enableStore = this.StoreEnabled;
                    this.StoreEnabled = false;
                    NotifyPropertyChanged("SendDefaultClientView");
                    this.StoreEnabled = enableStore;
                }
            }
        }

        public bool UseSMTPServerView
        {
            get { return _useSMTPServerView; }
            
            set
            {
                _useSMTPServerView = value;
                // Same pattern again; here the two default-client flags are cleared.
                if (_useSMTPServerView)
                {
                    OpenDefaultClientView = false;
                    SendDefaultClientView = false;
                    NotifyPropertyChanged("UseSMTPServerView");
                }
                else
                {
                    bool enableStore = this.StoreEnabled;
                    this.StoreEnabled = false;
                    NotifyPropertyChanged("UseSMTPServerView");
                    this.StoreEnabled = enableStore;
                }
            }
        }   
          
        #endregion
    }

}
