// Stand-in for the WAF service's ScaleLayout plug-in (a DLL in the host's Plugins folder), which
// the profile manager runs after it saves an image watermark preset, with the parameter
// "<preset id, N format>;<oem id>". The plug-in is outside code: what it does to the layouts
// linked under the preset can't be worked out from the tree (the objects' sizes are measured only
// by the client's preview, and the layout editor that sizes them is missing). So this changes
// nothing and answers success ("", as the service's storing calls do).
using WAFServicePlugin;

namespace ScaleLayout
{
    public class ScaleLayout : IPlugin
    {
        public string GetName()
        {
            return "ScaleLayout";
        }

        public object Run(object[] parameters)
        {
            return "";
        }
    }
}
