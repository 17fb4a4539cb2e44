/*
 * Data holders for two item hierarchies. NewsTreeItem holds LinkTreeItem entries, each with
 * SummaryItem texts. VersionHistoryTreeItem holds VersionTreeItem entries, each with InfoTreeItem
 * texts and images. The child lists are ObservableCollection instances, which raise change
 * notifications when items are added or removed.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace UpdateApplication
{
    public class LinkTreeItem
    {
        public Uri LinkURI { get; set; }
        public string LinkDescription { get; set; }
        /// <summary>
        /// Unlike the other child lists, Summaries is not created in a constructor, so it stays
        /// null until it is assigned.
        /// </summary>
        public ObservableCollection<SummaryItem> Summaries { get; set; }
        public ImageSource LinkImageUri { get; set; }
        public bool HasExpender { get; set; }
    }

    public class SummaryItem
    {
        public string Summary { get; set; }
    }

    public class NewsTreeItem
    {
        public string NewsDescription { get; set; }
        public ObservableCollection<LinkTreeItem> NewsLinks { get; set; }

        public NewsTreeItem()
        {
            NewsLinks = new ObservableCollection<LinkTreeItem>();
        }
    }

    public class InfoTreeItem
    {
        public string InfoDescription { get; set; }
        public ImageSource InfoImageUri { get; set; }
    }

    public class VersionTreeItem
    {
        public Uri VersionURI { get; set; }
        public string VersionDescription { get; set; }
        public ObservableCollection<InfoTreeItem> VersionsLinks { get; set; }
        public bool IsExpandedItem { get; set; }

        public VersionTreeItem()
        {
            VersionsLinks = new ObservableCollection<InfoTreeItem>();
        }
    }

    public class VersionHistoryTreeItem
    {
        public string VersionHistoryDescription { get; set; }
        public ObservableCollection<VersionTreeItem> VersionsHistoryLinks { get; set; }
        public bool IsExpandedItem { get; set; }

        public VersionHistoryTreeItem()
        {
            VersionsHistoryLinks = new ObservableCollection<VersionTreeItem>();
        }
    }
}
