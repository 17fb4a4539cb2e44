using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace OAuthGmail
{
    /// <summary>
    /// Shown while the user signs in in the browser (authThread runs Email.TryAuthorize, which
    /// closes it when done). Closed before the sign-in stored new tokens, it counts as canceled: the
    /// sign-in is stopped and the tokens TryAuthorize set aside (the _copy files) are put back.
    /// The window is built when shown, and the class holds no WPF field, so that Email, which keeps
    /// one, also loads where WPF doesn't run (Server mode shows no window).
    /// </summary>
    public class WaitWindow
    {
        private readonly Thread authThread;
        private readonly string user;
        private readonly string tokensPath;
        private readonly ClientData clientData;
        private Action close;

        public WaitWindow(Thread authThread, string user, string tokensPath, ClientData clientData)
        {
            this.authThread = authThread;
            this.user = user;
            this.tokensPath = tokensPath;
            this.clientData = clientData;
            // TryAuthorize closes the window through Application.Current's dispatcher.
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        }

        public bool Canceled { get; private set; }

        public bool? ShowDialog()
        {
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, Width = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Sign in to the e-mail account in the browser window that opened.", Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(cancelButton);
            Window window = new Window
            {
                Title = clientData.ClientName,
                Content = panel,
                Width = 380,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Topmost = true
            };
            window.Closing += Window_Closing;
            close = window.Close;
            return window.ShowDialog();
        }

        public void Close()
        {
            close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            string tokens = tokensPath + "\\" + "Google.Apis.Auth.OAuth2.Responses.TokenResponse-" + user;
            if (File.Exists(tokens))
                return;

            Canceled = true;
            authThread.Abort();
            if (File.Exists(tokens + "_copy"))
                File.Move(tokens + "_copy", tokens);
            if (File.Exists(tokensPath + "\\" + user + "_copy.txt"))
                File.Move(tokensPath + "\\" + user + "_copy.txt", tokensPath + "\\" + user + ".txt");
        }
    }
}
