using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// Contains data for new email presets.
    /// </summary>
    public struct NewEmailData
    {
        /// <summary>
        /// The email profile, if exists.
        /// </summary>
        public ServiceClient.WAFService.Preset EmailPreset;

        /// <summary>
        /// . notation of an object where the profile is applied.
        /// </summary>
        public string Semantic;

        /// <summary>
        /// Type of profile associated with this creator object.
        /// </summary>
        public PresetCreator Creator;

        /// <summary>
        /// The delete profile, if exists.
        /// </summary>
        public ServiceClient.WAFService.Preset DeletePreset;
    }
}
