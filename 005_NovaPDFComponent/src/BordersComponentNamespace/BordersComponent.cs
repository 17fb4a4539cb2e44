/*
 * Keeps an editable copy of a link border's style, width, unit and colour for the page's atoms to
 * bind, and moves it to and from a BordersPreset. InternalLoadData copies the current preset into
 * the view properties and InternalStoreData copies them back, so CurrentPreset is the state both
 * share. Every view setter raises a property change and then OnRefresh under its own name, so
 * loading one preset raises four of each.
 */
using System;
using WAFramework;

namespace NovaPDFComponent.BordersComponentNamespace
{
    /// <summary>Page of a link border (BordersPreset); each change is announced by Refresh to the links page that shows it.</summary>
    public class BordersComponent : Component
    {
        private BorderStyle _borderStyle;
        private double _borderWidth;
        private BorderUnit _borderUnit;
        private string _borderColor;

        public BordersComponent()
        {
            // Taken from BordersPreset.ComponentGuid, so the page and its preset type carry one
            // value.
            GUID = BordersPreset.ComponentGuid;
        }

        /// <summary>
        /// Enum.GetValues returns a new array of every member, in value order, on each read.
        /// </summary>
        public Array BorderStyleListView { get { return Enum.GetValues(typeof(BorderStyle)); } }
        public Array BorderUnitListView { get { return Enum.GetValues(typeof(BorderUnit)); } }
        /// <summary>
        /// There is no equality check, so assigning the value already held still raises both
        /// notifications.
        /// </summary>
        public BorderStyle BorderStyleView { get { return _borderStyle; } set { _borderStyle = value; NotifyPropertyChanged("BorderStyleView"); OnRefresh("BorderStyleView"); } }
        public double BorderWidthView { get { return _borderWidth; } set { _borderWidth = value; NotifyPropertyChanged("BorderWidthView"); OnRefresh("BorderWidthView"); } }
        public BorderUnit BorderUnitView { get { return _borderUnit; } set { _borderUnit = value; NotifyPropertyChanged("BorderUnitView"); OnRefresh("BorderUnitView"); } }
        /// <summary>"#AARRGGBB"; the colour picker and the preview convert it.</summary>
        public string BorderColorView { get { return _borderColor; } set { _borderColor = value; NotifyPropertyChanged("BorderColorView"); OnRefresh("BorderColorView"); } }

        protected override void InternalLoadData()
        {
            base.InternalLoadData();
            // The 'as' cast expects CurrentPreset to be a BordersPreset.
            BordersPreset p = CurrentPreset as BordersPreset;
            BorderStyleView = p.BorderStyle;
            BorderWidthView = p.BorderWidth;
            BorderUnitView = p.BorderUnit;
            BorderColorView = p.BorderColor;
        }

        protected override void InternalStoreData()
        {
            base.InternalStoreData();
            BordersPreset p = CurrentPreset as BordersPreset;
            p.BorderStyle = BorderStyleView;
            p.BorderWidth = BorderWidthView;
            p.BorderUnit = BorderUnitView;
            p.BorderColor = BorderColorView;
        }

        public override Preset CreateDefaultPresetInstance()
        {
            BordersPreset preset = new BordersPreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(BordersPreset);
        }
    }
}
