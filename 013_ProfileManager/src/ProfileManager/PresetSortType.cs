namespace ProfileManager
{
    /// <summary>
    /// Specifies sort type of presets list on a user object page.
    /// </summary>
    public enum PresetSortType
    {
        /// <summary>
        /// Alphabetical orders presets by name; LastChanged orders them by their last modification.
        /// </summary>
        Alphabetical,
        LastChanged
    }
}
