/*
 * Downloads an installer into the temporary folder with WebClient, showing its progress in a small
 * modeless window, then starts it. The window and the client are tied together by events. Progress
 * moves the bar. Completion closes the window and disposes the client. Closing the window cancels
 * the download.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ops
{
    /// <summary>Downloads a product's installer and runs it.</summary>
    public class Download
    {
        private readonly string link;

        public Download(string link)
        {
            this.link = link;
        }

        /// <summary>
        /// Downloads the installer at the link into the temporary folder, showing the progress in a
        /// small window, then runs it. Closing the window cancels the download.
        /// </summary>
        public void DownloadAndInstall(string productName, int major, int minor, int build, ImageSource icon, Window owner = null)
        {
            string version = major + "." + minor + "." + build;
            string name = Path.GetFileName(new Uri(link).LocalPath);
            // With link …/x.exe, product P and version 1.2.3, the file is %TEMP%\P_1.2.3_x.exe. A
            // link whose path ends in "/" gives an empty name, so setup.exe is used.
            string file = Path.Combine(Path.GetTempPath(), productName + "_" + version + "_" + (name.Length > 0 ? name : "setup.exe"));
            ProgressBar bar = new ProgressBar { Height = 20, Margin = new Thickness(10) };
            Window window = new Window
            {
                Title = productName + " " + version,
                Icon = icon,
                Owner = owner,
                Content = bar,
                Width = 360,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen
            };
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (s, e) => bar.Value = e.ProgressPercentage;
            client.DownloadFileCompleted += (s, e) =>
            {
                window.Close();
                client.Dispose();
                // The installer runs only after a complete download. A cancel from closing the
                // window, or an error, leaves it unstarted.
                if (e.Error == null && !e.Cancelled)
                    Process.Start(file);
            };
            window.Closed += (s, e) => client.CancelAsync();
            client.DownloadFileAsync(new Uri(link), file);
            // Show returns at once, so the method returns before the download ends.
            window.Show();
        }
    }
}
