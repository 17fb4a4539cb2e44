/*
 * Holds the send action chosen for the e-mail step, tagged with the same component GUID that
 * SendEmailsComponent uses, with a copy constructor and a Default that picks opening the default
 * mail client.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.SendEmailsComponentNamespace
{
    [Serializable]
	public class SendEmailsPreset : Preset
	{
        /// <summary>
        /// OpenDefaultClient is the enum's first member, value 0, so this field already equals it
        /// before Default runs.
        /// </summary>
        private SendEmailsAction _sendAction;   
 
        public SendEmailsPreset()
        {
            Component = new System.Guid("{D36219F8-E9F3-4121-92F8-BDF83F468332}");
        }
		
		public SendEmailsPreset(Preset fromPreset) : base(fromPreset)
		{
            Component = new System.Guid("{D36219F8-E9F3-4121-92F8-BDF83F468332}");
            // fromPreset is taken as a SendEmailsPreset so that its SendAction can be copied after
            // the base copy.
            SendEmailsPreset specificPresetInstance = fromPreset as SendEmailsPreset;
            this.SendAction = specificPresetInstance.SendAction;
		}
		
        public override void Default()
        {
            this.SendAction = SendEmailsAction.OpenDefaultClient;
        }

        public SendEmailsAction SendAction
        {
            get { return _sendAction; }
            set { _sendAction = value;}
        }
	}

    /// <summary>How the test e-mail goes out: opened in or sent by the default mail program, or sent by SMTP.</summary>
    public enum SendEmailsAction { OpenDefaultClient, SendDefaultClient, SendSMTP }
}
