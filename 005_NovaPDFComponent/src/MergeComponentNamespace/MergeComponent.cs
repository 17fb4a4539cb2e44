using System;
using WAFramework;

namespace NovaPDFComponent.MergeComponentNamespace
{
    /// <summary>Page of the merge settings (MergePreset); the atoms use its global values and macro menus.</summary>
    public class MergeComponent : Component
    {
        public MergeComponent()
        {
            // Must equal the GUID set in MergePreset.
            GUID = new Guid("{AB23FE26-022B-486B-97D4-2910D0ED97D3}");
        }

        public override Preset CreateDefaultPresetInstance()
        {
            MergePreset preset = new MergePreset();
            preset.Default();
            return preset;
        }

        public override Type GetPresetType()
        {
            return typeof(MergePreset);
        }
    }
}
