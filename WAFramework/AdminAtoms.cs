namespace WAFramework
{
    /// <summary>Administrator's choice: whether the preset is private. Shown in admin mode only.</summary>
    public partial class AdminToolsAtom : Atom
    {
        public AdminToolsAtom()
        {
            InitializeComponent();
        }
    }

    /// <summary>Administrator's choice: whether the preset is a default one. Shown in admin mode only.</summary>
    public partial class AdminDefaultAtom : Atom
    {
        public AdminDefaultAtom()
        {
            InitializeComponent();
        }
    }
}
