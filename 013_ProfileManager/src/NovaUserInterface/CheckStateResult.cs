/*
 * Lists the four outcomes of a state check, with None as the zero default.
 */
namespace ProfileManager
{
    public enum CheckStateResult
    {
        None,
        Existing,
        New,
        Cancel
    }
}
