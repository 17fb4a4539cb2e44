using System;
using WAFramework;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    #region enums

    /// <summary>
    /// Types of the prompt save dialogs
    /// </summary>
    [Serializable]
    public enum PromptSaveDialogTypes
    {
        /// <summary>
        /// Extended is value 0, and None is last at value 3.
        /// </summary>
        Extended,
        Basic,
        Os,
        None
    }

    /// <summary>
    /// Actions at File exist
    /// </summary>
    [Serializable]
    public enum FileExistsActionTypes
    {
        PromptSave,
        AutoNumberNew,
        AppendDate,
        Overwrite,
        AutoNumberExisting,
        DoNotSave
    }

    [Serializable]
    /// <summary>
    /// The folder to save
    /// </summary>
    public enum FolderTypes
    {
        /// <summary>
        /// DocumentsFolder is value 0, the value of an unset FolderTypes.
        /// </summary>
        DocumentsFolder,
        CurrentFolder,
        LastFolder,
        CustomFolder
    }

    #endregion enums

}
