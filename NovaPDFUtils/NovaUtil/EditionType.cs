namespace NovaPDFUtils.NovaUtil
{
    /// <summary>The product edition a licence holds (key KEN), which decides the tabs and actions offered.</summary>
    public enum EditionType
    {
        LITE,
        STANDARD,
        PROFESSIONAL
    }
}
