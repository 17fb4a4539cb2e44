namespace WAFramework
{
    /// <summary>Name and description of the current preset.</summary>
    public partial class PresetMetadataAtom : Atom
    {
        public PresetMetadataAtom()
        {
            InitializeComponent();
        }

        public override void FocusDefault()
        {
            NameBox.SelectAll();
            NameBox.Focus();
        }
    }
}
