using System;
using WAFramework;

namespace NovaPDFComponent.AfterSaveDeleteComponentNamespace
{
    /// <summary>Delete after save: the saved PDF or a custom file, reached with an account if needed (password stored encrypted).</summary>
    [Serializable]
    public class AfterSaveDeletePreset : Preset
    {
        // The GUID the Profile Manager's Actions tab asks the delete presets by.
        public static readonly Guid ComponentGuid = new Guid("{B016D61F-5B55-4232-8792-714B88414CAC}");

        public AfterSaveDeletePreset()
        {
            Component = ComponentGuid;
        }

        public AfterSaveDeletePreset(Preset fromPreset) : base(fromPreset)
        {
            Component = ComponentGuid;
            AfterSaveDeletePreset p = fromPreset as AfterSaveDeletePreset;
            DeleteOriginalSourceFile = p.DeleteOriginalSourceFile;
            CustomSourceFile = p.CustomSourceFile;
            Username = p.Username;
            Password = p.Password;
        }

        /// <summary>Deletes the saved PDF.</summary>
        public override void Default()
        {
            DeleteOriginalSourceFile = true;
            CustomSourceFile = "";
            Username = "";
            Password = "";
        }

        public bool DeleteOriginalSourceFile { get; set; }
        public string CustomSourceFile { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
