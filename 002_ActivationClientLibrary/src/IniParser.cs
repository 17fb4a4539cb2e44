using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ActivationClientLibrary
{
    /// <summary>
    /// An INI file ("[Section]" lines, then "key=value" lines) read into memory, changed with
    /// AddSetting and written back by SaveSettings.
    /// </summary>
    public class IniParser
    {
        private readonly string path;
        private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>When load is set, the settings the file already holds are read (and kept on save).</summary>
        public IniParser(string path, bool load)
        {
            this.path = path;
            if (!load || !File.Exists(path))
                return;
            string section = string.Empty;
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (line.Contains('='))
                    AddSetting(section, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
            }
        }

        /// <summary>The value of key in section; null when the file has none.</summary>
        public string GetSetting(string section, string key)
        {
            Dictionary<string, string> keys;
            string value;
            return sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value) ? value : null;
        }

        public void AddSetting(string section, string key, string value)
        {
            if (!sections.ContainsKey(section))
                sections[section] = new Dictionary<string, string>();
            sections[section][key] = value ?? string.Empty;
        }

        public void SaveSettings()
        {
            File.WriteAllLines(path, sections.SelectMany(s => new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(k => k.Key + "=" + k.Value))));
        }
    }
}
