using System.Collections.Generic;
using System.Collections.ObjectModel;

using NovaPDFUtils.NovaUtil;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// Contract through which a post-save actions page reaches profile data without depending on
    /// the page that owns it. Callers get presets, edition, restrictions and child data only
    /// through these members. Restriction and child-data dictionaries are keyed by full semantic
    /// path, so one call can cover a path and every child below it. SendObjectRequest returns
    /// nothing, so any requested data has to arrive some other way. RequestNewContextualPreset
    /// returns the created preset directly.
    /// </summary>
    public interface IAfterSaveActionsData
    {
        /// <summary>
        /// Returns the profile that is currently edited.
        /// </summary>
        /// <returns>The profile</returns>
        Preset GetCurrentProfile();

        /// <summary>
        /// Gets a list of presets that belong to the component with the given guid.
        /// </summary>
        /// <param name="guid">The guid of the component the presets should belong to.</param>
        /// <returns>A collection of profiles that belong to the component</returns> 
        Collection<Preset> GetPresetsForComponent(System.Guid guid);

        /// <summary>
        /// Returns the edition of the current product instance.
        /// </summary>
        /// <returns>The edition</returns> 
        EditionType GetEdition();

        /// <summary>
        /// Returns the restrictions for the given semantic path and its children.
        /// </summary>
        /// <param name="semanticPath">The semantic path to get the restrictions for</param>
        /// <returns>A dictionary containing the full semantic path and restriction value</returns>
        Dictionary<string, AtomBehavior> GetRestrictions(string semanticPath);

        /// <summary>
        /// Sends a request for the object with the given semantic path.
        /// </summary>
        /// <param name="component">The component the request is sent for</param>
        /// <param name="preset">The preset the request refers to</param>
        /// <param name="createNew">True to create a new profile</param>
        /// <param name="semanticPath">The semantic path of the object to get the data for</param>
        void SendObjectRequest(System.Guid component, Preset preset, bool createNew, string semanticPath);

        /// <summary>
        /// Requests a new contextual preset for the given semantic path.
        /// </summary>
        /// <param name="semanticPath">The semantic path of the affected value</param>
        /// <returns>The new preset</returns>
        Preset RequestNewContextualPreset(string semanticPath);

        /// <summary>
        /// Returns children data for all children of this user object. The semantic path of the child is the key in the dictionary.
        /// </summary>
        /// <returns>A dictionary containing the data for all children</returns>
        Dictionary<string, SubGroupData> GetChildrenData();
    }
}
