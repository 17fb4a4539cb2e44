using System.Configuration;

namespace ProfileManager
{
    /// <summary>
    /// The main window's place and size, kept per user between runs (App.UserPrefs): read at start,
    /// written by Save when the window closes.
    /// </summary>
    public class UserPreferences : ApplicationSettingsBase
    {
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Maximized { get { return (bool)this["Maximized"]; } set { this["Maximized"] = value; } }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowTop { get { return (double)this["WindowTop"]; } set { this["WindowTop"] = value; } }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double WindowLeft { get { return (double)this["WindowLeft"]; } set { this["WindowLeft"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1000")]
        public double WindowWidth { get { return (double)this["WindowWidth"]; } set { this["WindowWidth"] = value; } }

        [UserScopedSetting, DefaultSettingValue("700")]
        public double WindowHeight { get { return (double)this["WindowHeight"]; } set { this["WindowHeight"] = value; } }
    }
}
