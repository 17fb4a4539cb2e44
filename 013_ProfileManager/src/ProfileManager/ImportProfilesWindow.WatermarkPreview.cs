/*
 * Builds a WPF preview image for an image-watermark preset. GetImageWatermark puts in a bundled
 * default picture when the preset names no file, and opens a server connection for server-hosted
 * presets. It then loads the preset into a new ImageWatermarksComponent to render the preview.
 * Finally it restores the preset's file name and disconnects from the server before returning.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Diagnostics;
using FirstFloor.ModernUI.Presentation;
using System.IO;

using ServiceClient;
using WAFramework;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFUtils;
using LayoutEditor;
using NovaPDFComponent;
using System.Linq;
using System.ServiceModel;
using System.Windows.Media.Animation;
using System.Windows.Forms;
using System.Security.Principal;
using Ops;
using Telemetry;

namespace ProfileManager
{
    public partial class ImportProfilesWindow : Window, INotifyPropertyChanged
    {
        
        /// <summary>
        /// Returns an Image sized to its source's natural pixel size, or null if rendering throws
        /// or the preview is not an Image, since the null dereference on the next lines is caught
        /// and logged. The caller's preset object is changed in place for the duration of the call.
        /// </summary>
        private Image GetImageWatermark(ImageWatermarksPreset imagePreset)
        {
            bool bIsDefaultImage = false;
            string sDefaultImageFileName = null;
            // A null or empty file name is remembered so it can be written back at the end. The
            // preview then uses default.png from the application's DefaultFiles folder.
            if (imagePreset.ImageFile == null || imagePreset.ImageFile.Length == 0)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), "GetImageWatermark: use default image");
                sDefaultImageFileName = imagePreset.ImageFile;
                imagePreset.ImageFile = String.Format("{0}", App.FilesPath + "\\" + $"DefaultFiles" + "\\" + "default.png");
                bIsDefaultImage = true;
            }

            // For a server path such as "\\host\share\logo.png" the last backslash gives the
            // folder "\\host\share" to connect to. With no backslash (-1) no connection is
            // attempted.
            int lastIndx = imagePreset.ImageFile.LastIndexOf("\\");
            if (imagePreset.Location == NovaPDFUtils.NovaUtil.LocationType.Server)
            {
                if (lastIndx >= 0)
                {
                    Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), "GetImageWatermark: connecting to server");
                    LayoutEditorControl.ConnectToServer(imagePreset.ImageFile.Substring(0, lastIndx), imagePreset.UserName, imagePreset.Password);
                }
            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), "GetImageWatermark: before creating imageComponent");
            ImageWatermarksComponent imageComponent = new ImageWatermarksComponent();
            imageComponent.InitView();

            // The component is subscribed to global-value changes and an update is raised at once,
            // so it holds current global values before the preset is applied.
            WafGlobalInformation.Instance.ValuesUpdated += imageComponent.GlobalInformationUpdated;
            WafGlobalInformation.Instance.OnValuesUpdated();
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), "GetImageWatermark: after imageComponent initView");
            imageComponent.Presets.Add(imagePreset);
            // A failure while selecting the preset is ignored, and the preview is still attempted.
            try
            {
                imageComponent.CurrentPreset = imagePreset;
            }
            catch (Exception)
            {

            }
            Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), "GetImageWatermark: getting image preview");
            Image imagePreview = null;
            try
            {
                // The arguments -1 are passed as both preview dimensions.
                imagePreview = imageComponent.GetPreview(-1d, -1d) as Image;
                imagePreview.Height = imagePreview.Source.Height;
                imagePreview.Width = imagePreview.Source.Width;
            }
            catch (Exception ex)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), String.Format("GetImageWatermark: Error getting image preview - {0}", ex.Message));
            }
            // The original empty or null file name is restored even when the preview failed,
            // because all preview errors are caught above.
            if(bIsDefaultImage)
            {
                imagePreset.ImageFile = sDefaultImageFileName;
            }
            // The disconnect is passed the full file name after restoration, not the folder used
            // for connecting.
            if (imagePreset.Location == NovaPDFUtils.NovaUtil.LocationType.Server)
            {
                Utils.WriteLog(App.LogMonitor.LogModules, App.LogMonitor.ModuleID, App.LogMonitor.IsEnabled, Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), Utils.TraceFlags.INFO.ToString(), "GetImageWatermark: disconnecting from server");
                LayoutEditorControl.DisconnectFromServer(imagePreset.ImageFile);
            }
            return imagePreview;
        }
    }
}
