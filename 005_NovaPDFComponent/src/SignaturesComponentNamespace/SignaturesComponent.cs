using CustomControls;
using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WAFramework;
using ServiceClient;
using CryptUtil;

namespace NovaPDFComponent.SignaturesComponentNamespace
{
    /// <summary>
    /// Settings component for digital signatures: it maps SignaturesPreset to bindable view
    /// properties, keeps passwords encrypted in the preset, and renders the signature previews.
    /// </summary>
    public class SignaturesComponent : WAFramework.Component
    {
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword,
            int dwLogonType, int dwLogonProvider, out SafeTokenHandle phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);

        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

        private const int LOGON32_PROVIDER_DEFAULT = 0;

        public ResourceDictionary _resources;

        private LogRegistryMonitor logMonitor;

        public SignaturesComponent() : base()
        {
            GUID = new Guid("{B031158D-12E7-4A54-82D5-95420E73A321}");
            _resources = new ResourceDictionary
            {
                Source = new Uri("/NovaPDFComponent;component/SignaturesComponent/signaturesresources.xaml", UriKind.Relative)
            };
            logMonitor = new LogRegistryMonitor();
        }

        /// <summary>
        /// Sets up the lists and default view values. Font and location lists are built only once
        /// per instance; the certificate text starts as bracketed placeholders from the resources.
        /// </summary>
        protected override void InternalInitView()
        {
            if (FontListView == null)
            {
                FontReader fontReader = new FontReader();
                FontListView = fontReader.InstalledFonts;
            }
            if (ImageLocationListView == null)
            {
                ImageLocationListView = new List<KeyValuePair<ComboData, string>>();
                foreach (ComboData data in LocationManager.GetLocations())
                {
                    string iconname = (data.Index == (int)LocationType.Desktop) ? "Images\\DesktopSmall.ico" : "Images\\ServerSmall.ico";
                    ImageLocationListView.Add(new KeyValuePair<ComboData, string>(data, iconname));
                }
            }
            ImageFileNameView = "default.png";
            NameColorView = "#FF000000";
            LocationView = "";
            ReasonView = "";
            ContactInfoView = "";

            // Placeholder text is the resource label wrapped in square brackets; the details
            // string joins country, location, company and name with ", ".
            CertificateNameView = new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null).ToString();
            CertificateDetailsView = new StringInSquareBracketsConverter().Convert(_resources["CertCountry"].ToString(), null, null, null).ToString() + ", "
                                    + new StringInSquareBracketsConverter().Convert(_resources["CertLocation"].ToString(), null, null, null).ToString() + ", "
                                    + new StringInSquareBracketsConverter().Convert(_resources["CertCompany"].ToString(), null, null, null).ToString() + ", "
                                    + new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null).ToString();
            SelectedSystemCertificateView = new SystemCertificate();
            if (FileLocationListView == null)
            {
                FileLocationListView = new List<KeyValuePair<ComboData, string>>();
                foreach (ComboData data in LocationManager.GetLocations())
                {
                    string iconname = (data.Index == (int)LocationType.Desktop) ? "Images\\DesktopSmall.ico" : "Images\\ServerSmall.ico";
                    FileLocationListView.Add(new KeyValuePair<ComboData, string>(data, iconname));
                }

                // The first location is the default selection, and ClearFileFields resets to it as
                // well.
                FileLocationView = FileLocationListView[0];
            }
            CertificateFileView = "";
            CertificatePasswordView = "";
            FolderUserNameView = "";
            FolderPasswordView = "";
            FileCertOnServer = System.Windows.Visibility.Collapsed;
            GraphicalOnServer = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Copies the current preset into the view properties. The order matters: setting a
        /// certificate type flag clears the other two through their setters, and the image and file
        /// details are loaded last because they read the fields set above.
        /// </summary>
        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            SignaturesPreset preset = (SignaturesPreset)CurrentPreset;
            switch (preset.CertificateType)
            {
                case CertificateType.User:
                    {
                        UserCertificateView = true;
                        SelectedSystemCertificateView.Clear();
                        ClearFileFields();
                    }
                    break;
                case CertificateType.System:
                    {
                        SystemCertificateView = true;
                        // Dates are kept in UTC in the preset and in local time in the view;
                        // InternalStoreData converts them back.
                        SelectedSystemCertificateView.ExpirationDate = preset.SystemCertificateData.ExpirationDate.ToLocalTime();
                        SelectedSystemCertificateView.FriendlyName = preset.SystemCertificateData.FriendlyName;
                        SelectedSystemCertificateView.IssuedBy = preset.SystemCertificateData.IssuedBy;
                        SelectedSystemCertificateView.IssuedTo = preset.SystemCertificateData.IssuedTo;
                        SelectedSystemCertificateView.Subject = preset.SystemCertificateData.Subject;
                        SelectedSystemCertificateView.SubjectName = preset.SystemCertificateData.SubjectName;
                        ClearFileFields();
                    }
                    break;
                case CertificateType.File:
                    {
                        // The preset's LocationType value is used directly as an index into
                        // FileLocationListView. This relies on that list being built in the same
                        // order as the enum values from LocationManager.GetLocations().
                        FileLocationView = FileLocationListView[(int)preset.FileCertificateData.Location];
                        CertificateFileView = preset.FileCertificateData.CertificateFile;
                        // Passwords are stored encrypted in the preset and are kept decrypted only
                        // in the view properties.
                        CertificatePasswordView = NovaCryptUtil.DecryptString(preset.FileCertificateData.CertificatePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                        FolderUserNameView = preset.FileCertificateData.FolderUserName;
                        FolderPasswordView = NovaCryptUtil.DecryptString(preset.FileCertificateData.FolderPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                        FileCertificateView = true;
                    }
                    break;
            }
            ShowGraphicalNameView = preset.ShowGraphicalName;
            ShowGraphicalImageView = preset.ShowGraphicalImage;
            KeepAspectRatioView = preset.KeepAspectRatio;
            ShowCertificateNameView = preset.ShowCertificateName;
            ShowSigningDateView = preset.ShowSigningDate;
            ShowContactInfoView = preset.ShowContactInfo;
            ShowSigningReasonView = preset.ShowSigningReason;
            ShowSigningLocationView = preset.ShowSigningLocation;
            ShowCertificateDetailsView = preset.ShowCertificateDetails;
            ShowCertificateLabelsView = preset.ShowCertificateLabels;
            // The font is selected only if its name matches an installed font; otherwise FontView
            // keeps its earlier value.
            SelectFont(preset.FontName);
            CustomFontSizeView = preset.CustomFontSize;
            NameColorView = preset.NameColor;
            NameOpacityView = preset.NameOpacity;
            UseCustomFontSizeView = preset.UseCustomFontSize;
            // The image location is resolved by enum index in the same way as the file location
            // above.
            ImageLocationView = ImageLocationListView[(int)preset.ImageLocation];
            ImageFileNameView = preset.ImageFileName;
            ImageUserNameView = preset.ImageUserName;
            ImagePasswordView = NovaCryptUtil.DecryptString(preset.ImagePassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            ImageOpacityView = preset.ImageOpacity;
            ContactInfoView = preset.ContactInfo;
            ReasonView = preset.Reason;
            LocationView = preset.Location;
            ViewView = preset.View;
            PrintView = preset.Print;
            ExportView = preset.Export;
            UpdateImageDetails(false);
            if (preset.CertificateType == CertificateType.File)
            {
                UpdateFileDetails(false);
            }
        }

        /// <summary>
        /// Writes the view back to the preset. Only the certificate data of the selected type is
        /// updated, so data for the other types remains as last stored.
        /// </summary>
        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            SignaturesPreset preset = (SignaturesPreset)CurrentPreset;
            // Exactly one of the three flags is expected to be true, because their setters clear
            // each other. If none is set, CertificateType keeps its previous value.
            if (UserCertificateView)
            {
                preset.CertificateType = CertificateType.User;
            }
            else if (SystemCertificateView)
            {
                preset.CertificateType = CertificateType.System;
                preset.SystemCertificateData.ExpirationDate = SelectedSystemCertificateView.ExpirationDate.ToUniversalTime();
                preset.SystemCertificateData.FriendlyName = SelectedSystemCertificateView.FriendlyName;
                preset.SystemCertificateData.IssuedBy = SelectedSystemCertificateView.IssuedBy;
                preset.SystemCertificateData.IssuedTo = SelectedSystemCertificateView.IssuedTo;
                preset.SystemCertificateData.Subject = SelectedSystemCertificateView.Subject;
                preset.SystemCertificateData.SubjectName = SelectedSystemCertificateView.SubjectName;
            }
            else if (FileCertificateView)
            {
                preset.CertificateType = CertificateType.File;
                preset.FileCertificateData.Location = (LocationType)FileLocationView.Key.Index;
                preset.FileCertificateData.CertificateFile = CertificateFileView;
                // Passwords are encrypted before storage; an empty view value is still encrypted
                // and stored.
                preset.FileCertificateData.CertificatePassword = NovaCryptUtil.EncryptString(CertificatePasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
                preset.FileCertificateData.FolderUserName = FolderUserNameView;
                preset.FileCertificateData.FolderPassword = NovaCryptUtil.EncryptString(FolderPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            }
            preset.ShowGraphicalName = ShowGraphicalNameView;
            preset.ShowGraphicalImage = ShowGraphicalImageView;
            preset.KeepAspectRatio = KeepAspectRatioView;
            preset.ShowCertificateName = ShowCertificateNameView;
            preset.ShowSigningDate = ShowSigningDateView;
            preset.ShowContactInfo = ShowContactInfoView;
            preset.ShowSigningReason = ShowSigningReasonView;
            preset.ShowSigningLocation = ShowSigningLocationView;
            preset.ShowCertificateDetails = ShowCertificateDetailsView;
            preset.ShowCertificateLabels = ShowCertificateLabelsView;
            // FontView must be set by this point, since its name and type are read without a null
            // check.
            preset.FontName = FontView.FontName;
            preset.FontType = FontView.FontType;
            preset.CustomFontSize = CustomFontSizeView;
            preset.NameColor = NameColorView;
            preset.NameOpacity = NameOpacityView;
            preset.UseCustomFontSize = UseCustomFontSizeView;
            preset.ImageLocation = (LocationType)ImageLocationView.Key.Index;
            preset.ImageFileName = ImageFileNameView;
            preset.ImageUserName = ImageUserNameView;
            preset.ImagePassword = NovaCryptUtil.EncryptString(ImagePasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.ImageOpacity = ImageOpacityView;
            preset.ContactInfo = ContactInfoView;
            preset.Reason = ReasonView;
            preset.Location = LocationView;
            preset.View = ViewView;
            preset.Print = PrintView;
            preset.Export = ExportView;
        }

        /// <summary>
        /// Global values such as isServer may have changed, so the file certificate text is
        /// re-evaluated.
        /// </summary>
        protected override void ProcessGlobalChanges()
        {
            UpdateFileDetails(false);
        }

        public void UpdateUserDetails()
        {
            CertificateNameView = new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null).ToString();
            CertificateDetailsView = new StringInSquareBracketsConverter().Convert(_resources["CertCountry"].ToString(), null, null, null).ToString() + ", "
                                    + new StringInSquareBracketsConverter().Convert(_resources["CertLocation"].ToString(), null, null, null).ToString() + ", "
                                    + new StringInSquareBracketsConverter().Convert(_resources["CertCompany"].ToString(), null, null, null).ToString() + ", "
                                    + new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null).ToString();
        }

        public void UpdateSystemDetails()
        {
            CertificateNameView = SelectedSystemCertificateView.FriendlyName;
            CertificateDetailsView = SelectedSystemCertificateView.Subject;
        }

        /// <summary>
        /// Refreshes the certificate name and details from the file certificate. It applies only
        /// while the File option is selected, and an empty file path leaves the previous text
        /// unchanged.
        /// </summary>
        public void UpdateFileDetails(bool message)
        {
            if (FileCertificateView)
            {
                bool isServer = false;
                // The "isServer" flag is optional in GlobalValues and defaults to false when the
                // key is absent.
                if ((GlobalValues != null) && GlobalValues.ContainsKey("isServer"))
                {
                    isServer = (bool)GlobalValues["isServer"];
                }
                // The certificate file is on the server but this instance is not the server, so it
                // cannot be opened here; placeholders are shown together with the "on server"
                // notice.
                if ((FileLocationView.Key.Index == (int)LocationType.Server) && (!isServer))
                {
                    CertificateNameView = new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null).ToString();
                    CertificateDetailsView = new StringInSquareBracketsConverter().Convert(_resources["CertCountry"].ToString(), null, null, null).ToString() + ", "
                                                + new StringInSquareBracketsConverter().Convert(_resources["CertLocation"].ToString(), null, null, null).ToString() + ", "
                                                + new StringInSquareBracketsConverter().Convert(_resources["CertCompany"].ToString(), null, null, null).ToString() + ", "
                                                + new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null).ToString();
                    FileCertOnServer = System.Windows.Visibility.Visible;
                }
                else
                {
                    if ((CertificateFileView == null) || (CertificateFileView.Length == 0))
                    {
                        return;
                    }
                    // The password is passed here in plain text. Encryption happens only when the
                    // preset is stored.
                    FileCertificate cert = new FileCertificate(new FileCertificateData()
                    {
                        CertificateFile = CertificateFileView,
                        CertificatePassword = CertificatePasswordView,
                        FolderUserName = FolderUserNameView,
                        FolderPassword = FolderPasswordView
                    }, GlobalValues);
                    // An empty certificate name is treated as a failure to open the file (wrong
                    // path or password), and the placeholders are restored.
                    if ((cert.CertName != null) && (cert.CertName.Length > 0))
                    {
                        CertificateNameView = cert.CertName;
                        CertificateDetailsView = cert.CertDetails;
                    }
                    else
                    {
                        CertificateNameView = new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null).ToString();
                        CertificateDetailsView = new StringInSquareBracketsConverter().Convert(_resources["CertCountry"].ToString(), null, null, null).ToString()
                                                + ", " + new StringInSquareBracketsConverter().Convert(_resources["CertLocation"].ToString(), null, null, null).ToString()
                                                + ", " + new StringInSquareBracketsConverter().Convert(_resources["CertCompany"].ToString(), null, null, null).ToString()
                                                + ", " + new StringInSquareBracketsConverter().Convert(_resources["CertName"].ToString(), null, null, null);
                        if (message)
                        {
                            MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK)
                            {
                                MessageCaption = _resources["WindowTitle"].ToString(),
                                MessageText = _resources["FileCertError"].ToString()
                            };
                            // The owner is set only when the main window is known, so the dialog
                            // centres and stacks over it.
                            if (GlobalValues.ContainsKey("MainWindow"))
                            {
                                messageBox.Owner = (GlobalValues["MainWindow"] as Window);
                                messageBox.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                            }
                            messageBox.ShowDialog();
                        }
                    }
                    FileCertOnServer = System.Windows.Visibility.Collapsed;
                }
                // StoreEnabled is switched off around these notifications so that a display-only
                // refresh does not write back into the preset; the previous value is then
                // restored.
                bool initialStoreEnabled = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("CertificateNameView");
                NotifyPropertyChanged("CertificateDetailsView");
                StoreEnabled = initialStoreEnabled;
            }
        }

        private BitmapImage CreateBitmapImage(Uri uriSource)
        {
            BitmapImage imgsrc = new BitmapImage();
            imgsrc.BeginInit();
            // OnLoad reads the whole file during EndInit and closes it, so the file is not kept
            // locked and any impersonation needed to read it only has to last for this call.
            // IgnoreImageCache makes an image replaced under the same path load fresh rather than
            // from the WPF cache.
            imgsrc.CacheOption = BitmapCacheOption.OnLoad;
            imgsrc.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            imgsrc.UriSource = uriSource;
            imgsrc.EndInit();
            return imgsrc;
        }

        /// <summary>
        /// Loads GraphicalImageView from the configured image file. It does nothing when the
        /// graphical image is switched off; when loading fails, the default image is used instead.
        /// </summary>
        public void UpdateImageDetails(bool message)
        {
            if (ShowGraphicalImageView)
            {
                bool isServer = false;
                if ((GlobalValues != null) && GlobalValues.ContainsKey("isServer"))
                {
                    isServer = (bool)GlobalValues["isServer"];
                }
                // The server-location test uses ImageLocationView (the image file's location).
                // When the client is not the server, the default image is shown together with the
                // "on server" notice.
                if ((ImageLocationView.Key.Index == (int)LocationType.Server) && (!isServer))
                {
                    GraphicalImageView = CreateBitmapImage(new Uri((string)GlobalValues["filesPath"] + "\\DefaultFiles\\default.png", UriKind.RelativeOrAbsolute));
                    GraphicalOnServer = System.Windows.Visibility.Visible;
                    return;
                }
                try
                {
                    if ((ImageFileNameView == null) || (ImageFileNameView.Length == 0))
                    {
                        GraphicalImageView = null;
                        return;
                    }
                    // Macros in the file name are expanded for preview before the path is built.
                    string file = new MacroPreviewConverter().Convert(new object[] { ImageFileNameView, GlobalValues }, null, null, null).ToString();
                    string path = file;
                    // A name with no backslash is treated as a bare file name and is looked up in
                    // the DefaultFiles folder. On a server that folder sits under the oemID
                    // subfolder.
                    if (!ImageFileNameView.Contains("\\"))
                    {
                        if (!isServer)
                        {
                            path = (string)GlobalValues["filesPath"] + "\\DefaultFiles\\" + file;
                        }
                        else
                        {
                            path = (string)GlobalValues["filesPath"] + "\\" + (string)GlobalValues["oemID"] + "\\DefaultFiles\\" + file;
                        }
                    }
                    // Impersonation is used only when both a user name and a password are given;
                    // with either one empty, the file is read under the current identity.
                    if ((ImageUserNameView.Length > 0) && (ImagePasswordView.Length > 0))
                    {
                        SafeTokenHandle safeTokenHandle = null;
                        // Call LogonUser to obtain a handle to an access token.
                        bool returnValue = LogonUser(ImageUserNameView, ".", ImagePasswordView,
                            LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT,
                            out safeTokenHandle);

                        // LogonUser signals failure by returning false; the Win32 error is read
                        // straight after the call so that no other API call overwrites it. The
                        // exception lands in the catch below, which substitutes the default image.
                        if (returnValue == false)
                        {
                            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                        }
                        // The token stays open until the impersonation context is undone. The
                        // bitmap is loaded with OnLoad, so the file is fully read while still
                        // impersonating and is not touched again afterwards.
                        using (safeTokenHandle)
                        {
                            using (WindowsImpersonationContext impersonatedUser = new WindowsIdentity(safeTokenHandle.DangerousGetHandle()).Impersonate())
                            {
                                GraphicalImageView = CreateBitmapImage(new Uri(Environment.ExpandEnvironmentVariables(path), UriKind.Absolute));
                                impersonatedUser.Undo();
                            }
                        }
                    }
                    else
                    {
                        GraphicalImageView = CreateBitmapImage(new Uri(Environment.ExpandEnvironmentVariables(path), UriKind.Absolute));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    if (!isServer)
                    {
                        GraphicalImageView = CreateBitmapImage(new Uri((string)GlobalValues["filesPath"] + "\\DefaultFiles\\default.png", UriKind.RelativeOrAbsolute));
                    }
                    else
                    {
                        GraphicalImageView = CreateBitmapImage(new Uri((string)GlobalValues["filesPath"] + "\\" + (string)GlobalValues["oemID"] + "\\DefaultFiles\\default.png", UriKind.RelativeOrAbsolute));
                    }
                    if (message)
                    {
                        MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK)
                        {
                            MessageCaption = _resources["WindowTitle"].ToString(),
                            MessageText = _resources["GraphicalImageError"].ToString()
                        };
                        if (GlobalValues.ContainsKey("MainWindow"))
                        {
                            messageBox.Owner = (GlobalValues["MainWindow"] as Window);
                            messageBox.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                        }
                        messageBox.ShowDialog();
                    }
                }
                finally
                {
                    // Runs on both the success path and the failure path. The early return for the
                    // server case happens before the try block, so the Visible value set there is
                    // kept.
                    GraphicalOnServer = System.Windows.Visibility.Collapsed;
                }
            }
        }

        public override Preset CreateDefaultPresetInstance()
        {
            SignaturesPreset preset = new SignaturesPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(SignaturesPreset);
        }

        private void SelectFont(string fontName)
        {
            foreach (FontData fontData in FontListView)
            {
                if (fontData.FontName == fontName)
                {
                    FontView = fontData;
                    return;
                }
            }
        }

        /// <summary>
        /// The preview control binds to this component, so it must reload from the current preset
        /// before being returned.
        /// </summary>
        public override object GetPreview(double width = -1, double height = -1)
        {
            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview Signature: start");

            PreviewAtom preview = new PreviewAtom();
            preview.DataContext = this;
            LoadData();

            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview Signature: after load data");

            return preview;
        }

        /// <summary>
        /// Resets the file certificate inputs to the first location with empty values, so a switch
        /// to User or System does not keep stale file credentials.
        /// </summary>
        public void ClearFileFields()
        {
            FileLocationView = FileLocationListView[0];
            CertificateFileView = string.Empty;
            CertificatePasswordView = string.Empty;
            FolderUserNameView = string.Empty;
            FolderPasswordView = string.Empty;
        }

        #region View Model

        #region UserView
        private Visibility _fileCertOnServer;

        private Visibility _graphicalOnServer;

        private SystemCertificate _selectedSystemCertificateView;

        private bool _userCertificateView;

        private bool _systemCertificateView;

        private bool _fileCertificateView;

        private bool _showGraphicalNameView;

        private bool _showGraphicalImageView;

        private bool _keepAspectRatioView;

        private bool _showCertificateNameView;

        private bool _showSigningDateView;

        private bool _showContactInfoView;

        private bool _showSigningReasonView;

        private bool _showSigningLocationView;

        private bool _showCertificateDetailsView;

        private bool _showCertificateLabelsView;

        private ObservableCollection<FontData> _fontListView;

        private FontData _fontView;

        private double _customFontSizeView;

        private bool _useCustomFontSizeView;

        private string _nameColorView;

        private int _nameOpacityView;

        private KeyValuePair<ComboData, string> _imageLocationView;

        private List<KeyValuePair<ComboData, string>> _imageLocationListView;

        private BitmapImage _graphicalImageView;

        private string _imageFileNameView;

        private string _imageUserNameView;

        private string _imagePasswordView;

        private int _imageOpacityView;

        private string _contactInfoView;

        private string _reasonView;

        private string _locationView;

        private KeyValuePair<ComboData, string> _fileLocationView;

        [NonSerialized]
        private List<KeyValuePair<ComboData, string>> _fileLocationListView;

        private string _certificateFileView;

        private string _certificatePasswordView;

        private string _folderUserNameView;

        private string _folderPasswordView;

        private string _certificateNameView;

        private string _certificateDetailsView;

        private bool _viewView;

        private bool _printView;

        private bool _exportView;

        //
        // Binded properties
        //

        public Visibility FileCertOnServer
        {
            get
            {
                return _fileCertOnServer;
            }
            set
            {
                _fileCertOnServer = value;
                // Visibility changes are display-only, so StoreEnabled is suspended while
                // notifying to avoid saving the preset.
                bool initialStoreEnabled = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("FileCertOnServer");
                StoreEnabled = initialStoreEnabled;
                OnRefresh("FileCertOnServer");
            }
        }

        public Visibility GraphicalOnServer
        {
            get
            {
                return _graphicalOnServer;
            }
            set
            {
                _graphicalOnServer = value;
                bool initialStoreEnabled = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("GraphicalOnServer");
                StoreEnabled = initialStoreEnabled;
                OnRefresh("GraphicalOnServer");
            }
        }

        public SystemCertificate SelectedSystemCertificateView
        {
            get
            {
                return _selectedSystemCertificateView;
            }
            set
            {
                _selectedSystemCertificateView = value;
                NotifyPropertyChanged("SelectedSystemCertificateView");
            }
        }

        /// <summary>
        /// Setting true clears the other two certificate flags, keeping at most one selected.
        /// Setting false changes only this flag.
        /// </summary>
        public bool UserCertificateView
        {
            get
            {
                return _userCertificateView;
            }
            set
            {
                _userCertificateView = value;
                if (_userCertificateView)
                {
                    SystemCertificateView = false;
                    FileCertificateView = false;
                    UpdateUserDetails();
                }
                NotifyPropertyChanged("UserCertificateView");
            }
        }

        public bool SystemCertificateView
        {
            get
            {
                return _systemCertificateView;
            }
            set
            {
                _systemCertificateView = value;
                if (_systemCertificateView)
                {
                    UserCertificateView = false;
                    FileCertificateView = false;
                    UpdateSystemDetails();
                }
                NotifyPropertyChanged("SystemCertificateView");
            }
        }

        /// <summary>
        /// Unlike the other two flags, this setter does not refresh the details; UpdateFileDetails
        /// has to be called separately.
        /// </summary>
        public bool FileCertificateView
        {
            get
            {
                return _fileCertificateView;
            }
            set
            {
                _fileCertificateView = value;
                if (_fileCertificateView)
                {
                    SystemCertificateView = false;
                    UserCertificateView = false;
                }
                NotifyPropertyChanged("FileCertificateView");
            }
        }

        public bool ShowGraphicalNameView
        {
            get
            {
                return _showGraphicalNameView;
            }
            set
            {
                _showGraphicalNameView = value;
                NotifyPropertyChanged("ShowGraphicalNameView");
                OnRefresh("ShowGraphicalNameView");
            }
        }

        public bool ShowGraphicalImageView
        {
            get
            {
                return _showGraphicalImageView;
            }
            set
            {
                _showGraphicalImageView = value;
                NotifyPropertyChanged("ShowGraphicalImageView");
                OnRefresh("ShowGraphicalImageView");
            }
        }

        public bool KeepAspectRatioView
        {
            get
            {
                return _keepAspectRatioView;
            }
            set
            {
                _keepAspectRatioView = value;
                NotifyPropertyChanged("KeepAspectRatioView");
                OnRefresh("KeepAspectRatioView");
            }
        }

        public bool ShowCertificateNameView
        {
            get
            {
                return _showCertificateNameView;
            }
            set
            {
                _showCertificateNameView = value;
                NotifyPropertyChanged("ShowCertificateNameView");
                OnRefresh("ShowCertificateNameView");
            }
        }

        public bool ShowSigningDateView
        {
            get
            {
                return _showSigningDateView;
            }
            set
            {
                _showSigningDateView = value;
                NotifyPropertyChanged("ShowSigningDateView");
                OnRefresh("ShowSigningDateView");
            }
        }

        public bool ShowContactInfoView
        {
            get
            {
                return _showContactInfoView;
            }
            set
            {
                _showContactInfoView = value;
                NotifyPropertyChanged("ShowContactInfoView");
                OnRefresh("ShowContactInfoView");
            }
        }

        public bool ShowSigningReasonView
        {
            get
            {
                return _showSigningReasonView;
            }
            set
            {
                _showSigningReasonView = value;
                NotifyPropertyChanged("ShowSigningReasonView");
                OnRefresh("ShowSigningReasonView");
            }
        }

        public bool ShowSigningLocationView
        {
            get
            {
                return _showSigningLocationView;
            }
            set
            {
                _showSigningLocationView = value;
                NotifyPropertyChanged("ShowSigningLocationView");
                OnRefresh("ShowSigningLocationView");
            }
        }

        public bool ShowCertificateDetailsView
        {
            get
            {
                return _showCertificateDetailsView;
            }
            set
            {
                _showCertificateDetailsView = value;
                NotifyPropertyChanged("ShowCertificateDetailsView");
                OnRefresh("ShowCertificateDetailsView");
            }
        }

        public bool ShowCertificateLabelsView
        {
            get
            {
                return _showCertificateLabelsView;
            }
            set
            {
                _showCertificateLabelsView = value;
                NotifyPropertyChanged("ShowCertificateLabelsView");
                OnRefresh("ShowCertificateLabelsView");
            }
        }

        public ObservableCollection<FontData> FontListView
        {
            get
            {
                return _fontListView;
            }
            set
            {
                _fontListView = value;
                NotifyPropertyChanged("FontListView");
                OnRefresh("FontListView");
            }
        }

        public FontData FontView
        {
            get
            {
                return _fontView;
            }
            set
            {
                _fontView = value;
                NotifyPropertyChanged("FontView");
                OnRefresh("FontView");
            }
        }

        public double CustomFontSizeView
        {
            get
            {
                return _customFontSizeView;
            }
            set
            {
                _customFontSizeView = value;
                NotifyPropertyChanged("CustomFontSizeView");
                OnRefresh("CustomFontSizeView");
            }
        }

        public bool UseCustomFontSizeView
        {
            get
            {
                return _useCustomFontSizeView;
            }
            set
            {
                _useCustomFontSizeView = value;
                NotifyPropertyChanged("UseCustomFontSizeView");
                OnRefresh("UseCustomFontSizeView");
            }
        }

        public string NameColorView
        {
            get
            {
                return _nameColorView;
            }
            set
            {
                _nameColorView = value;
                NotifyPropertyChanged("NameColorView");
                OnRefresh("NameColorView");
            }
        }

        public int NameOpacityView
        {
            get
            {
                return _nameOpacityView;
            }
            set
            {
                _nameOpacityView = value;
                NotifyPropertyChanged("NameOpacityView");
                OnRefresh("NameOpacityView");
            }
        }

        public KeyValuePair<ComboData, string> ImageLocationView
        {
            get
            {
                return _imageLocationView;
            }
            set
            {
                _imageLocationView = value;
                // The chosen location index is also published as PredefinedSelectedValue.
                // FileLocationView's setter writes the same property, so whichever location was
                // set last wins.
                PredefinedSelectedValue = _imageLocationView.Key.Index.ToString();
                NotifyPropertyChanged("ImageLocationView");
                OnRefresh("ImageLocationView");
            }
        }

        public List<KeyValuePair<ComboData, string>> ImageLocationListView
        {
            get
            {
                return _imageLocationListView;
            }
            set
            {
                _imageLocationListView = value;
                NotifyPropertyChanged("ImageLocationListView");
                OnRefresh("ImageLocationListView");
            }
        }

        public BitmapImage GraphicalImageView
        {
            get
            {
                return _graphicalImageView;
            }
            set
            {
                _graphicalImageView = value;
                // The loaded bitmap is display-only, so notifying about it must not trigger a
                // store.
                bool initialStoreEnabled = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("GraphicalImageView");
                StoreEnabled = initialStoreEnabled;
                OnRefresh("GraphicalImageView");
            }
        }

        public string ImageFileNameView
        {
            get
            {
                return _imageFileNameView;
            }
            set
            {
                _imageFileNameView = value;
                NotifyPropertyChanged("ImageFileNameView");
                OnRefresh("ImageFileNameView");
            }
        }

        public string ImageUserNameView
        {
            get
            {
                return _imageUserNameView;
            }
            set
            {
                _imageUserNameView = value;
                NotifyPropertyChanged("ImageUserNameView");
                OnRefresh("ImageUserNameView");
            }
        }

        public string ImagePasswordView
        {
            get
            {
                return _imagePasswordView;
            }
            set
            {
                _imagePasswordView = value;
                NotifyPropertyChanged("ImagePasswordView");
                OnRefresh("ImagePasswordView");
            }
        }

        public int ImageOpacityView
        {
            get
            {
                return _imageOpacityView;
            }
            set
            {
                _imageOpacityView = value;
                NotifyPropertyChanged("ImageOpacityView");
                OnRefresh("ImageOpacityView");
            }
        }

        public string ContactInfoView
        {
            get
            {
                return _contactInfoView;
            }
            set
            {
                _contactInfoView = value;
                NotifyPropertyChanged("ContactInfoView");
                OnRefresh("ContactInfoView");
            }
        }

        public string ReasonView
        {
            get
            {
                return _reasonView;
            }
            set
            {
                _reasonView = value;
                NotifyPropertyChanged("ReasonView");
                OnRefresh("ReasonView");
            }
        }

        public string LocationView
        {
            get
            {
                return _locationView;
            }
            set
            {
                _locationView = value;
                NotifyPropertyChanged("LocationView");
                OnRefresh("LocationView");
            }
        }

        public KeyValuePair<ComboData, string> FileLocationView
        {
            get
            {
                return _fileLocationView;
            }
            set
            {
                _fileLocationView = value;
                PredefinedSelectedValue = _fileLocationView.Key.Index.ToString();
                NotifyPropertyChanged("FileLocationView");
                OnRefresh("FileLocationView");
            }
        }

        public List<KeyValuePair<ComboData, string>> FileLocationListView
        {
            get
            {
                return _fileLocationListView;
            }
            set
            {
                _fileLocationListView = value;
                NotifyPropertyChanged("FileLocationListView");
                OnRefresh("FileLocationListView");
            }
        }

        public string CertificateFileView
        {
            get
            {
                return _certificateFileView;
            }
            set
            {
                _certificateFileView = value;
                NotifyPropertyChanged("CertificateFileView");
                OnRefresh("CertificateFileView");
            }
        }

        public string CertificatePasswordView
        {
            get
            {
                return _certificatePasswordView;
            }
            set
            {
                _certificatePasswordView = value;
                NotifyPropertyChanged("CertificatePasswordView");
                OnRefresh("CertificatePasswordView");
            }
        }

        public string FolderUserNameView
        {
            get
            {
                return _folderUserNameView;
            }
            set
            {
                _folderUserNameView = value;
                NotifyPropertyChanged("FolderUserNameView");
                OnRefresh("FolderUserNameView");
            }
        }

        public string FolderPasswordView
        {
            get
            {
                return _folderPasswordView;
            }
            set
            {
                _folderPasswordView = value;
                NotifyPropertyChanged("FolderPasswordView");
                OnRefresh("FolderPasswordView");
            }
        }

        public string CertificateNameView
        {
            get
            {
                return _certificateNameView;
            }
            set
            {
                // The equality check avoids repeated change notifications, because the preview
                // code reassigns these on every render.
                if (_certificateNameView != value)
                {
                    _certificateNameView = value;
                    NotifyPropertyChanged("CertificateNameView");
                    OnRefresh("CertificateNameView");
                }
            }
        }

        public string CertificateDetailsView
        {
            get
            {
                return _certificateDetailsView;
            }
            set
            {
                if (_certificateDetailsView != value)
                {
                    _certificateDetailsView = value;
                    NotifyPropertyChanged("CertificateDetailsView");
                    OnRefresh("CertificateDetailsView");
                }
            }
        }

        public bool ViewView
        {
            get
            {
                return _viewView;
            }
            set
            {
                _viewView = value;
                NotifyPropertyChanged("ViewView");
                OnRefresh("ViewView");
            }
        }

        public bool PrintView
        {
            get
            {
                return _printView;
            }
            set
            {
                _printView = value;
                NotifyPropertyChanged("PrintView");
                OnRefresh("PrintView");
            }
        }

        public bool ExportView
        {
            get
            {
                return _exportView;
            }
            set
            {
                _exportView = value;
                NotifyPropertyChanged("ExportView");
                OnRefresh("ExportView");
            }
        }
        #endregion

        /// <summary>
        /// Builds a signature appearance image. On the left is the optional graphic with the
        /// certificate name over it; on the right is a wrapped text label listing the enabled
        /// fields, each shown as "label: value; ".
        /// </summary>
        public Image GetImagePreview(int i)
        {
            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetImagePreview Signature: start");

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            Image graphicalImage = null;
            double dpiX = 1;     
            double dpiY = 1;      

            // PresentationSource.FromVisual returns null if the main window has no presentation
            // source yet, for example before it is shown; in that case this line throws.
            Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            dpiX = m.M11;
            dpiY = m.M22;
            if (ShowGraphicalImageView)
            {
                // Reloads GraphicalImageView so the preview reflects the current file, location
                // and credentials. GraphicalImageView is null when the file name is empty; in that
                // case the graphical image is skipped.
                UpdateImageDetails(false);
            }
            if (ShowGraphicalImageView && (GraphicalImageView != null))
            {
                graphicalImage = new Image();
                graphicalImage.Source = GraphicalImageView as ImageSource;
                graphicalImage.Width = graphicalImage.Source.Width;
                graphicalImage.Height = graphicalImage.Source.Height;
                // Opacity is stored as a percentage (0-100) and WPF expects a value from 0 to 1.
                // For example, 75 becomes 0.75.
                graphicalImage.Opacity = ((double)ImageOpacityView) / 100;
                graphicalImage.Stretch = KeepAspectRatioView ? System.Windows.Media.Stretch.Uniform : System.Windows.Media.Stretch.Fill;
                graphicalImage.StretchDirection = StretchDirection.Both;
                Viewbox viewbox = new Viewbox();
                viewbox.Child = graphicalImage;
                viewbox.Measure(new Size(GraphicalImageView.Width, GraphicalImageView.Height));
                viewbox.Arrange(new Rect(0, 0, GraphicalImageView.Width, GraphicalImageView.Height));
                viewbox.UpdateLayout();
                // The image is rasterised at its own pixel size and DPI, so the Viewbox stretch
                // (Uniform or Fill, depending on KeepAspectRatio) is applied inside the same
                // bounds. Measure and Arrange must run first, or the Viewbox renders with no size.
                RenderTargetBitmap bmp = new RenderTargetBitmap(GraphicalImageView.PixelWidth, GraphicalImageView.PixelHeight,
                    GraphicalImageView.DpiX, GraphicalImageView.DpiY, PixelFormats.Pbgra32);
                bmp.Render(viewbox);
                drawingContext.DrawImage(bmp, new Rect(0, 0, graphicalImage.Width, graphicalImage.Height));
            }

            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetImagePreview Signature: after graphical image");

            // Refreshes the name and details directly from the selected system certificate, so the
            // label text matches the current selection.
            if (SystemCertificateView)
            {
                CertificateNameView = SelectedSystemCertificateView.FriendlyName;
                CertificateDetailsView = SelectedSystemCertificateView.Subject;
            }
            if (FileCertificateView)
            {
                UpdateFileDetails(false);

                Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetImagePreview Signature: after update file details");
            }
            FormattedText certificateNameText = null;
            if (ShowGraphicalNameView)
            {
                // The name is always rendered at 32 units in the en-us culture. The colour string
                // must be one that BrushConverter accepts, such as "#FF000000"; otherwise
                // ConvertFromString throws.
                certificateNameText = new FormattedText(CertificateNameView,
                                                    new System.Globalization.CultureInfo("en-us"),
                                                    System.Windows.FlowDirection.LeftToRight,
                                                    new Typeface(new FontFamily(FontView.FontName), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                                                    32,
                                                    new BrushConverter().ConvertFromString(NameColorView) as Brush);
                if (graphicalImage != null)
                {
                    // Centres the name over the image horizontally. MinWidth is the width of the
                    // longest word, so the offset is an approximation, and it can go negative when
                    // the text is wider than half the image.
                    drawingContext.DrawText(certificateNameText, new Point((graphicalImage.Width / 2) - certificateNameText.MinWidth, 0));
                }
                else
                {
                    drawingContext.DrawText(certificateNameText, new Point(0, 0));
                }
            }
            drawingContext.Close();
            double nameTextWidth = (certificateNameText != null) ? certificateNameText.Width : 0;
            double nameTextHeight = (certificateNameText != null) ? certificateNameText.Height : 0;
            RenderTargetBitmap graphicalBitMap;
            if (GraphicalImageView != null)
            {
                // The canvas must hold both the image and the name text, which may be wider or
                // taller than the image. The +1 keeps a fractional text size from being cut off by
                // the int cast. For example, a 200x80 image with 215.4x42.6 text gives 216x81.
                graphicalBitMap = new RenderTargetBitmap((int)Math.Max(GraphicalImageView.PixelWidth, nameTextWidth) + 1,
                                                         (int)Math.Max(GraphicalImageView.PixelHeight, nameTextHeight) + 1,
                                                         GraphicalImageView.DpiX, GraphicalImageView.DpiY, PixelFormats.Pbgra32);
            }
            else
            {
                // Without an image there is no source DPI to copy, so the DPI comes from the main
                // window's device transform. 96 is the WPF device-independent unit, scaled by
                // M11/M22; at 150% scaling this gives 144.
                graphicalBitMap = new RenderTargetBitmap((int)nameTextWidth + 1, (int)nameTextHeight + 1, 96 * dpiX, 96 * dpiY, PixelFormats.Pbgra32);
            }
            graphicalBitMap.Render(drawingVisual);

            TextBlock imageLabel = new TextBlock();
            imageLabel.FontFamily = new FontFamily(FontView.FontName);
            imageLabel.TextWrapping = TextWrapping.Wrap;
            imageLabel.TextAlignment = TextAlignment.Center;
            imageLabel.Padding = new Thickness(2);
            imageLabel.MinHeight = 2.8;
            imageLabel.MinWidth = 2.8;
            string imageLabelText = string.Empty;
            // Fields are appended in a fixed order: name, location, reason, contact info, date,
            // details. The short prefixes are added only when labels are switched on.
            imageLabelText = (ShowCertificateNameView) ? (((ShowCertificateLabelsView) ? "CN: " : string.Empty) + CertificateNameView + "; ") : string.Empty;
            imageLabelText += (ShowSigningLocationView) ? (((ShowCertificateLabelsView) ? "L: " : string.Empty) + LocationView + "; ") : string.Empty;
            imageLabelText += (ShowSigningReasonView) ? (((ShowCertificateLabelsView) ? "R: " : string.Empty) + ReasonView + "; ") : string.Empty;
            imageLabelText += (ShowContactInfoView) ? (((ShowCertificateLabelsView) ? "CI: " : string.Empty) + ContactInfoView + "; ") : string.Empty;
            // The preview uses the current local time in the current culture's format, so the text
            // differs on every call.
            imageLabelText += (ShowSigningDateView) ? (((ShowCertificateLabelsView) ? "D: " : string.Empty) + DateTime.Now.ToString() + "; ") : string.Empty;
            imageLabelText += (ShowCertificateDetailsView) ? (((ShowCertificateLabelsView) ? "DTLS: " : string.Empty) + CertificateDetailsView + "; ") : string.Empty;
            imageLabel.Text = imageLabelText;
            FormattedText imageLabelFormatted = null;
            // Starting font size for the fitting loop below; a custom size replaces it outright.
            double pPP = 8;
            if (UseCustomFontSizeView)
            {
                // A custom size skips the fitting loop entirely, so pPP is used exactly as
                // configured, with no clamping to the bitmap size.
                pPP = CustomFontSizeView;
            }
            else
            {
                imageLabelFormatted = new FormattedText(imageLabelText,
                                                        new System.Globalization.CultureInfo("en-us"),
                                                        System.Windows.FlowDirection.LeftToRight,
                                                        new Typeface(imageLabel.FontFamily, imageLabel.FontStyle, imageLabel.FontWeight, imageLabel.FontStretch),
                                                        pPP,
                                                        Brushes.Black);
                imageLabelFormatted.TextAlignment = imageLabel.TextAlignment;
                imageLabelFormatted.MaxTextWidth = imageLabel.ActualWidth;
                // Grows the font size one point at a time until the text reaches the label's
                // MaxHeight or stops fitting its width, then steps back one point so the last
                // fitting size is used. Both limits come from a TextBlock that is never measured
                // or laid out, so the loop's result depends entirely on those values as they
                // stand.
                while ((imageLabelFormatted.Height < imageLabel.MaxHeight) && (imageLabelFormatted.MinWidth < imageLabelFormatted.MaxTextWidth))
                {
                    pPP++;
                    imageLabelFormatted.SetFontSize(pPP);
                }
                pPP--;
            }
            imageLabel.FontSize = pPP;
            imageLabel.LineStackingStrategy = LineStackingStrategy.MaxHeight;
            imageLabelFormatted = new FormattedText(imageLabelText,
                                                        new System.Globalization.CultureInfo("en-us"),
                                                        System.Windows.FlowDirection.LeftToRight,
                                                        new Typeface(imageLabel.FontFamily, imageLabel.FontStyle, imageLabel.FontWeight, imageLabel.FontStretch),
                                                        pPP,
                                                        Brushes.Black);
            // The label wraps at the width of the combined image-and-name bitmap, so the text
            // column is never wider than the graphic beside it.
            imageLabelFormatted.SetMaxTextWidths(new double[] { graphicalBitMap.Width });

            drawingVisual = new DrawingVisual();
            drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawImage(graphicalBitMap, new Rect(0, 0, graphicalBitMap.Width, graphicalBitMap.Height));
            // The label is drawn just to the right of the graphic, so the final bitmap needs room
            // for both side by side.
            drawingContext.DrawText(imageLabelFormatted, new Point(graphicalBitMap.Width, 0));
            drawingContext.Close();
            // Width is twice the graphic width because the label column above is capped at that
            // same width. Height takes the taller of graphic and label, plus one pixel against
            // truncation when casting to int.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)(2 * graphicalBitMap.Width),
                                                              (int)Math.Max(graphicalBitMap.Height, imageLabelFormatted.Height) + 1,
                                                              graphicalBitMap.DpiX, graphicalBitMap.DpiY, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);
            graphicalImage = new Image();
            graphicalImage.Source = bitmap as ImageSource;

#if DEBUG
            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(bitmap));
            // In debug builds the PNG is written to a fixed drive path named after i; this throws
            // if that drive or folder cannot be written.
            using (Stream stream = File.Create("D:\\" + i.ToString() + ".png"))
            {
                pngImage.Save(stream);
            }
#endif
            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "TRACE", "GetImagePreview Signature: end");

            return graphicalImage;
        }


        #endregion View Model

    }
}
