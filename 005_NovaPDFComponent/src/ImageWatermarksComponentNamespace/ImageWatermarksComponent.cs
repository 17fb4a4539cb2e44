/*
 * Edits an image-watermark preset and renders a preview of it. InternalInitView builds the
 * location list and sets defaults. InternalLoadData copies the preset into the bindable view
 * properties, decrypting the password, and then rebuilds the bitmap through UpdateImageDetails.
 * InternalStoreData copies the values back and encrypts the password. UpdateImageDetails resolves
 * the image path, loading it under supplied credentials when needed and falling back to
 * default.png on any failure. GetPreview draws that bitmap through a ThresholdEffect into a
 * device-scaled RenderTargetBitmap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using WAFramework;
using CustomControls;
using System.Windows;
using System.Runtime.InteropServices;
using System.Security.Principal;
using NovaPDFUtils.NovaUtil;
using System.Security;
using System.IO;
using System.Resources;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Image = System.Windows.Controls.Image;

namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    public class ImageWatermarksComponent : Component
    {
        /// <summary>
        /// Loaded from XAML in the constructor; only its ImageErrorCaption and ImageErrorText
        /// entries are read, for the warning dialog in UpdateImageDetails.
        /// </summary>
        private ResourceDictionary _resources;

        /// <summary>
        /// Supplies the module list, module ID and enabled flag passed to every WriteLog call in
        /// GetPreview.
        /// </summary>
        private ServiceClient.LogRegistryMonitor logMonitor;

        /// <summary>
        /// SetLastError is required so that Marshal.GetLastWin32Error can report why the logon
        /// failed when UpdateImageDetails throws its Win32Exception.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(String lpszUsername, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, out SafeTokenHandle phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);

        public ImageWatermarksComponent()
        {
            GUID = new Guid("{6A75C3BA-38B0-4ed4-97B1-8610CFE74BAC}");

            _resources = new ResourceDictionary();
            // Setting Source loads the dictionary immediately, so the message resources exist
            // before any preview is built.
            _resources.Source = new Uri("/NovaPDFComponent;component/ImageWatermarksComponent/imagewatermarksresources.xaml", UriKind.Relative);

            logMonitor = new ServiceClient.LogRegistryMonitor();
        }

        protected override void InternalInitView()
        {
            // The list is built only on the first call and kept afterwards, so InternalLoadData
            // always indexes into the same list.
            if (LocationListView == null)
            {
                LocationListView = new List<KeyValuePair<ComboData, string>>();
                foreach (ComboData combo in LocationManager.GetLocations())
                {
                    // Index 0 gets the desktop icon; every other index gets the server icon.
                    string image = combo.Index == 0 ? "Images\\DesktopSmall.ico" : "Images\\ServerSmall.ico";
                    LocationListView.Add(new KeyValuePair<ComboData, string>(combo, image));
                }
            }

            // Defaults in effect until a preset is loaded: opacity 100 becomes 1.0 in GetPreview,
            // and the colour string is opaque black.
            ImageFileView = "default.png";
            OpacityView = 100;
            TransparentColorView = @"#FF000000";
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            var currentPreset = (CurrentPreset as ImageWatermarksPreset);
            // The Location enum value is used directly as a list index, so the list order must
            // match LocationType numbering; for example, a value of 1 selects the second entry. An
            // out-of-range value throws.
            LocationView = LocationListView[(int)currentPreset.Location];
            ImageFileView = currentPreset.ImageFile;
            UserNameView = currentPreset.UserName;
            // The stored password is encrypted, and InternalStoreData re-encrypts it with the same
            // key constant. Between those calls PasswordView holds plain text.
            PasswordView = CryptUtil.NovaCryptUtil.DecryptString(currentPreset.Password, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            TransparencyView = currentPreset.Transparency;
            TransparentColorView = currentPreset.TransparentColor;
            OpacityView = currentPreset.Opacity;
            ColorVariationView = currentPreset.ColorVariation;
            ViewView = currentPreset.View;
            PrintView = currentPreset.Print;
            ExportView = currentPreset.Export;

            // Passing false keeps a failed image load from opening the warning dialog during data
            // loading.
            UpdateImageDetails(false);
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();

            var currentPreset = (CurrentPreset as ImageWatermarksPreset);
            // Reverses the mapping in InternalLoadData by turning the selected entry's
            // ComboData.Index back into a LocationType.
            currentPreset.Location = (LocationType)LocationView.Key.Index;
            currentPreset.ImageFile = ImageFileView;
            currentPreset.UserName = UserNameView;
            currentPreset.Password = CryptUtil.NovaCryptUtil.EncryptString(PasswordView, CryptUtil.NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            currentPreset.Transparency = TransparencyView;
            currentPreset.TransparentColor = TransparentColorView;
            currentPreset.Opacity = OpacityView;
            currentPreset.ColorVariation = ColorVariationView;
            currentPreset.View = ViewView;
            currentPreset.Print = PrintView;
            currentPreset.Export = ExportView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            var dummy = new ImageWatermarksPreset();
            // Default() fills in the preset's default values before the framework uses it.
            dummy.Default();
            return dummy;
        }

        public override Type GetPresetType()
        {
            return typeof(ImageWatermarksPreset);
        }

        /// <summary>
        /// OnLoad decodes the whole image during EndInit, so the file is not kept open afterwards.
        /// IgnoreImageCache makes a reload of the same URI read the file again instead of reusing a
        /// cached copy.
        /// </summary>
        private BitmapImage CreateBitmapImage(Uri uriSource)
        {
            var result = new BitmapImage();
            result.BeginInit();
            result.CacheOption = BitmapCacheOption.OnLoad;
            result.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            result.UriSource = uriSource;
            result.EndInit();
            return result;
        }

        /// <summary>
        /// When message is true, a failed load also shows a warning dialog. ImageOnServer becomes
        /// Visible only in the server-location case below; every path through the try block
        /// collapses it.
        /// </summary>
        public void UpdateImageDetails(bool message)
        {
            bool isServer = false;
            // isServer stays false when GlobalValues is missing or has no "isServer" key.
            if (GlobalValues != null && GlobalValues.ContainsKey("isServer"))
            {
                isServer = (bool)(GlobalValues["isServer"]);
            }
            // A server location (index 1) seen from a non-server machine shows the placeholder
            // image. The return here comes before the try, so the finally block does not collapse
            // ImageOnServer again.
            if (LocationView.Key.Index == 1 && !isServer)
            {
                GraphicalImageView = CreateBitmapImage(new Uri(GlobalValues["filesPath"] + @"\DefaultFiles\default.png", System.UriKind.RelativeOrAbsolute));
                ImageOnServer = Visibility.Visible;
                return;
            }

            try
            {
                // A null or empty file name clears the preview instead of falling back to the
                // default image; GetPreview then returns an empty image.
                if (ImageFileView == null || ImageFileView.Length == 0)
                {
                    GraphicalImageView = null;
                    return;
                }
                // MacroPreviewConverter expands macros in the file name using GlobalValues. The
                // backslash test below is made on the unexpanded name.
                string pname = new MacroPreviewConverter().Convert(new object[] { ImageFileView, GlobalValues }, null, null, null).ToString();
                string p = pname;
                // A name without a backslash is treated as a bare file in the default-files
                // folder. For example, "default.png" becomes filesPath\DefaultFiles\default.png on
                // a client and filesPath\oemID\DefaultFiles\default.png on a server.
                if (!ImageFileView.Contains("\\"))
                {
                    if (!isServer)
                    {
                        p = (string)GlobalValues["filesPath"] + @"\DefaultFiles\" + pname;
                    }
                    else
                    {
                        p = (string)GlobalValues["filesPath"] + @"\" + (string)GlobalValues["oemID"] + @"\DefaultFiles\" + pname;
                    }
                }

                // Credentials are used only when both are non-empty. A null user name or password
                // throws here, and the catch block then falls back to default.png.
                if (UserNameView.Length > 0 && PasswordView.Length > 0)
                {
                    SafeTokenHandle safeTokenHandle = null;

                    // With this Windows logon type, the token uses the supplied credentials only
                    // for outbound network access while the local identity stays the same.
                    const int LOGON32_LOGON_NEW_CREDENTIALS = 9;

                    // Call LogonUser to obtain a handle to an access token.
                    if (!LogonUser(UserNameView, ".", PasswordView, LOGON32_LOGON_NEW_CREDENTIALS, 0, out safeTokenHandle))
                    {
                        // The exception is caught below, so a bad logon ends in the default image
                        // and, if requested, the warning dialog.
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }

                    // Disposing the token after the impersonation block releases the logon handle.
                    using (safeTokenHandle)
                    {
                        // Use the token handle returned by LogonUser.
                        using (WindowsImpersonationContext impersonatedUser = new WindowsIdentity(safeTokenHandle.DangerousGetHandle()).Impersonate())
                        {
                            // Load the image as the user.
                            GraphicalImageView = CreateBitmapImage(new Uri(Environment.ExpandEnvironmentVariables(p), UriKind.Absolute));
                            // Reverts to the process identity before the context is disposed.
                            impersonatedUser.Undo();
                        }
                    }
                }
                else
                {
                    // Without credentials the path may also be relative, unlike the Absolute URI
                    // used in the impersonated branch.
                    GraphicalImageView = CreateBitmapImage(new Uri(Environment.ExpandEnvironmentVariables(p), UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception)
            {
                // The fallback path follows the same client and server folder rule as the one used
                // for bare file names.
                if (!isServer)
                {
                    GraphicalImageView = CreateBitmapImage(new Uri((string)GlobalValues["filesPath"] + @"\DefaultFiles\default.png", System.UriKind.RelativeOrAbsolute));
                }
                else
                {
                    GraphicalImageView = CreateBitmapImage(new Uri((string)GlobalValues["filesPath"] + @"\" + (string)GlobalValues["oemID"] + @"\DefaultFiles\default.png", System.UriKind.RelativeOrAbsolute));
                }
                if (message)
                {
                    MessageBoxWindow ms = new MessageBoxWindow(CustomControls.MessageBoxWindow.MessageType.Warning, CustomControls.MessageBoxWindow.BoxType.Ok)
                    {
                        MessageCaption = _resources["ImageErrorCaption"].ToString(),
                        MessageText = _resources["ImageErrorText"].ToString()
                    };
                    // Owner and icon are set only when the host supplied MainWindow; otherwise the
                    // dialog has no owner.
                    if (GlobalValues.ContainsKey("MainWindow"))
                    {
                        ms.Owner = GlobalValues["MainWindow"] as System.Windows.Window;
                        ms.Icon = (GlobalValues["MainWindow"] as Window).Icon;
                    }
                    ms.ShowDialog();
                }
            }
            finally
            {
                // This also runs for the empty-file-name return inside the try block.
                ImageOnServer = Visibility.Collapsed;
            }
        }

        public override object GetPreview(double width = -1, double height = -1)
        {
            // The file name and line come from a new StackFrame, so the trace points to this call
            // site.
            ServiceClient.Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview IMageWTM: start");

            UpdateImageDetails(false);

            ServiceClient.Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview IMageWTM: after update details");

            // An empty Image is returned when there is no bitmap, for example after an empty file
            // name.
            if (GraphicalImageView == null)
            {
                return new Image();
            }

            GraphicalImageView.DecodePixelWidth = 125;
            GraphicalImageView.DecodePixelHeight = 125;

            Image image = new Image();
            image.Source = GraphicalImageView;
            // The image is sized to the source's device-independent size.
            image.Width = image.Source.Width;
            image.Height = image.Source.Height;

            // Percentages become 0..1 fractions; for example, ColorVariationView 25 gives
            // Threshold 0.25 and OpacityView 100 gives Opacity 1.0. A null colour means
            // Transparent, while a colour string that cannot be parsed throws out of GetPreview.
            var te = new ThresholdEffect
            {
                EffectEnabled = TransparencyView ? 1 : 0,
                Threshold = ColorVariationView / 100.0,
                Opacity = OpacityView / 100.0,
                TransparentColor = TransparentColorView != null ? (System.Windows.Media.Color)(ColorConverter.ConvertFromString(TransparentColorView)) : System.Windows.Media.Colors.Transparent
            };
            image.Effect = te;
            // The Viewbox is not in a visual tree, so Measure, Arrange and UpdateLayout must run
            // before Render; without layout the render target would receive nothing.
            Viewbox view = new Viewbox();
            view.Child = image;
            view.Measure(new System.Windows.Size(GraphicalImageView.Width, GraphicalImageView.Height));
            view.Arrange(new Rect(0, 0, GraphicalImageView.Width, GraphicalImageView.Height));
            view.UpdateLayout();

            // At 96 DPI one pixel equals one device-independent unit, so the bitmap matches the
            // image size. The int casts drop any fractional part.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)GraphicalImageView.Width, (int)GraphicalImageView.Height, (int)96, (int)96, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(view);

            // TransformToDevice holds the main window's DPI scale; at 144 DPI M11 and M22 are 1.5,
            // so the preview is enlarged 1.5 times to look sharp at device resolution.
            Matrix m = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            var imagePreview = new Image
            {
                Source = bmp,
                RenderTransform = new ScaleTransform(m.M11, m.M22)
            };

            ServiceClient.Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview IMageWTM: after image source");

            return imagePreview;
        }

        #region Presentation Model

        private BitmapImage _graphicalImageView;
        /// <summary>
        /// StoreEnabled is cleared only around NotifyPropertyChanged and then restored to its
        /// earlier value, so this notification runs with storing disabled. OnRefresh runs after the
        /// restore.
        /// </summary>
        public BitmapImage GraphicalImageView
        {
            get { return _graphicalImageView; }
            set
            {
                _graphicalImageView = value;
                bool oldStoreEnabled = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("GraphicalImageView");
                StoreEnabled = oldStoreEnabled;
                OnRefresh("GraphicalImageView");
            }
        }

        private Visibility _imageOnServer;
        /// <summary>
        /// Uses the same StoreEnabled guard as GraphicalImageView.
        /// </summary>
        public Visibility ImageOnServer
        {
            get { return _imageOnServer; }
            set
            {
                _imageOnServer = value;
                bool oldStoreEnabled = StoreEnabled;
                StoreEnabled = false;
                NotifyPropertyChanged("ImageOnServer");
                StoreEnabled = oldStoreEnabled;
                OnRefresh("ImageOnServer");
            }
        }

        private String _watermarkNameView;
        public String WatermarkNameView
        {
            get { return _watermarkNameView; }
            set
            {
                _watermarkNameView = value;
                NotifyPropertyChanged("WatermarkNameView");
                OnRefresh("WatermarkNameView");
            }
        }

        private KeyValuePair<ComboData, string> _locationView;
        /// <summary>
        /// Also sets PredefinedSelectedValue to the index as text, for example "1" for the server
        /// entry.
        /// </summary>
        public KeyValuePair<ComboData, string> LocationView
        {
            get { return _locationView; }
            set
            {
                _locationView = value;
                PredefinedSelectedValue = _locationView.Key.Index.ToString();
                NotifyPropertyChanged("LocationView");
                OnRefresh("LocationView");
            }
        }

        private List<KeyValuePair<ComboData, string>> _locationListView;
        public List<KeyValuePair<ComboData, string>> LocationListView
        {
            get { return _locationListView; }
            set
            {
                _locationListView = value;
                NotifyPropertyChanged("LocationListView");
                OnRefresh("LocationListView");
            }
        }

        private String _imageFileView;
        /// <summary>
        /// Setting the file name does not rebuild the bitmap; UpdateImageDetails must be called for
        /// the preview to change.
        /// </summary>
        public String ImageFileView
        {
            get { return _imageFileView; }
            set
            {
                _imageFileView = value;
                NotifyPropertyChanged("ImageFileView");
                OnRefresh("ImageFileView");
            }
        }

        private String _userNameView;
        public String UserNameView
        {
            get { return _userNameView; }
            set
            {
                _userNameView = value;
                NotifyPropertyChanged("UserNameView");
                OnRefresh("UserNameView");
            }
        }

        private String _passwordView;
        /// <summary>
        /// Holds the decrypted password, which is also passed directly to LogonUser.
        /// </summary>
        public String PasswordView
        {
            get { return _passwordView; }
            set
            {
                _passwordView = value;
                NotifyPropertyChanged("PasswordView");
                OnRefresh("PasswordView");
            }
        }

        private Boolean _transparencyView;
        public Boolean TransparencyView
        {
            get { return _transparencyView; }
            set
            {
                _transparencyView = value;
                NotifyPropertyChanged("TransparencyView");
                OnRefresh("TransparencyView");
            }
        }

        private String _transparentColorView;
        public String TransparentColorView
        {
            get { return _transparentColorView; }
            set
            {
                _transparentColorView = value;
                NotifyPropertyChanged("TransparentColorView");
                OnRefresh("TransparentColorView");
            }
        }

        private int _opacityView;
        /// <summary>
        /// Read as a percentage; GetPreview divides it by 100 to get the effect opacity.
        /// </summary>
        public int OpacityView
        {
            get { return _opacityView; }
            set
            {
                _opacityView = value;
                NotifyPropertyChanged("OpacityView");
                OnRefresh("OpacityView");
            }
        }

        private int _colorVariationView;
        /// <summary>
        /// Read as a percentage; GetPreview divides it by 100 to get the effect threshold.
        /// </summary>
        public int ColorVariationView
        {
            get { return _colorVariationView; }
            set
            {
                _colorVariationView = value;
                NotifyPropertyChanged("ColorVariationView");
                OnRefresh("ColorVariationView");
            }
        }

        private Boolean _viewView;
        /// <summary>
        /// ViewView, PrintView and ExportView are only copied to and from the preset and do not
        /// affect the preview.
        /// </summary>
        public Boolean ViewView
        {
            get { return _viewView; }
            set
            {
                _viewView = value;
                NotifyPropertyChanged("ViewView");
                OnRefresh("ViewView");
            }
        }

        private Boolean _printView;
        public Boolean PrintView
        {
            get { return _printView; }
            set
            {
                _printView = value;
                NotifyPropertyChanged("PrintView");
                OnRefresh("PrintView");
            }
        }

        private Boolean _exportView;
        public Boolean ExportView
        {
            get { return _exportView; }
            set
            {
                _exportView = value;
                NotifyPropertyChanged("ExportView");
                OnRefresh("ExportView");
            }
        }
        #endregion // Presentation Model
    }
}
