/*
 * Builds the settings page for a page overlay: where the overlay file comes from (a location
 * picked from a list), its path, the credentials, the repeat count and the opacity, plus a scaled
 * preview of the page. The framework calls InternalInitView, which builds the location list,
 * before InternalLoadData, which indexes into that list. InternalLoadData copies an OverlaysPreset
 * into the bindable *View properties and decrypts the two passwords. InternalStoreData writes the
 * properties back and encrypts the passwords again, so the view properties hold plain text and the
 * preset holds the encrypted form. GetPreview draws the overlay's file name diagonally across a
 * page-sized grid.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using WAFramework;

using ServiceClient;

using NovaPDFUtils;
using NovaPDFUtils.NovaUtil;

using CryptUtil;
#endregion

namespace NovaPDFComponent.OverlaysComponentNamespace
{
    public class OverlaysComponent : WAFramework.Component
    {
        #region sctrEditorDesigner
        /// <summary>
        /// Loaded from overlayresources.xaml; GetPreview reads its "OverlayText" entry as the
        /// preview text when no overlay file is set.
        /// </summary>
        private ResourceDictionary _resources;
        #endregion

        #region log

        /// <summary>
        /// Supplies the module, id and enabled flag passed to every Utils.WriteLog trace call in
        /// GetPreview.
        /// </summary>
        private LogRegistryMonitor logMonitor;

        #endregion

        #region ctor

        public OverlaysComponent()
        {

            GUID = new Guid("{19065584-FE21-4478-A84B-4B92F8732E4E}");
            _resources = new System.Windows.ResourceDictionary();
            _resources.Source = new Uri("/NovaPDFComponent;component/OverlaysComponent/overlayresources.xaml", UriKind.Relative);

            logMonitor = new LogRegistryMonitor();
        }

        #endregion ctor

        #region overrides

        /// <summary>
        /// Builds the location list once; later calls keep the existing list because of the null
        /// check.
        /// </summary>
        protected override void InternalInitView()
        {
            if (LocationListView == null)
            {
                LocationListView = new List<KeyValuePair<ComboData, string>>();
                foreach (ComboData location in LocationManager.GetLocations())
                {
                    // The location with Index 0 gets the desktop icon and every other location
                    // gets the server icon. The string is an icon path, not a colour.
                    string strColor = (location.Index == 0) ? @"Images\DesktopSmall.ico" : @"Images\ServerSmall.ico";                    
                    LocationListView.Add(new KeyValuePair<ComboData, string>(location, strColor));
                }
            }
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            OverlaysPreset preset = CurrentPreset as OverlaysPreset;

            // Uses the preset's location value as a position in LocationListView. This needs
            // InternalInitView to have run first, and each location's Index must equal its
            // position in the list, because InternalStoreData turns Key.Index back into the
            // location value.
            LocationView = LocationListView[(int)preset.Location];
            OverlayFileView = preset.OverlayFile;
            // The view holds the decrypted password, so a binding shows it as plain text until
            // InternalStoreData encrypts it again.
            OverlayPasswordView = NovaCryptUtil.DecryptString(preset.OverlayPassword, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            UserNameView = preset.UserName;
            PasswordView = NovaCryptUtil.DecryptString(preset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            OverlayRepeatView = preset.OverlayRepeat;           
            OverlayOpacityView = preset.OverlayOpacity;
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            OverlaysPreset preset = CurrentPreset as OverlaysPreset;

            // The reverse of the lookup in InternalLoadData: the chosen entry's Index becomes the
            // stored location value.
            preset.Location = (LocationType)LocationView.Key.Index;
            preset.OverlayFile = OverlayFileView;
            preset.UserName = UserNameView;
            // Both passwords are encrypted with the same key constant that DecryptString uses in
            // InternalLoadData, so a stored preset loads back to the same text.
            preset.Password = NovaCryptUtil.EncryptString(PasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.OverlayPassword = NovaCryptUtil.EncryptString(OverlayPasswordView, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.OverlayRepeat = OverlayRepeatView;
            preset.OverlayOpacity = OverlayOpacityView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            OverlaysPreset preset = new OverlaysPreset();
            // Default() fills in the preset's starting values before it is handed back as the
            // default preset.
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(OverlaysPreset);
        }

        public override object GetPreview(double width = -1, double height = -1)
        {

            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview - Overlay: start");
            // Converts the requested size to pixels by treating width/1000 as millimetres at 96
            // units per inch. For example, 210000 gives 210 mm, and 210 × 96 / 25.4 ≈ 793.7. With
            // the default -1 the result is negative, so Math.Max clamps it to 0.
            Grid gridPage = new Grid() { Background = Brushes.Honeydew, Height = Math.Max(0, (height / 1000.0) * 96 / 2.54 / 10), Width = Math.Max(0, (width / 1000.0) * 96 / 2.54 / 10) };
            // Expands macros in the overlay path using GlobalValues. This runs even when the path
            // is empty, but its result is only used when the path is non-empty.
            string expandedFile = (new MacroPreviewConverter().Convert(new object[] { OverlayFileView, GlobalValues }, null, null, null)).ToString();
            TextFormatter overlayTextFormatter = new TextFormatter()
            {
                Text = (OverlayFileView != null && OverlayFileView != string.Empty) ? expandedFile : _resources["OverlayText"].ToString(),
                Font = new FontFamily("Arial"),
                Stroke = Brushes.LightGray,                
            };
            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview - Overlay: after text formatter");
            // The slope of the page diagonal, in radians. For a 100 × 200 page it is atan2(200,
            // 100) ≈ 63.4°.
            double angle = Math.Atan2(gridPage.Height, gridPage.Width);

            /* aflam dimensiunea textului robind cadranele cite o unitate*/
            overlayTextFormatter.FontSize = 8;
            double font = overlayTextFormatter.FontSize;
            double width1 = overlayTextFormatter.MinWidth;
            double height1 = overlayTextFormatter.MinHeight;
            // Raises the font size one point at a time while the unrotated text still fits inside
            // the page in both directions. The loop stops at the first size that no longer fits.
            while (height1 < gridPage.Height && width1 < gridPage.Width)
            {
                font++;
                overlayTextFormatter.FontSize = font;
                width1 = overlayTextFormatter.MinWidth;
                height1 = overlayTextFormatter.MinHeight;
            }
            // Steps back to the last size that fit. If size 8 already did not fit, the loop never
            // ran and the result is 7; this includes a zero-sized page.
            font--;
            overlayTextFormatter.FontSize = font;
            /* pozitionam textul si aplica rotatia pe mijlocul paginii*/
            TransformGroup textTransformGroup = new TransformGroup();
            // Moves the text's centre to the origin so the rotation turns it around its own
            // middle.
            textTransformGroup.Children.Add(new TranslateTransform(-overlayTextFormatter.MinWidth / 2, -overlayTextFormatter.MinHeight / 2));
            // Converts the angle to degrees and negates it. Because WPF's y axis points down, the
            // text then runs from the bottom-left corner up to the top-right corner.
            textTransformGroup.Children.Add(new RotateTransform(-1 * angle * 180 / Math.PI));
            // Places the rotated text's centre at the middle of the page.
            textTransformGroup.Children.Add(new TranslateTransform(gridPage.Width / 2, gridPage.Height / 2));
            overlayTextFormatter.RenderTransform = textTransformGroup;

            gridPage.Children.Add(overlayTextFormatter);
            // Wraps the page in a GridContainer of the same size, tagged as an Overlay object,
            // which is what GetPreview returns.
            GridContainer theWhole = new GridContainer();
            theWhole.ObjectType = ObjectType.Overlay;
            theWhole.Width = gridPage.Width;
            theWhole.Height = gridPage.Height;
            theWhole.Children.Add(gridPage);
            Utils.WriteLog(logMonitor.LogModules, logMonitor.ModuleID, logMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "TRACE", "GetPreview - Overlay: end");
            return theWhole;
        }

        #endregion

        #region prop
        public KeyValuePair<ComboData, string> LocationView
        {
            get
            {
                return _locationView;
            }
            set
            {
                _locationView = value;
                // Also records the chosen location's Index, as a string, in
                // PredefinedSelectedValue each time the selection changes.
                PredefinedSelectedValue = _locationView.Key.Index.ToString();
                NotifyPropertyChanged("LocationView");
                // Each setter raises both NotifyPropertyChanged and OnRefresh with the property's
                // own name, so bindings and the component's refresh handling both see every
                // assignment.
                OnRefresh("LocationView");
            }
        }

        public List<KeyValuePair<ComboData, string>> LocationListView
        {
            get
            {
                return _locationListView;
            }
            set
            {
                _locationListView = value;
                NotifyPropertyChanged("LocationListView");
                OnRefresh("LocationListView");
            }
        }

        public string OverlayFileView
        {
            get
            {
                return _overlayFileView;
            }
            set
            {
                _overlayFileView = value;
                NotifyPropertyChanged("OverlayFileView");
                OnRefresh("OverlayFileView");
            }
        }
        public string UserNameView
        {
            get
            {
                return _userNameView;
            }
            set
            {
                _userNameView = value;
                NotifyPropertyChanged("UserNameView");
                OnRefresh("UserNameView");
            }
        }
        public string PasswordView
        {
            get
            {
                return _passwordView;
            }
            set
            {
                _passwordView = value;
                NotifyPropertyChanged("PasswordView");
                OnRefresh("PasswordView");
            }
        }
        public string OverlayPasswordView
        {
            get
            {
                return _overlayPasswordView;
            }
            set
            {
                _overlayPasswordView = value;
                NotifyPropertyChanged("OverlayPasswordView");
                OnRefresh("OverlayPasswordView");
            }
        }
        public int OverlayRepeatView
        {
            get
            {
                return _overlayRepeatView;
            }
            set
            {
                _overlayRepeatView = value;
                NotifyPropertyChanged("OverlayRepeatView");
                OnRefresh("OverlayRepeatView");
            }
        }
        public double OverlayOpacityView
        {
            get
            {
                return _overlayOpacityView;
            }
            set
            {
                _overlayOpacityView = value;
                NotifyPropertyChanged("OverlayOpacityView");
                OnRefresh("OverlayOpacityView");
            }
        }
        
        #endregion

        #region priv

        private KeyValuePair<ComboData, string> _locationView;
        private List<KeyValuePair<ComboData, string>> _locationListView;
        private string _overlayFileView;
        private string _userNameView;
        private string _passwordView;
        private string _overlayPasswordView;
        private int _overlayRepeatView;
        private double _overlayOpacityView;
        
        

        #endregion
    }
}
