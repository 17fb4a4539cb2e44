namespace ProfileManager
{
    /// <summary>
    /// Specifies .profile file version.
    /// </summary>
    public enum Version
    {
        /// <summary>
        /// None means the file carries no recognized version; later members follow in ascending
        /// numeric order.
        /// </summary>
        None,
        Version7,
        Version8,
        Version9,
        Version10
    }
}
