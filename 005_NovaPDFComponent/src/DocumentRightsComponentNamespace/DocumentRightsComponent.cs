using System;
using WAFramework;

namespace NovaPDFComponent.DocumentRightsComponentNamespace
{
    /// <summary>Page of the copyright notice (DocumentRightsPreset): status, notice text and URL.</summary>
    public class DocumentRightsComponent : Component
    {
        private StatusType _copyrightType;
        private string _copyrightText;
        private string _copyrightURL;

        public DocumentRightsComponent()
        {
            // The GUID set in DocumentRightsPreset.
            GUID = new Guid("{207b73d8-569f-4ecf-b1cd-50c8f7ee42bd}");
        }

        /// <summary>
        /// Every StatusType member for the status list, as a fresh array on each read.
        /// </summary>
        public Array CopyrightTypeListView { get { return Enum.GetValues(typeof(StatusType)); } }
        /// <summary>
        /// Each setter stores the value, raises the change under its own name and then calls
        /// OnRefresh with that name. There is no equality check.
        /// </summary>
        public StatusType CopyrightTypeView { get { return _copyrightType; } set { _copyrightType = value; NotifyPropertyChanged("CopyrightTypeView"); OnRefresh("CopyrightTypeView"); } }
        public string CopyrightTextView { get { return _copyrightText; } set { _copyrightText = value; NotifyPropertyChanged("CopyrightTextView"); OnRefresh("CopyrightTextView"); } }
        public string CopyrightURLView { get { return _copyrightURL; } set { _copyrightURL = value; NotifyPropertyChanged("CopyrightURLView"); OnRefresh("CopyrightURLView"); } }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            // Expects CurrentPreset to be a DocumentRightsPreset. The three assignments below run
            // through the setters, so each one raises its own notifications.
            DocumentRightsPreset p = CurrentPreset as DocumentRightsPreset;
            CopyrightTypeView = p.CopyrightType;
            CopyrightTextView = p.CopyrightText;
            CopyrightURLView = p.CopyrightURL;
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            DocumentRightsPreset p = CurrentPreset as DocumentRightsPreset;
            p.CopyrightType = CopyrightTypeView;
            p.CopyrightText = CopyrightTextView;
            p.CopyrightURL = CopyrightURLView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            DocumentRightsPreset preset = new DocumentRightsPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(DocumentRightsPreset);
        }
    }
}
