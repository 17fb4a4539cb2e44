using System;
using WAFServiceNamespace;
using WAFServicePlugin;

namespace ScaleLayoutPlugin
{
    /// <summary>
    /// The special operation the Profile Manager runs after it saves an image watermark preset (or
    /// one of component {FC4A8291-E1C9-4448-B8D8-152445009D12}, which no part defines); its one
    /// parameter is "&lt;preset id, N format&gt;;&lt;oem id&gt;".
    /// What it should change is not in the tree: the layouts under such a preset tie their
    /// original size and scale to the object's own size as the layout editor measures it, and
    /// that editor, the only code that sizes objects, is missing. So this loads the saved preset
    /// from the OEM's database and stores it back unchanged, which lets the save finish; nothing
    /// is scaled.
    /// </summary>
    public class ScaleLayout : IPlugin
    {
        public string GetName()
        {
            return "ScaleLayout";
        }

        /// <summary>Returns UpdatePreset's result: "" when stored, else the error message.</summary>
        public object Run(object[] parameters)
        {
            string[] values = ((string)parameters[0]).Split(';');
            WafService service = new WafService();
            Preset preset = service.GetPreset(Guid.ParseExact(values[0], "N"), values[1]);
            return service.UpdatePreset(preset, values[1]);
        }
    }
}
