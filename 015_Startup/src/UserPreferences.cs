namespace Startup
{
    /// <summary>The user's preferences, made at start (App.UserPrefs); nothing in the program reads one.</summary>
    public class UserPreferences
    {
    }
}
