using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace CTLUtil
{
    /// <summary>
    /// The root of a content tree. A .ctl file is this tree as XML:
    /// &lt;RootNode&gt;&lt;ContentNode Name="…" Hidden="false" Disabled="false" Collapsible="true" Feature="3"&gt;…nested ContentNode…&lt;/ContentNode&gt;&lt;/RootNode&gt;
    /// </summary>
    public class RootNode
    {
        [XmlElement("ContentNode")]
        public Collection<ContentType> ContentNode { get; set; } = new Collection<ContentType>();
    }

    /// <summary>One named node of the tree: a page, group or setting, and its children.</summary>
    public class ContentType
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public bool Hidden { get; set; }

        [XmlAttribute]
        public bool Disabled { get; set; }

        [XmlAttribute]
        public bool Collapsible { get; set; }

        /// <summary>The licence feature code the node needs; -1 (the default) when it needs none.</summary>
        [XmlAttribute]
        public int Feature { get; set; } = -1;

        [XmlElement("ContentNode")]
        public Collection<ContentType> ContentNode { get; set; } = new Collection<ContentType>();
    }

    public static class FileOperations
    {
        /// <summary>Reads a .ctl file into its <see cref="RootNode"/>.</summary>
        public static object Import(string path)
        {
            using (var stream = File.OpenRead(path))
                return new XmlSerializer(typeof(RootNode)).Deserialize(stream);
        }
    }
}
