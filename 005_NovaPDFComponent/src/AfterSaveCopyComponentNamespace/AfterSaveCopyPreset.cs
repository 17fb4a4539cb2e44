using System;
using WAFramework;

namespace NovaPDFComponent.AfterSaveCopyComponentNamespace
{
    /// <summary>
    /// Copy after save: the saved PDF (or a custom file) is copied to the PDF's folder (or a custom
    /// folder), under its own name or a custom one. Passwords are stored encrypted.
    /// </summary>
    [Serializable]
    public class AfterSaveCopyPreset : Preset
    {
        // The GUID the Profile Manager's Actions tab asks the copy presets by.
        public static readonly Guid ComponentGuid = new Guid("{9F680557-C7A0-4410-8E03-B2D41D5E00FC}");

        public AfterSaveCopyPreset()
        {
            Component = ComponentGuid;
        }

        public AfterSaveCopyPreset(Preset fromPreset) : base(fromPreset)
        {
            Component = ComponentGuid;
            AfterSaveCopyPreset p = fromPreset as AfterSaveCopyPreset;
            UseOriginalSourceFile = p.UseOriginalSourceFile;
            CustomSourceFile = p.CustomSourceFile;
            SourceUsername = p.SourceUsername;
            SourcePassword = p.SourcePassword;
            UseOriginalDestinationFile = p.UseOriginalDestinationFile;
            CustomDestinationFolder = p.CustomDestinationFolder;
            KeepOriginalFileName = p.KeepOriginalFileName;
            CustomDestinationFile = p.CustomDestinationFile;
            DestinationUsername = p.DestinationUsername;
            DestinationPassword = p.DestinationPassword;
        }

        /// <summary>Copies the saved PDF, under its name, to a folder still to be chosen.</summary>
        public override void Default()
        {
            UseOriginalSourceFile = true;
            CustomSourceFile = "";
            SourceUsername = "";
            SourcePassword = "";
            UseOriginalDestinationFile = false;
            CustomDestinationFolder = "";
            KeepOriginalFileName = true;
            CustomDestinationFile = "";
            DestinationUsername = "";
            DestinationPassword = "";
        }

        public bool UseOriginalSourceFile { get; set; }
        public string CustomSourceFile { get; set; }
        public string SourceUsername { get; set; }
        public string SourcePassword { get; set; }
        public bool UseOriginalDestinationFile { get; set; }
        public string CustomDestinationFolder { get; set; }
        public bool KeepOriginalFileName { get; set; }
        public string CustomDestinationFile { get; set; }
        public string DestinationUsername { get; set; }
        public string DestinationPassword { get; set; }
    }
}
