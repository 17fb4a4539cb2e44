using System;

namespace ProfileManager.Pages
{
    public class AddLayoutEventDef // Define a class to hold custom event info
    {
        public delegate void AddLayoutDelegate(Object sender, WAFramework.Preset objPreset);
        public event AddLayoutDelegate AddLayoutEvent; //Declare the event 

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnAddLayoutEvent(Object sender, WAFramework.Preset objPreset)
        {
            // Check if there are any Subscribers
            if (AddLayoutEvent != null)
            {
                // Call the Event
                AddLayoutEvent(sender, objPreset);
            }
        }

        public void AddLayout(WAFramework.Preset objPreset)
        {
            // The preset is forwarded unchanged, so a null preset reaches handlers as null.
            OnAddLayoutEvent(this, objPreset);
        }
    }
}
