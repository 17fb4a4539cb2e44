/*
 * Shows in LocationText the location a refresh message names, as "name (source)" when a source is
 * given.
 */
namespace WAFramework
{
    /// <summary>Shows the location a component announces with OnRefresh("LocationView;name;source").</summary>
    public partial class LocationAtom : Atom
    {
        public LocationAtom()
        {
            InitializeComponent();
        }

        public void RefreshHandlerImpl(object sender, string info)
        {
            string[] parts = info.Split(';');
            // "LocationView;Inbox;Server" shows "Inbox (Server)", while "LocationView;Inbox" and
            // "LocationView;Inbox;" show "Inbox"; any other message leaves the text as it was.
            if (parts[0] == "LocationView" && parts.Length > 1)
                LocationText.Text = parts.Length > 2 && parts[2] != "" ? parts[1] + " (" + parts[2] + ")" : parts[1];
        }
    }
}
