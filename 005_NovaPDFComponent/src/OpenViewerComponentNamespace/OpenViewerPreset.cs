/*
 * Holds the serializable settings for the open-viewer component: whether to open the original
 * file, or otherwise a custom source file, plus a username and password. Both constructors tag the
 * preset with the same component GUID. Default supplies the baseline values, and the copy
 * constructor clones another preset's settings.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.OpenViewerComponentNamespace
{
    /// <summary>
    /// Marked serializable, so the four private fields below are what gets persisted for this
    /// preset.
    /// </summary>
    [Serializable]
    public class OpenViewerPreset : Preset
    {
        private bool _openOriginalFile;
        private string _customSourceFile;
        private string _username;
        private string _password;
        public OpenViewerPreset()
        {
            // This GUID must stay identical to the one in the copy constructor.
            Component = new Guid("{5891437E-57C0-4065-BD4D-6E86B034DF23}");
        }

        /// <summary>
        /// Expects fromPreset to be an OpenViewerPreset, since its four settings are read directly
        /// after the cast.
        /// </summary>
        public OpenViewerPreset(Preset fromPreset)
            : base(fromPreset)
        {
            Component = new Guid("{5891437E-57C0-4065-BD4D-6E86B034DF23}");
            var fromOpenViewerPreset = fromPreset as OpenViewerPreset;
            OpenOriginalFile = fromOpenViewerPreset.OpenOriginalFile;
            CustomSourceFile = fromOpenViewerPreset.CustomSourceFile;
            Username = fromOpenViewerPreset.Username;
            Password = fromOpenViewerPreset.Password; 
        }

        /// <summary>
        /// Resets to opening the original file, with empty strings rather than null for the text
        /// settings.
        /// </summary>
        public override void Default()
        {
            OpenOriginalFile = true;
            CustomSourceFile = String.Empty;
            Username = String.Empty;
            Password = String.Empty;
        }

        public bool OpenOriginalFile
        {
            get { return _openOriginalFile; }
            set { _openOriginalFile = value; }
        }
        
        public string CustomSourceFile
        {
            get { return _customSourceFile; }
            set { _customSourceFile = value; }
        }

        public string Username 
        {
            get{ return _username; }
            set { _username = value; }
        }
        
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
    }


}
