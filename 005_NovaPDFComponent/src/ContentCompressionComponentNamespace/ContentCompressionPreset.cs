/*
 * Stores content-compression settings for four kinds of content (high color images, indexed
 * images, monochrome images, and text and graphics), each as a flag, a compression type and a
 * compression level. Both constructors tag the preset with the same fixed component Guid. The copy
 * constructor also copies all twelve settings from another preset of this type. Default sets every
 * flag to false and picks JPEG at High for high color images and ZIP at Medium for the other three
 * kinds. The properties are plain pass-throughs to private fields with no checks and no change
 * notification.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.ContentCompressionComponentNamespace
{
    /// <summary>
    /// Serialization needs every field's type to be serializable; the twelve fields here are only
    /// bools and enums.
    /// </summary>
    [Serializable]
    public class ContentCompressionPreset : Preset
    {
        /// <summary>
        /// Public no argument Constructor
        /// </summary>
        public ContentCompressionPreset()
        {
            // The same Guid is written in both constructors, so a change to it must be made in
            // both places.
            Component = new Guid("{59171156-913A-4464-98CA-00D727F1458A}");     // Id of content compression Atom
        }

        /// <summary>
        ///  Public Constructor
        /// </summary>
        public ContentCompressionPreset(Preset fromPreset)
            : base(fromPreset)
        {
            // This runs after base(fromPreset), so this id replaces any Component value the base
            // copy assigned.
            Component = new Guid("{59171156-913A-4464-98CA-00D727F1458A}");     // Id of content compression Atom
            // fromPreset must be a ContentCompressionPreset: for any other type `as` yields null,
            // and the next line then throws NullReferenceException.
            var fp = fromPreset as ContentCompressionPreset;
            CompressHC = fp.CompressHC;
            CompressTypeHC = fp.CompressTypeHC;
            CompressLevelHC = fp.CompressLevelHC;

            CompressI = fp.CompressI;
            CompressTypeI = fp.CompressTypeI;
            CompressLevelI = fp.CompressLevelI;
 
            CompressM = fp.CompressM;
            CompressTypeM = fp.CompressTypeM;
            CompressLevelM = fp.CompressLevelM;

            CompressTG = fp.CompressTG;
            CompressTypeTG = fp.CompressTypeTG;
            CompressLevelTG = fp.CompressLevelTG; 
        }

        /// <summary>
        /// Assigns default values to settings members
        /// </summary>
        public override void Default()
        {        
            // After Default no kind is compressed. Only the type and level that would apply are
            // primed, and high color images differ from the other three kinds.
            CompressHC = false;
            CompressTypeHC = CompressType.JPEG;
            CompressLevelHC = CompressLevel.High;

            CompressI = false;
            CompressTypeI = CompressType.ZIP;
            CompressLevelI = CompressLevel.Medium;

            CompressM = false;
            CompressTypeM = CompressType.ZIP;
            CompressLevelM = CompressLevel.Medium;

            CompressTG = false;
            CompressTypeTG = CompressType.ZIP;
            CompressLevelTG = CompressLevel.Medium;
        }

        /// <summary>
        /// Each kind has one flag, type and level triple. Adding a kind means a new triple here,
        /// matching properties, and lines in both the copy constructor and Default.
        /// </summary>
        private bool _compressHC;       // Compress High Color Images
        private CompressType _compressTypeHC; // Compression type for high color images
        private CompressLevel _compressLevelHC; // Compression level for high color images
        private bool _compressI;        // Compress Indexed Images
        private CompressType _compressTypeI;    // Compress type for indexed images
        private CompressLevel _compressLevelI; // Compression level for indexed images
        private bool _compressM;       // Compress Monochrome images
        private CompressType _compressTypeM;    // Compress type for monochrome images
        private CompressLevel _compressLevelM; // Compression level for monochrome images
        private bool _compressTG;      // Compress Text and Graphics
        private CompressType _compressTypeTG;    // Compress type for text and graphics
        private CompressLevel _compressLevelTG; // Compression level for text and graphics
 
        public bool CompressHC
        {
            get { return _compressHC; }
            set { _compressHC = value; }
        }

        public CompressType CompressTypeHC
        {
            get { return _compressTypeHC; }
            set { _compressTypeHC = value; }
        }

        public CompressLevel CompressLevelHC
        {
            get { return _compressLevelHC; }
            set { _compressLevelHC = value; }
        }

        public bool CompressI
        {
            get { return _compressI; }
            set { _compressI = value; }
        }

        public CompressType CompressTypeI
        {
            get { return _compressTypeI; }
            set { _compressTypeI = value; }
        }

        public CompressLevel CompressLevelI
        {
            get { return _compressLevelI; }
            set { _compressLevelI = value; }
        }

        public bool CompressM
        {
            get { return _compressM; }
            set { _compressM = value; }
        }

        public CompressType CompressTypeM
        {
            get { return _compressTypeM; }
            set { _compressTypeM = value; }
        }

        public CompressLevel CompressLevelM
        {
            get { return _compressLevelM; }
            set { _compressLevelM = value; }
        }

        public bool CompressTG
        {
            get { return _compressTG; }
            set { _compressTG = value; }
        }

        public CompressType CompressTypeTG
        {
            get { return _compressTypeTG; }
            set { _compressTypeTG = value; }
        }

        public CompressLevel CompressLevelTG
        {
            get { return _compressLevelTG; }
            set { _compressLevelTG = value; }
        }
    }
}
