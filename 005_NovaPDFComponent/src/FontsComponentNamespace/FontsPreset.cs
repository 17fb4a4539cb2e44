/*
 * Serializable store of the font embedding settings that FontsComponent reads and writes, with a
 * Component GUID matching FontsComponent's. The copy constructor deep-copies FontInfoList through
 * FontInfo's copy constructor, so edits to one preset's entries never show up in the other.
 * Default resets every setting in place and keeps the same list object.
 */
using System;
using System.Collections.Generic;
using WAFramework;

namespace NovaPDFComponent.FontsComponentNamespace
{
    [Serializable]
    public class FontsPreset : Preset
    {
        private bool _embedFontSubsets;
        private bool _embedAllUsedFonts;
        private bool _forceEmbeddingOfProtectedFonts;
        private bool _fontSubsetEmbedThreshold;
        private int _fontSubsetEmbedThresholdValue;

        /// <summary>
        /// Holds only fonts that have a flag set, as FontsComponent.InternalStoreData writes it.
        /// </summary>
        private List<FontInfo> _fontInfoList;

        public FontsPreset()
            : base()
        {
            Component = new Guid("{30940538-C66F-4e1a-A6FE-71BB890B4C22}");
            // Created here so Default and FontsComponent can call Clear and Add without a null
            // check.
            FontInfoList = new List<FontInfo>();
        }

        public FontsPreset(Preset fromPreset)
            : base(fromPreset)
        {
            Component = new Guid("{30940538-C66F-4e1a-A6FE-71BB890B4C22}");

            // fromPreset must be a FontsPreset with a non-null FontInfoList; otherwise the cast
            // throws InvalidCastException or the foreach throws NullReferenceException.
            FontsPreset fromFontsPreset = (FontsPreset)fromPreset;

            EmbedFontSubsets = fromFontsPreset.EmbedFontSubsets;
            EmbedAllUsedFonts = fromFontsPreset.EmbedAllUsedFonts;
            ForceEmbeddingOfProtectedFonts = fromFontsPreset.ForceEmbeddingOfProtectedFonts;
            FontSubsetEmbedThreshold = fromFontsPreset.FontSubsetEmbedThreshold;
            FontSubsetEmbedThresholdValue = fromFontsPreset.FontSubsetEmbedThresholdValue;

            FontInfoList = new List<FontInfo>();

            foreach (FontInfo fontInfo in fromFontsPreset.FontInfoList)
            {
                // Creates a new FontInfo for each entry rather than sharing references.
                FontInfoList.Add(new FontInfo(fontInfo));
            }
        }

        public override void Default()
        {
            EmbedFontSubsets = false;
            EmbedAllUsedFonts = false;
            ForceEmbeddingOfProtectedFonts = false;
            FontSubsetEmbedThreshold = false;
            // The only default that is not false; the threshold switch itself starts off.
            FontSubsetEmbedThresholdValue = 1;

            FontInfoList.Clear();
        }

        public bool EmbedFontSubsets
        {
            get
            {
                return _embedFontSubsets;
            }

            set
            {
                _embedFontSubsets = value;
            }
        }

        public bool EmbedAllUsedFonts
        {
            get
            {
                return _embedAllUsedFonts;
            }

            set
            {
                _embedAllUsedFonts = value;
            }
        }

        public bool ForceEmbeddingOfProtectedFonts
        {
            get
            {
                return _forceEmbeddingOfProtectedFonts;
            }

            set
            {
                _forceEmbeddingOfProtectedFonts = value;
            }
        }

        public bool FontSubsetEmbedThreshold
        {
            get
            {
                return _fontSubsetEmbedThreshold;
            }

            set
            {
                _fontSubsetEmbedThreshold = value;
            }
        }

        public int FontSubsetEmbedThresholdValue
        {
            get
            {
                return _fontSubsetEmbedThresholdValue;
            }

            set
            {
                _fontSubsetEmbedThresholdValue = value;
            }
        }

        public List<FontInfo> FontInfoList
        {
            get { return _fontInfoList; }
            // Accepts any list, including null, which Default's Clear would then throw on.
            set { _fontInfoList = value; }
        }
    }
}
