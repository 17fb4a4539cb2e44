using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ops;

namespace Monitor
{
    /// <summary>
    /// The News tab's page: the announcements of the context, read at once; announcements says
    /// whether there are any to show.
    /// </summary>
    public class NewsControl : UserControl
    {
        public Announcements announcements;

        public NewsControl(string productKey, string oemID, string context, string annLink, int daysOffset, bool isUserContext,
            string productName, int major, int minor, int build, ImageSource icon, UIElement parent, bool checkAnnFlag)
        {
            announcements = new Announcements(productKey, oemID, context, annLink, daysOffset, isUserContext, productName, major, minor, build,
                icon, parent, AddType.News, checkAnnFlag);
            Content = announcements.ReadAnnouncements();
        }
    }
}
