using System.Collections.Generic;

namespace WAFramework
{
    public delegate void WafGlobalEventHandler(Dictionary<string, object> values);

    /// <summary>
    /// The program's run-time values (oemID, filesPath, macroStart …), which every component reads
    /// as its GlobalValues; ValuesUpdated tells the subscribed components that they changed.
    /// </summary>
    public class WafGlobalInformation
    {
        private static WafGlobalInformation _instance;
        private readonly GlobalValueDictionary _values = new GlobalValueDictionary();
        internal GlobalValueDictionary Values { get { return _values; } }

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

    /// <summary>The program's values by name; a value not set yet reads as null.</summary>
    public class GlobalValueDictionary : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get { object value; TryGetValue(key, out value); return value; }
            set { base[key] = value; }
        }
    }
}
