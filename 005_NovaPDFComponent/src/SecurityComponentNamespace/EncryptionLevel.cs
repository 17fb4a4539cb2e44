/*
 * Four encryption levels, LowLevel 0 through AES256 3, in declared order.
 */
using System;

namespace NovaPDFComponent.SecurityComponentNamespace
{
    // encryption levels
    [Serializable]
    public enum EncryptionLevel
    {
        LowLevel,
        HighLevel,
        AES128,
        AES256
    }

}
