using System;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
    // window state of the started process
    [Serializable]
    public enum RunType
    {
        /// <summary>
        /// Normal is value 0 and is what an unset RunType holds.
        /// </summary>
        Normal,
        Minimized,
        Hidden
    }
}
