/*
 * Enumerations for the OAuth email area: three ways of using accounts, and two mail services,
 * Gmail and HotMail.
 */
using System;

namespace NovaPDFComponent.EmailOAuthComponentNamespace
{
    [Serializable]
    public enum AccountUsageType
    {
        SameAccount,
        DifferentAccountAsk,
        DifferentAccountReuse
    }

    /// <summary>
    /// email address types
    /// </summary>
    [Serializable]
    public enum OAuthEmailType
    {
        Gmail,      // google
        HotMail     // microsoft
    }
}
