using System;
using WAFramework;

namespace NovaPDFComponent.AfterSaveDeleteComponentNamespace
{
    /// <summary>Delete after save: the saved PDF or a custom file, reached with an account if needed (password stored encrypted).</summary>
    [Serializable]
    public class AfterSaveDeletePreset : Preset
    {
        // A new GUID: no component of this area was in the tree.
        public static readonly Guid ComponentGuid = new Guid("{AC7FEE4B-F9B9-4816-AD72-B4BF84239EB2}");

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
