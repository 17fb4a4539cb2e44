using System;

namespace ProfileManager.Pages
{
    public class RefreshListsEventDef // Define a class to hold custom event info
    {
        public delegate void RefreshListsDelegate(Object sender, EventArgs e);
        public event RefreshListsDelegate RefreshListEvent; //Declare the event 

        /// <summary>
        /// Raising with no subscribers is a no-op because of the null check.
        /// </summary>
        private void OnRefreshListEvent(Object sender, EventArgs e)
        {
            // Check if there are any Subscribers
            if (RefreshListEvent != null)
            {
                // Call the Event
                RefreshListEvent(sender, e);
            }
        }

        public void Refresh()
        {
            // Passes null rather than EventArgs.Empty, so subscribers must not read members of e.
            OnRefreshListEvent(this, null);
        }
    }
}
