using NovaPDFUtils.NovaUtil;
using WAFramework;

using System.Collections.Generic;

namespace ProfileManager
{
    /// <summary>
    /// Languages for filtering.
    /// </summary>
    public enum Languages
    {
        /// <summary>
        /// All turns language filtering off; List limits results to a selected set of languages.
        /// </summary>
        All,
        List
    }
}
