/*
 * Edits font embedding settings through a view copy of each FontsPreset field that the UI binds
 * to. InternalInitView fills FontListView once from FontReader's installed fonts. InternalLoadData
 * copies the current preset into the view properties and overlays its per-font flags onto that
 * list, and InternalStoreData writes all of it back. The font list must be set before load or
 * store, because a foreach over a null list throws. Every view setter raises both
 * NotifyPropertyChanged and OnRefresh with its own property name.
 */
using System;
using System.Collections.ObjectModel;
using WAFramework;
using NovaPDFUtils.NovaUtil;

namespace NovaPDFComponent.FontsComponentNamespace
{
    public class FontsComponent : Component
    {
        private bool _embedFontSubsetsView;
        private bool _embedAllUsedFontsView;
        private bool _forceEmbeddingOfProtectedFontsView;
        private bool _fontSubsetEmbedThresholdView;
        private int _fontSubsetEmbedThresholdValueView;
        private ObservableCollection<FontData> _fontListView;

        public FontsComponent()
        {
            // Same GUID literal that FontsPreset assigns to its Component, which ties that preset
            // type to this component.
            GUID = new Guid("{30940538-C66F-4e1a-A6FE-71BB890B4C22}");
        }
       
        protected override void InternalInitView()
        {
            // Only the first call reads the installed fonts; later calls keep the existing list
            // and the flags already set on its items.
            if (FontListView == null)
            {
                FontReader fontReader = new FontReader();
                FontListView = fontReader.InstalledFonts;
            }
        }

        /// <summary>
        /// Leaves the preset untouched and only re-announces FontListView, so bindings re-read
        /// items whose flags were changed in place, as FontsListAtom's handlers do. Writing flags
        /// into the preset happens in InternalStoreData.
        /// </summary>
        public void SaveFontData()
        {          
                NotifyPropertyChanged("FontListView");
                OnRefresh("FontListView");                      
        }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();

            // The cast assumes the current preset is the FontsPreset type that GetPresetType
            // reports; any other type throws InvalidCastException.
            FontsPreset currentPreset = (FontsPreset)CurrentPreset;

            EmbedFontSubsetsView = currentPreset.EmbedFontSubsets;
            EmbedAllUsedFontsView = currentPreset.EmbedAllUsedFonts;
            ForceEmbeddingOfProtectedFontsView = currentPreset.ForceEmbeddingOfProtectedFonts;
            FontSubsetEmbedThresholdView = currentPreset.FontSubsetEmbedThreshold;
            FontSubsetEmbedThresholdValueView = currentPreset.FontSubsetEmbedThresholdValue;

            // Flags are cleared first so fonts missing from the preset show neither flag. Example:
            // if the preset lists only {Arial, always}, Arial gets AlwaysEmbed true and every
            // other font ends with both flags false.
            foreach (FontData fontData in FontListView)
            {
                fontData.AlwaysEmbed = false;
                fontData.NeverEmbed = false;

                foreach (FontInfo fontInfo in currentPreset.FontInfoList)
                {
                    // Exact, case-sensitive name match; the break makes the first matching entry
                    // win if a name appears twice.
                    if (fontData.FontName == fontInfo.FontName)
                    {
                        fontData.AlwaysEmbed = fontInfo.AlwaysEmbedFont;
                        fontData.NeverEmbed = fontInfo.NeverEmbedFont;
                        break;
                    }                    
                }
            }
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();      

            FontsPreset currentPreset = (FontsPreset)CurrentPreset;

            currentPreset.EmbedFontSubsets = EmbedFontSubsetsView;
            currentPreset.EmbedAllUsedFonts = EmbedAllUsedFontsView;
            currentPreset.ForceEmbeddingOfProtectedFonts = ForceEmbeddingOfProtectedFontsView;
            currentPreset.FontSubsetEmbedThreshold = FontSubsetEmbedThresholdView;
            currentPreset.FontSubsetEmbedThresholdValue = FontSubsetEmbedThresholdValueView;

            // Rebuilt from scratch so fonts whose flags were cleared drop out of the preset.
            currentPreset.FontInfoList.Clear();

            foreach (FontData fontData in FontListView)
            {
                // Only fonts with a flag set are stored, so 300 installed fonts with two marked
                // yield a two-entry list. Unmarked fonts load back with both flags false, so
                // nothing is lost.
                if (fontData.AlwaysEmbed || fontData.NeverEmbed)
                {
                    FontInfo fontInfo = new FontInfo();
                    fontInfo.FontName = fontData.FontName;
                    fontInfo.AlwaysEmbedFont = fontData.AlwaysEmbed;
                    fontInfo.NeverEmbedFont = fontData.NeverEmbed;
                    currentPreset.FontInfoList.Add(fontInfo);
                }
            }
        }

        public override Preset CreateDefaultPresetInstance()
        {
            FontsPreset defaultPreset = new FontsPreset();

            // Default resets the flags, sets the threshold value to 1 and empties the list the
            // constructor created.
            defaultPreset.Default();

            return defaultPreset;
        }

        public override Type GetPresetType()
        {
            return typeof(FontsPreset);
        }

        public bool EmbedFontSubsetsView
        {
            get
            {
                return _embedFontSubsetsView;
            }

            set
            {
                _embedFontSubsetsView = value;
                NotifyPropertyChanged("EmbedFontSubsetsView");
                OnRefresh("EmbedFontSubsetsView");
            }
        }

        public bool EmbedAllUsedFontsView
        {
            get
            {
                return _embedAllUsedFontsView;
            }

            set
            {
                _embedAllUsedFontsView = value;
                NotifyPropertyChanged("EmbedAllUsedFontsView");
                OnRefresh("EmbedAllUsedFontsView");
            }
        }

        public bool ForceEmbeddingOfProtectedFontsView
        {
            get
            {
                return _forceEmbeddingOfProtectedFontsView;
            }

            set
            {
                _forceEmbeddingOfProtectedFontsView = value;
                NotifyPropertyChanged("ForceEmbeddingOfProtectedFontsView");
                OnRefresh("ForceEmbeddingOfProtectedFontsView");
            }
        }       

        public bool FontSubsetEmbedThresholdView
        {
            get
            {
                return _fontSubsetEmbedThresholdView;
            }

            set
            {
                _fontSubsetEmbedThresholdView = value;
                NotifyPropertyChanged("FontSubsetEmbedThresholdView");
                OnRefresh("FontSubsetEmbedThresholdView");
            }
        }

        public int FontSubsetEmbedThresholdValueView
        {
            get
            {
                return _fontSubsetEmbedThresholdValueView;
            }

            set
            {
                _fontSubsetEmbedThresholdValueView = value;
                NotifyPropertyChanged("FontSubsetEmbedThresholdValueView");
                OnRefresh("FontSubsetEmbedThresholdValueView");
            }
        }

        public ObservableCollection<FontData> FontListView
        {
            get { return _fontListView; }
            set
            {
                _fontListView = value;
                NotifyPropertyChanged("FontListView");
                OnRefresh("FontListView");
            }
        }
    }
}
