using System;

namespace ProfileManager.Pages
{
    public class UpdateActionsReferencesEventDef // Define a class to hold custom event info
    {
        public delegate void UpdateActionsReferencesDelegate(Object sender, EventArgs e);
        public event UpdateActionsReferencesDelegate UpdateActionsReferencesEvent; //Declare the event 

        /// <summary>
        /// Does nothing when nobody has subscribed to the event.
        /// </summary>
        private void OnUpdateActionsReferencesEvent(Object sender, EventArgs e)
        {
            // Check if there are any Subscribers
            if (UpdateActionsReferencesEvent != null)
            {
                // Call the Event
                UpdateActionsReferencesEvent(sender, e);
            }
        }

        public void UpdateActionsReferences()
        {
            // Passes null as the event args, so handlers must not dereference e.
            OnUpdateActionsReferencesEvent(this, null);
        }
    }
}
