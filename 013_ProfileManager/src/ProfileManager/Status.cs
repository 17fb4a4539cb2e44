
namespace ProfileManager
{
    /// <summary>
    /// Indicates the status of a profile atom in respect to the system settings atom.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Newer and Older compare a profile atom with the system settings atom; New means no
        /// matching system atom.
        /// </summary>
        Newer,
        Older,
        Unchanged,
        New
    }
}
