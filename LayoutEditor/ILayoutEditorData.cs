using WAFramework;

namespace LayoutEditor
{
    /// <summary>What the page holding a <see cref="LayoutEditorControl"/> gives it.</summary>
    public interface ILayoutEditorData
    {
        /// <summary>The profile whose layout is shown; null when none is selected.</summary>
        Preset GetCurrentProfile();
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
