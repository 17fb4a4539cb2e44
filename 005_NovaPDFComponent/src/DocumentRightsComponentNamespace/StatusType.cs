using System;

namespace NovaPDFComponent.DocumentRightsComponentNamespace
{
    /// <summary>
    /// status type member
    /// </summary>
    [Serializable]
    public enum StatusType
    {
        /// <summary>
        /// Unknown is value 0, so an unset StatusType reads as Unknown.
        /// </summary>
        Unknown,
        Copyrighted,
        PublicDomain
    }
}
