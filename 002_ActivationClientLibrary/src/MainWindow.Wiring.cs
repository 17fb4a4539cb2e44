/*
 * Connects the main window's controls to their event handlers once the window finishes
 * initializing. Many controls share one handler, so several buttons lead to the same close, back
 * or online-activation path. Hyperlinks and buttons that have no x:Name are found by searching a
 * named container's logical tree with FindUnnamed, which returns the first nameless element of the
 * requested type.
 */
using System;
using ActivationClientLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using Microsoft.Win32;
using DeactivationClientLibrary;
using System.Windows.Shell;
using System.Windows.Interop;
using Telemetry;


namespace ActivationClientLibrary
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IAppData
    {
        public static string magazineDescription = "Get a Free Key and Activate the program to use it";
        public static string buyButtonCaption = "Get free key";
        public static string upgradeButtonCaption = "Upgrade to pro";
        
        private static int helpId = 52;

        /// <summary>
        /// Runs once per instance, when initialization ends, so the XAML-named fields used below
        /// are already assigned. The base call comes first, so the Initialized event is raised
        /// before any of these handlers is attached.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Closed += Window_Closed;
            LicenseInfoTextBox.PreviewKeyDown += LicenseInfoTextBox_PreviewKeyDown;
            // TrialButton and ChangeTrialButton share one handler, as do EnterProductKeyButton,
            // ActivateOnlineNowButton and ChangeProductKeyButton.
            TrialButton.Click += TrialButton_Click;
            ChangeTrialButton.Click += TrialButton_Click;
            EnterProductKeyButton.Click += OnlineButton_Click;
            ReactivateButton.Click += ReactivateButton_Click;
            LoadActivationResponseButton.Click += AlreadyHaveActivationFileLink_Click;
            ActivateOnlineNowButton.Click += OnlineButton_Click;
            DeactivateButton.Click += DeactivateButton_Click;
            ChangeProductKeyButton.Click += OnlineButton_Click;
            BuyNowButton.Click += BuyNowButton_Click;
            UninstallButton.Click += UninstallButton_Click;
            ContactUsButton.Click += SalesSupportHyperlink_Click;
            // These hyperlinks have no name, so each is taken as the first unnamed Hyperlink
            // inside its named container. If there is none, FindUnnamed returns null and the +=
            // throws NullReferenceException during initialization.
            FindUnnamed<Hyperlink>(AddExtraLicencesLink).Click += AddExtraLicenses_Click;
            FindUnnamed<Hyperlink>(UpgradeLicencesLink).Click += UpgradeLicencesLink_Click;
            FindUnnamed<Hyperlink>(BuyMoreLicencesLink).Click += BuyMoreLicencesLink_Click;
            FindUnnamed<Hyperlink>(RegisterOnlineLink).Click += RegisterOnlineLink_Click;
            ViewLicenseAgreementLink.Click += ViewLicenseAgreementLink_Click;
            CancelButton.Click += CloseButton_Click;

            FeaturesMatrixHyperlink.Click += FeaturesMatrixHyperlink_Click;
            LicenseTypesLink.Click += LicenseTypesLink_Click;
            // All three radio buttons raise the same Checked handler whenever any of them becomes
            // checked.
            ComputerFloatingRadioButton.Checked += ComputerFloatingRadioButton_Checked;
            UserFixedRadioButton.Checked += ComputerFloatingRadioButton_Checked;
            UserFloatingRadioButton.Checked += ComputerFloatingRadioButton_Checked;
            TrialQuantityTextBox.PreviewKeyUp += QtyBox_PreviewKeyUp;
            StartTrialButton.Click += StartTrialButton_Click;
            BackButton1.Click += OnlineActivationBackButton1_Click;
            // Each activation grid's first nameless Button, in depth-first order, is bound to
            // CloseButton_Click. The same pattern repeats for the later grids.
            FindUnnamed<System.Windows.Controls.Button>(TrialGrid).Click += CloseButton_Click;

            KeyBox.LostFocus += KeyBox_LostFocus;
            ActivationHyperlink1.Click += ActivationHyperlink_Click;
            OnlineActivationBackButton1.Click += OnlineActivationBackButton1_Click;
            OnlineActivationNextButton1.Click += OnlineActivationNextButton1_Click;

            FindUnnamed<Hyperlink>(OnlineActivationGrid2).Click += ManageLicensesOnline_Click;
            RetryOnlineButton.Click += RetryOnlineButton_Click;
            UseHTTPConnectionCheckBox.Click += UseHTTPConnectionCheckBox_Click;
            ProxySettingsButton.Click += ProxySettingsButton_Click;
            LicenseFileTextBox.TextChanged += LicenseFileTextBox_TextChanged;
            LicenseFileBrowseButton.Click += BuyLicBrowseButton_Click;
            ServerLicenseQuantityTextBlock.PreviewKeyUp += QtyBox_PreviewKeyUp;
            ActivationHyperlink2.Click += ActivationHyperlink_Click;
            OnlineActivationBackButton2.Click += OnlineActivationBackButton2_Click;
            OnlineActivationNextButton2.Click += OnlineActivationNextButton2_Click;

            FindUnnamed<Hyperlink>(OnlineActivationGrid3).Click += PrivacyPolicyHyperlink_Click;
            ActivateButton.Click += ActivateButton_Click;
            ActivationHyperlink3.Click += ActivationHyperlink_Click;
            OnlineActivationBackButton3.Click += OnlineActivationBackButton3_Click;
            FindUnnamed<System.Windows.Controls.Button>(OnlineActivationGrid3).Click += CloseButton_Click;

            ActionButton.Click += ErrorButton_Click;
            ActionDeactivateButton.Click += DeactivateButton_Click;
            ActionOnlineActivationButton.Click += ChangeProductKeyButton_Click;
            RestartApplicationsButton.Click += RestartApplicationsButton_Click;
            MoreInformationLink.Click += MoreInformationLink_Click;
            BackButton3.Click += ChangeProductKeyButton_Click;
            CancelButton3.Click += RestartApplicationsButton_Click;
            CloseButton.Click += CloseButton_Click;

            SaveRequestButton.Click += SaveRequestButton_Click;
            FindUnnamed<Hyperlink>(ManualActivationGrid2).Click += Hyperlink_Click;
            SendEmailRequestButton.Click += SendEmailRequestButton_Click;
            BackButton5.Click += BackButton5_Click;
            FindUnnamed<System.Windows.Controls.Button>(ManualActivationGrid2).Click += CloseButton_Click;

            ActivationFileBrowseButton.Click += ActivationFileBrowseButton_Click;
            ManualActivationButton.Click += ManualActivationButton_Click;
            BackButton6.Click += BackButton6_Click;
            FindUnnamed<System.Windows.Controls.Button>(ManualActivationGrid3).Click += CloseButton_Click;
        }

        /// <summary>
        /// Does a depth-first search of root's logical descendants for an element of type T with an
        /// empty Name; root itself is not tested. Each child is checked and then searched into
        /// before its next sibling, so a match nested under an earlier child wins over a later
        /// sibling. Children that are not DependencyObjects, such as plain text strings, are
        /// skipped.
        /// </summary>
        private static T FindUnnamed<T>(DependencyObject root) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject element = child as DependencyObject;
                if (element == null)
                    continue;

                // Hyperlink also owns NameProperty, so reading it through FrameworkElement works
                // for content elements too. Example: a grid holding a named Button followed by an
                // unnamed one yields the second button.
                if (element is T && string.IsNullOrEmpty(element.GetValue(FrameworkElement.NameProperty) as string))
                    return (T)element;

                T found = FindUnnamed<T>(element);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
