using System.Windows.Controls;

namespace ProfileManager
{
    /// <summary>The id of the preset on the page (GUIDText), shown in admin mode.</summary>
    public partial class GUIDSection : UserControl
    {
        public GUIDSection()
        {
            InitializeComponent();
        }
    }
}
