namespace Ops
{
    /// <summary>How Announcements shows its page: a strip of its own height (Ann, the default), the news tab, or in the activation window.</summary>
    public enum AddType
    {
        Ann,
        News,
        ActivationClient
    }
}
