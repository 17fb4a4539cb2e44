using System;
using System.Collections.ObjectModel;
using WAFramework;

namespace LayoutEditor
{
    /// <summary>What the page holding a <see cref="LayoutEditorControl"/> gives it.</summary>
    public interface ILayoutEditorData
    {
        /// <summary>The profile whose layout is shown; null when none is selected.</summary>
        Preset GetCurrentProfile();

        /// <summary>The presets of an area (its component's GUID), which objects are made from.</summary>
        Collection<Preset> GetPresetsForComponent(Guid guid);

        /// <summary>A new preset for the semantic path (e.g. profile/text watermark/layout), from the contextual default.</summary>
        Preset RequestNewContextualPreset(string semanticPath);

        /// <summary>Opens an area's page to make a new preset (createNew) or to manage its presets.</summary>
        void SendObjectRequest(Guid component, Preset preset, bool createNew, string semanticPath);

        /// <summary>The licence's value of the feature; "1" when it is on.</summary>
        string GetLicFeature(LicFeatureType featureType);

        /// <summary>Gives a new component the program's values (oem, printer, service …) and their updates.</summary>
        void RegisterComponentToGlobal(Component component);
    }

    /// <summary>What the program is doing with the profile the editor shows.</summary>
    public enum OperationType
    {
        None,
        Save
    }

    /// <summary>The licence features of the layout objects (ILayoutEditorData's GetLicFeature).</summary>
    public enum LicFeatureType
    {
        IMAGE_WATERMARKS,
        TEXT_WATERMARKS,
        OVERLAY,
        SIGNATURE,
        FILE_CERTIFICATE,
        SYSTEM_CERTIFICATE
    }

    /// <summary>An entry of a <see cref="DropDownButton"/>'s list.</summary>
    public class DropDownItemTemplate
    {
        public string Name { get; set; }
    }

    /// <summary>An entry with a description, shown as its tool tip.</summary>
    public class OverlayItemTemplate : DropDownItemTemplate
    {
        public string Description { get; set; }
    }
}
