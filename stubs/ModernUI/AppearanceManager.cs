// Stand-in for FirstFloor.ModernUI.Presentation.AppearanceManager of the ModernUI library (not
// served by any registry): only the accent colour the programs set.
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    /// <summary>The look shared by a program's windows.</summary>
    public class AppearanceManager
    {
        public static AppearanceManager Current { get; } = new AppearanceManager();

        /// <summary>
        /// The accent colour, kept in the application's resources as "AccentColor" and, as a brush,
        /// "Accent", where the windows' styles can find it.
        /// </summary>
        public Color AccentColor
        {
            get { return accentColor; }
            set
            {
                accentColor = value;
                if (Application.Current == null)
                    return;
                Application.Current.Resources["AccentColor"] = value;
                Application.Current.Resources["Accent"] = new SolidColorBrush(value);
            }
        }

        private Color accentColor;
    }
}
