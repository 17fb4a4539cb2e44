/*
 * Stores the link settings as a serializable preset: eight on/off flags and a border color string,
 * each behind a plain property. Both constructors tag the preset with the same component Guid. The
 * copy constructor then takes every setting from another LinksPreset, and Default() puts all nine
 * back to fixed values.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.LinksComponentNamespace
{
    /// <summary>
    /// Lets the runtime serialize the instance's fields, including the nine setting fields below.
    /// </summary>
    [Serializable]
    public class LinksPreset : Preset
    {
        #region declarations

        private bool _enableBorder;
        private bool _detectFileNames;
        private bool _checkFileExists;
        private bool _underline;
        private bool _textColorSameAsBorder;
        private bool _overwriteColor;
        private string _linkBorderColor;
        private bool _openInNewTab;
        private bool _detectPhoneLinks;
        #endregion


        #region initializations

        public LinksPreset()
            : base()
		{
            // Ties the preset to its component; the copy constructor sets the same Guid, so both
            // ways of building a LinksPreset carry one value.
            this.Component = new Guid("{092D67A1-13DD-4826-BC12-99812B4E72BF}");
		}


        public LinksPreset(Preset fromPreset)
            : base(fromPreset)
        {
            // Set after base(fromPreset) runs, so the result is tagged as a links preset whatever
            // the base copied.
            this.Component = new Guid("{092D67A1-13DD-4826-BC12-99812B4E72BF}");
			
			// fromPreset must really be a LinksPreset: for any other Preset the as cast yields
			// null, and the next line throws a NullReferenceException.
			LinksPreset l = fromPreset as LinksPreset;
			// Copies each of the nine settings; a setting added to the class needs a line here
			// too, or copies will leave it at its type's default.
			this.EnableBorder = l.EnableBorder;
			this.DetectFileNames = l.DetectFileNames;
			this.CheckFileExists = l.CheckFileExists;
            this.TextColorSameAsBorder = l.TextColorSameAsBorder;
			this.Underline = l.Underline;
            this.OverwriteColor = l.OverwriteColor;
            this.LinkBorderColor = l.LinkBorderColor;
            this.OpenInNewTab = l.OpenInNewTab;
            this.DetectPhoneLinks = l.DetectPhoneLinks;
        }
        #endregion

        #region public methods
        /// <summary>
        /// Resets all nine settings: every flag is off except Underline, and the border color goes
        /// back to a fixed hex string.
        /// </summary>
        public override void Default()
        {
            this.EnableBorder = false;
            this.DetectFileNames = false;
            this.CheckFileExists = false;
            this.TextColorSameAsBorder = false;
            this.Underline = true;
            this.OverwriteColor = false;
            // Kept as a string, not a color type; nothing here checks its format.
            this.LinkBorderColor = "#ABCDEF";
            this.OpenInNewTab = false;
            this.DetectPhoneLinks = false;
        }        

        #endregion


        #region properties

        /// <summary>
        /// Each property only reads or writes its field, with no validation and no change
        /// notification.
        /// </summary>
        public bool EnableBorder
        {
            get
            {
                return this._enableBorder;
            }
            set
            {
                this._enableBorder = value;
            }
        }

        public bool DetectFileNames
        {
            get
            {
                return this._detectFileNames;
            }
            set
            {
                this._detectFileNames = value;
            }
        }

        public bool CheckFileExists
        {
            get
            {
                return this._checkFileExists;
            }
            set
            {
                this._checkFileExists = value;
            }
        }

        public bool Underline
        {
            get
            {
                return this._underline;
            }
            set
            {
                this._underline = value;
            }
        }

        public bool TextColorSameAsBorder
        {
            get
            {
                return this._textColorSameAsBorder;
            }
            set
            {
                this._textColorSameAsBorder = value;
            }
        }

        public bool OverwriteColor
        {
            get
            {
                return this._overwriteColor;
            }
            set
            {
                this._overwriteColor = value;
            }
        }

        public string LinkBorderColor
        {
            get
            {
                return this._linkBorderColor;
            }
            set
            {
                this._linkBorderColor = value;
            }
        }

        public bool OpenInNewTab
        {
            get
            {
                return this._openInNewTab;
            }
            set
            {
                this._openInNewTab = value;
            }
        }

        public bool DetectPhoneLinks
        {
            get
            {
                return this._detectPhoneLinks;
            }
            set
            {
                this._detectPhoneLinks = value;
            }
        }
        #endregion
    }
}
