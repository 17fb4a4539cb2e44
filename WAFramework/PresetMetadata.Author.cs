namespace WAFramework
{
    public partial class PresetMetadata
    {
        /// <summary>Who wrote the preset; tells apart presets of the same name.</summary>
        public string Author { get; set; }
    }
}
