/*
 * Connects the document information settings to their view through eight view properties that
 * mirror the eight fields of DocumentInfoPreset. InternalLoadData copies the current preset into
 * the view properties, and InternalStoreData copies them back; each first calls its base version.
 * The preset holds the stored form of the settings and the view properties hold the edited form.
 * Each view setter stores the value, raises NotifyPropertyChanged and calls OnRefresh with its own
 * property name. CreateDefaultPresetInstance and GetPresetType name the preset class that goes
 * with this component and build its default.
 */
using System;
using System.ComponentModel;
using WAFramework;
using System.Windows;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    //The DocumentInfoComponent class extends the Component abstract class.

    public class DocumentInfoComponent : WAFramework.Component
    {
        //The constructor sets the component unique identification number (see WAFramework.Component.GUID)
        public DocumentInfoComponent()
        {
            // This GUID is the same value DocumentInfoPreset puts in its Component field, which
            // pairs presets with this component; keep the two in step.
            GUID = new Guid("{D536D65D-7E58-4F54-8B67-02680EF36F5F}");
        }

        protected override void InternalInitView()
        {
        }

        //The job is to transfer data from the preset to the view.
        protected override void InternalLoadData()
        {
            // The base load runs first. CurrentPreset must be a DocumentInfoPreset, because the
            // cast below gives null for any other type.
            base.InternalLoadData();
            DocumentInfoPreset preset = (CurrentPreset as DocumentInfoPreset);

            // Each assignment goes through a view setter, so a load raises a change notification
            // and a refresh for all eight properties, even for values that did not change.
            DocumentTitleView = preset.DocumentTitle;
            DocumentCreatorView = preset.DocumentCreator;
            DocumentSubjectView = preset.DocumentSubject;
            DocumentAuthorView = preset.DocumentAuthor;
            DocumentKeywordsView = preset.DocumentKeywords;
            EnableXMPDataView = preset.EnableXMPData;
            AllowOverwriteOnSaveView = preset.AllowOverwriteOnSave;
            AddAsXMPMetadataView = preset.AddAsXMPMetadata;
        }

        //The job is to transfer data from the view to the preset.
        protected override void InternalStoreData()
        {
            // Reverses the load: the base store runs first, then each view value is written into
            // the matching preset field with no check or conversion.
            base.InternalStoreData();
            DocumentInfoPreset preset = (CurrentPreset as DocumentInfoPreset);

            preset.DocumentTitle = DocumentTitleView;
            preset.DocumentCreator = DocumentCreatorView;
            preset.DocumentSubject = DocumentSubjectView;
            preset.DocumentAuthor = DocumentAuthorView;
            preset.DocumentKeywords = DocumentKeywordsView;
            preset.EnableXMPData = EnableXMPDataView;
            preset.AllowOverwriteOnSave = AllowOverwriteOnSaveView;
            preset.AddAsXMPMetadata = AddAsXMPMetadataView;
        }

        //Creates the default component preset.
        public override Preset CreateDefaultPresetInstance()
        {
            // Default fills the text fields with empty strings and sets the flags, so the returned
            // preset is complete before any data is loaded.
            DocumentInfoPreset defaultPreset = new DocumentInfoPreset();
            defaultPreset.Default();
            return defaultPreset;
        }

        //Returns DocumentInfoPreset type.
        public override Type GetPresetType()
        {
            // Must name the same class that CreateDefaultPresetInstance builds and that
            // InternalLoadData and InternalStoreData cast CurrentPreset to.
            return typeof(DocumentInfoPreset);
        }

        //Component view properties have the "View" attached at the end of the name.
        #region View Properties

        private string _documentTitleView;
        /// <summary>
        /// The setter does not compare old and new values, so assigning an equal value still
        /// notifies and refreshes. Both calls use the literal property name, which must be changed
        /// along with the property if it is renamed.
        /// </summary>
        public string DocumentTitleView
        {
            get { return _documentTitleView; }
            set
            {
                // The field is written before the notifications so that any handler reading the
                // property sees the new value.
                _documentTitleView = value;
                NotifyPropertyChanged("DocumentTitleView");
                OnRefresh("DocumentTitleView");
            }
        }

        private string _documentCreatorView;
        public string DocumentCreatorView
        {
            get { return _documentCreatorView; }
            set
            {
                _documentCreatorView = value;
                NotifyPropertyChanged("DocumentCreatorView");
                OnRefresh("DocumentCreatorView");
            }
        }

        private string _documentSubjectView;
        public string DocumentSubjectView
        {
            get { return _documentSubjectView; }
            set
            {
                _documentSubjectView = value;
                NotifyPropertyChanged("DocumentSubjectView");
                OnRefresh("DocumentSubjectView");
            }
        }

        private string _documentAuthorView;
        public string DocumentAuthorView
        {
            get { return _documentAuthorView; }
            set
            {
                _documentAuthorView = value;
                NotifyPropertyChanged("DocumentAuthorView");
                OnRefresh("DocumentAuthorView");
            }
        }

        private string _documentKeywordsView;
        public string DocumentKeywordsView
        {
            get { return _documentKeywordsView; }
            set
            {
                _documentKeywordsView = value;
                NotifyPropertyChanged("DocumentKeywordsView");
                OnRefresh("DocumentKeywordsView");
            }
        }

        private bool _enableXMPDataView;
        /// <summary>
        /// The three bool flags follow the same store, notify and refresh pattern as the text
        /// properties.
        /// </summary>
        public bool EnableXMPDataView
        {
            get { return _enableXMPDataView; }
            set
            {
                _enableXMPDataView = value;
                NotifyPropertyChanged("EnableXMPDataView");
                OnRefresh("EnableXMPDataView");
            }
        }

        private bool _allowOverwriteOnSaveView;
        public bool AllowOverwriteOnSaveView
        {
            get { return _allowOverwriteOnSaveView; }
            set
            {
                _allowOverwriteOnSaveView = value;
                NotifyPropertyChanged("AllowOverwriteOnSaveView");
                OnRefresh("AllowOverwriteOnSaveView");
            }
        }

        private bool _addAsXMPMetadataView;
        public bool AddAsXMPMetadataView
        {
            get { return _addAsXMPMetadataView; }
            set
            {
                _addAsXMPMetadataView = value;
                NotifyPropertyChanged("AddAsXMPMetadataView");
                OnRefresh("AddAsXMPMetadataView");
            }
        }

        #endregion View Properties
    }
}
