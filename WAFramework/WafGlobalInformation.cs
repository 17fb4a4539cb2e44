using System.Collections.Generic;

namespace WAFramework
{
    public delegate void WafGlobalEventHandler(Dictionary<string, object> values);

    /// <summary>
    /// The program's run-time values (oemID, filesPath, macroStart …). Components subscribe their
    /// GlobalInformationUpdated to ValuesUpdated and receive them in GlobalValues.
    /// </summary>
    public class WafGlobalInformation
    {
        private static WafGlobalInformation _instance;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public event WafGlobalEventHandler ValuesUpdated;

        public static WafGlobalInformation Instance
        {
            get { return _instance ?? (_instance = new WafGlobalInformation()); }
        }

        public void SetValue(string key, object value)
        {
            _values[key] = value;
        }

        public void OnValuesUpdated()
        {
            ValuesUpdated?.Invoke(new Dictionary<string, object>(_values));
        }
    }
}
