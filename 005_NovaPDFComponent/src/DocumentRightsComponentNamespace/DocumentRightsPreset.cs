using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using WAFramework;

namespace NovaPDFComponent.DocumentRightsComponentNamespace
{
    [Serializable]
    public class DocumentRightsPreset : Preset
    {
        #region Fields (3)

        private StatusType _copyrightType;
        private string _copyrightText;
        private string _copyrightURL;

        #endregion Fields

        #region Constructors (2)

        public DocumentRightsPreset()
        {
            // Both constructors set this same Guid, so every preset of this type points at the
            // same component.
            this.Component = new Guid("{207b73d8-569f-4ecf-b1cd-50c8f7ee42bd}");
        }

        public DocumentRightsPreset(Preset fromPreset)
            : base(fromPreset)
        {
            this.Component = new Guid("{207b73d8-569f-4ecf-b1cd-50c8f7ee42bd}");
            // fromPreset must be a DocumentRightsPreset; otherwise the cast yields null and
            // reading its three values throws.
            DocumentRightsPreset rigthtsPreset = fromPreset as DocumentRightsPreset;

            this.CopyrightType = rigthtsPreset.CopyrightType;
            this.CopyrightText = rigthtsPreset.CopyrightText;
            this.CopyrightURL = rigthtsPreset.CopyrightURL;
        }

        #endregion Constructors

        #region Methods (1)

        public override void Default()
        {
            // The strings are reset to empty rather than null, and the status goes to Unknown.
            this.CopyrightType = StatusType.Unknown;
            this.CopyrightText = string.Empty;
            this.CopyrightURL = string.Empty;
        }

        #endregion Methods
        #region Properties (3)


        public StatusType CopyrightType
        {
            get { return _copyrightType; }
            set { _copyrightType = value; }
        }

        public string CopyrightText
        {
            get { return _copyrightText; }
            set { _copyrightText = value; }
        }

        public string CopyrightURL
        {
            get { return _copyrightURL; }
            set { _copyrightURL = value; }
        }
        #endregion Properties
    }
}
