/*
 * Three remove policies; RemoveNothing is 0, the value any zero-initialised field takes.
 */
using System;

namespace NovaPDFComponent.UserTagsComponentNamespace
{
    /// <summary>
    /// remove policies
    /// </summary>
    [Serializable]
    public enum RemovePolicyType
    {
        RemoveNothing,
        RemovePagesWithTags,
        RemoveByFont
    }
}
