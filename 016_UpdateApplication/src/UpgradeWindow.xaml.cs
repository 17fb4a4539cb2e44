/*
 * Shows a yes/no prompt for a newer version. The constructor fills the message from the
 * MajorVersionMessage or UpgradeMessage resource with the product name and version, and sets the
 * title to the product name and major version. Yes closes the window and hands the stored link and
 * version numbers to Download.DownloadAndInstall; No only closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ops;

namespace UpdateApplication
{
    /// <summary>
    /// Interaction logic for UpgradeWindow.xaml
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        #region privateMemebers
        private int minorVersion;
        private int majorVersion;
        private int buildVersion;
        private string versionLink;
        private string productName;
        #endregion

        public UpgradeWindow(string productName, string oemID, int major, int minor, int build, string link, bool isMajorVersion)
        {
            InitializeComponent();
            this.minorVersion = minor;
            this.majorVersion = major;
            this.buildVersion = build;
            this.versionLink = link;
            this.productName = productName;
            if (isMajorVersion)
            {
                // The version is inserted as major.minor.build, so 10, 2 and 5 give "10.2.5".
                UpgradeMessage.Text = String.Format(MainWindow._resources["MajorVersionMessage"].ToString(), productName, majorVersion.ToString() + "." + minorVersion.ToString() + "." + buildVersion.ToString());
            }
            else
            {
                UpgradeMessage.Text = String.Format(MainWindow._resources["UpgradeMessage"].ToString(), productName, majorVersion.ToString() + "." + minorVersion.ToString() + "." + buildVersion.ToString());
            }
            UpgradeInfoMessage.Text = String.Format(MainWindow._resources["UpgradeInfoMessage"].ToString(), productName);
            Title = productName + " " + majorVersion.ToString();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // The window closes before the download starts, but its stored fields and Icon are
            // still read afterwards.
            this.Close();

            Download downloader = new Download(versionLink);
            downloader.DownloadAndInstall(productName, majorVersion, minorVersion, buildVersion, this.Icon ,null);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
