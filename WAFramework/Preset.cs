using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WAFramework
{
    /// <summary>Who made a preset; stored with it.</summary>
    public enum PresetCreator { User, UserDefined, UserCustomized, Administrator, AdministratorDefault, Vendor, VendorDefault }

    /// <summary>
    /// Name and description of a preset, as the user sees them. A preset stored without them (the
    /// vendor defaults) reads as "Default" with an empty description.
    /// </summary>
    [Serializable]
    public partial class PresetMetadata
    {
        public string Name { get; set; } = "Default";
        public string Description { get; set; } = "";
    }

    /// <summary>
    /// Base of every settings record. The XML of the subclass (XmlSerializer) is the stored form; the
    /// links to child presets (References) are stored apart by the caller, so they are not serialized.
    /// </summary>
    [Serializable]
    public class Preset
    {
        public Guid Id { get; set; }
        /// <summary>GUID of the component that edits this preset.</summary>
        public Guid Component { get; set; }
        public PresetMetadata Metadata { get; set; }
        /// <summary>The name the presets combo boxes show (not stored: it is the metadata's).</summary>
        public string Name { get { return Metadata.Name; } }
        public PresetCreator Creator { get; set; }
        public bool IsDefault { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsTemporary { get; set; }
        public bool IsRoot { get; set; }
        public string VendorName { get; set; }
        public DateTime LastSaved { get; set; }

        /// <summary>Child presets by semantic (e.g. Semantics.ACTION).</summary>
        [XmlIgnore]
        public Dictionary<string, List<Preset>> References { get; private set; }

        public Preset()
        {
            Id = Guid.NewGuid();
            Metadata = new PresetMetadata();
            References = new Dictionary<string, List<Preset>>();
        }

        /// <summary>Copies the identity and metadata; the references are copied apart (CopyReferences).</summary>
        public Preset(Preset fromPreset) : this()
        {
            Id = fromPreset.Id;
            Component = fromPreset.Component;
            Metadata = new PresetMetadata { Name = fromPreset.Metadata.Name, Description = fromPreset.Metadata.Description };
            Creator = fromPreset.Creator;
            IsDefault = fromPreset.IsDefault;
            IsPrivate = fromPreset.IsPrivate;
            IsTemporary = fromPreset.IsTemporary;
            IsRoot = fromPreset.IsRoot;
            VendorName = fromPreset.VendorName;
            LastSaved = fromPreset.LastSaved;
        }

        /// <summary>Sets the factory values.</summary>
        public virtual void Default()
        {
        }

        public void AddReference(string semantic, Preset preset)
        {
            if (!References.ContainsKey(semantic))
                References.Add(semantic, new List<Preset>());
            References[semantic].Add(preset);
        }

        public void RemoveReference(string semantic, Preset preset)
        {
            if (References.ContainsKey(semantic))
                References[semantic].Remove(preset);
        }

        /// <summary>Takes the same children as another preset, in lists of its own.</summary>
        public void CopyReferences(Dictionary<string, List<Preset>> references)
        {
            References.Clear();
            foreach (KeyValuePair<string, List<Preset>> reference in references)
                References.Add(reference.Key, new List<Preset>(reference.Value));
        }

        public override string ToString()
        {
            return Metadata.Name;
        }
    }
}
