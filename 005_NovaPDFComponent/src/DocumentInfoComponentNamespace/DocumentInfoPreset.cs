/*
 * Holds the document information settings as a serializable preset: five text values (title,
 * creator, subject, author and keywords) and three flags about XMP data and overwriting on save.
 * It carries the same component GUID as DocumentInfoComponent, which reads and writes these fields
 * when it loads and stores its view. A copy constructor copies another preset field by field after
 * the base copy, and Default resets every field to its starting value.
 */
using System;
using WAFramework;
using CryptUtil;
using NovaPDFUtils;
using ServiceClient;

namespace NovaPDFComponent.DocumentInfoComponentNamespace
{
    //The DocumentInfoPreset class extends the Preset abstract class.
    //The DocumentInfoPreset class defines the component preferences data.

    [Serializable]
    public class DocumentInfoPreset : Preset
    {
        //The constructor sets the component unique identification number.
        public DocumentInfoPreset() 
        {
            // Both constructors assign this GUID, and it must equal the one that
            // DocumentInfoComponent sets.
            Component = new Guid("{D536D65D-7E58-4F54-8B67-02680EF36F5F}");
        }

        //Creates the component preferences from a preset specified as the argument.
        public DocumentInfoPreset(Preset fromPreset) : base(fromPreset)
        {
            Component = new Guid("{D536D65D-7E58-4F54-8B67-02680EF36F5F}");
            
            // fromPreset must be a DocumentInfoPreset, because the cast gives null for any other
            // type. The strings are shared rather than duplicated, which is enough because .NET
            // strings are immutable.
            DocumentInfoPreset from =(fromPreset as DocumentInfoPreset);

            DocumentTitle = from.DocumentTitle;
            DocumentCreator = from.DocumentCreator;
            DocumentSubject = from.DocumentSubject;
            DocumentAuthor = from.DocumentAuthor;
            DocumentKeywords = from.DocumentKeywords;
            EnableXMPData = from.EnableXMPData;
            AllowOverwriteOnSave = from.AllowOverwriteOnSave;
            AddAsXMPMetadata = from.AddAsXMPMetadata;
        }

        //Default values for the preset properties.
        public override void Default()
        {
            // Text fields start as empty strings, not null. XMP data and overwrite on save start
            // on, and adding as XMP metadata starts off.
            this.DocumentTitle = "";
            this.DocumentCreator = "";
            this.DocumentSubject = "";
            this.DocumentAuthor = "";
            this.DocumentKeywords = "";
            this.EnableXMPData = true;
            this.AllowOverwriteOnSave = true;
            this.AddAsXMPMetadata = false;
        }

        #region Component Specific Properties

        /// <summary>
        /// These are plain properties with no change notification; they only hold stored values,
        /// and the component's View properties do the notifying.
        /// </summary>
        private string _documentTitle;
        public string DocumentTitle
        {
            get { return _documentTitle; }
            set { _documentTitle = value; }
        }

        private string _documentCreator;
        public string DocumentCreator
        {
            get { return _documentCreator; }
            set { _documentCreator = value; }
        }
        
        private string _documentSubject;
        public string DocumentSubject
        {
            get { return _documentSubject; }
            set { _documentSubject = value; }
        }

        private string _documentAuthor;
        public string DocumentAuthor
        {
            get { return _documentAuthor; }
            set { _documentAuthor = value; }
        }        

        private string _documentKeywords;
        public string DocumentKeywords
        {
            get { return _documentKeywords; }
            set { _documentKeywords = value; }
        }

        /// <summary>
        /// The flags are copied and reset together with the text fields in the copy constructor and
        /// Default, so a new field must be added to both.
        /// </summary>
        private bool _enableXMPData;
        public bool EnableXMPData
        {
            get { return _enableXMPData; }
            set { _enableXMPData = value; }
        }

        private bool _allowOverwriteOnSave;
        public bool AllowOverwriteOnSave
        {
            get { return _allowOverwriteOnSave; }
            set { _allowOverwriteOnSave = value; }
        }

        private bool _addAsXMPMetadata;
        public bool AddAsXMPMetadata
        {
            get { return _addAsXMPMetadata; }
            set { _addAsXMPMetadata = value; }
        }

        #endregion Component Specific Properties
    }
}
