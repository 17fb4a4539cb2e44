namespace Telemetry
{
    /// <summary>What a program's main window tells <see cref="ControlsManagement"/> about the program and the moment.</summary>
    public interface IAppData
    {
        /// <summary>The program, the first part of every record.</summary>
        string GetAppName();

        /// <summary>The OEM whose telemetry store receives the records.</summary>
        string GetOemID();

        /// <summary>The address of the WAF service (its Soap endpoint); empty for the configured one.</summary>
        string GetRemoteAddress();

        /// <summary>What the user is pointing at in the current editor, added to a record; may be empty.</summary>
        string GetAdditionalInfo();

        /// <summary>More of the same, added after <see cref="GetAdditionalInfo"/>; may be empty.</summary>
        string GetSecondAdditionalInfo();

        /// <summary>The predefined value the user has just chosen in a setting; may be empty.</summary>
        string GetPredefinedSelectedValue();

        /// <summary>Forgets the predefined value once it is recorded.</summary>
        void SetEmptyPredefinedSelectedValue();

        /// <summary>False while the program itself changes its controls, which are not the user's actions.</summary>
        bool IsUserInteraction();
    }
}
