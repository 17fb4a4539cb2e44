using System;

namespace NovaPDFComponent.ContentCompressionComponentNamespace
{
    /// <summary>
    /// content compression types
    /// </summary>
    [Serializable]
    public enum CompressType
    {
        ZIP,
        JPEG
    }

    /// <summary>
    /// contain different compression levels
    /// </summary>
    [Serializable]
    public enum CompressLevel
    {
        /// <summary>
        /// Levels run in ascending order, from Minimum = 0 up to Maximum = 4.
        /// </summary>
        Minimum,
        Low,
        Medium,
        High,
        Maximum
    }
}
