using System.Windows.Controls;

namespace ProfileManager
{
    /// <summary>A line of warning text inside a settings group.</summary>
    public partial class WarningControl : UserControl
    {
        public WarningControl()
        {
            InitializeComponent();
        }
    }
}
