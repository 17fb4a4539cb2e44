/*
 * A reusable page header control exposing a title, a description and the description's brush as
 * dependency properties, so markup can set, style or bind them. The constructor builds the visual
 * tree and then loads the badge image. The help button hands off to MainWindow.OpenHelp.
 */
using System;
using ActivationClientLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using DeactivationClientLibrary;
using System.Windows.Shell;
using System.Windows.Interop;
using System.Drawing;



namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for PageHeader.xaml
    /// </summary>
    public partial class PageHeader : System.Windows.Controls.UserControl
    {
        public PageHeader()
        {
            InitializeComponent();
            // The pack URI resolves badge.png from the ActivationClientLibrary assembly's
            // resources. It is assigned after InitializeComponent, since BadgeImage does not exist
            // before that call.
            BadgeImage.Source = new BitmapImage(new Uri("pack://application:,,,/ActivationClientLibrary;component/Images/badge.png"));
        }

        public string PageTitle
        {
            // These wrappers only forward to GetValue and SetValue. Bindings and styles write the
            // dependency property directly, so logic placed here would be bypassed.
            get { return (string)GetValue(PageTitleProperty); }
            set { SetValue(PageTitleProperty, value); }
        }

        public string PageDescription
        {
            get { return (string)GetValue(PageDescriptionProperty); }
            set { SetValue(PageDescriptionProperty, value); }
        }

        public System.Windows.Media.Brush DescriptionColor
        {
            get { return (System.Windows.Media.Brush)GetValue(DescriptionColorProperty); }
            set { SetValue(DescriptionColorProperty, value); }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.OpenHelp();
        }

        public static readonly DependencyProperty PageTitleProperty =
          DependencyProperty.Register("PageTitle", typeof(string), typeof(PageHeader));

        public static readonly DependencyProperty PageDescriptionProperty =
            DependencyProperty.Register("PageDescription", typeof(string), typeof(PageHeader));

        /// <summary>
        /// DescriptionColor defaults to black when unset, while the two string properties default
        /// to null.
        /// </summary>
        public static readonly DependencyProperty DescriptionColorProperty =
            DependencyProperty.Register("DescriptionColor", typeof(System.Windows.Media.Brush), typeof(PageHeader), new PropertyMetadata(System.Windows.Media.Brushes.Black));
    }
}
