using System;
using System.ServiceModel;
using System.Security.Principal;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;

namespace WAFServiceNamespace
{
    /// <summary>
    /// The service contract.
    /// </summary>
    [ServiceContract]
    public interface WAFServiceContract
    {

        /// <summary>
        /// Check the administration password.
        /// </summary>
        /// <param name="password">the password</param>
        /// <param name="oemID">OEM</param>
        /// <returns>true - if the password is valid, false otherwise</returns>
        [OperationContract]
        bool CheckAdminPassword(string password, string oemID);

        /// <summary>
        /// Set the administration password.
        /// </summary>
        /// <param name="passwords">old (at 1st q) and new (at 2nd )passwords pair</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string SetAdminPassword(PasswordPair passwords, string oemID);

        /// <summary>
        /// Retrieves the administration password
        /// </summary>
        ///<param name="oemID">OEM</param>
        /// <returns>the admin password</returns>
        [OperationContract]
        string GetAdminPassword(string oemID);

        /// <summary>
        /// Reset to factory defaults.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="deleteTokens">flag stating if tokens should also be deleted</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string ResetFactory(string oemID, bool deleteTokens);

        /// <summary>
        /// Executes special custom operations on database.
        /// </summary>
        /// <param name="input">the input containing data</param>
        [OperationContract]
        void ExecuteSpecialOp(SpecialOpInput input);

        /// <summary>
        /// Returns the modified presets used by other users in the system.
        /// </summary>
        /// <param name="user">user details to reset</param>
        /// <param name="oemID">OEM</param>
        /// <returns>string of modified the presets used by other users</returns>
        [OperationContract]
        List<string> GetPresetsUsedByOtherUsers(User user, string oemID);

        /// <summary>
        /// Reset selected user presets to defaults.
        /// </summary>
        /// <param name="user">user details to reset</param>
        /// <param name="usedPresetsList">modified(used) presets by other users. Will not be included to reset list</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string ResetDefaults(User user, List<string> usedPresetsList, string oemID);

        /// <summary>
        /// Adds the specified user.
        /// </summary>
        /// <param name="user">User</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string AddUser(User user, string oemID);

        /// <summary>
        /// Gets the specified user.
        /// </summary>
        /// <param name="id">id of the searched user</param>
        /// <param name="oemID">OEM</param>
        /// <returns>User</returns>
        [OperationContract]
        User GetUser(Guid id, string oemID);

        /// <summary>
        /// Removes the specified user.
        /// </summary>
        /// <param name="id">id of the user to be removed</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string RemoveUser(Guid id, string oemID);

        /// <summary>
        /// Adds the preset.
        /// </summary>
        /// <param name="preset">Preset</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string AddPreset(Preset preset, string oemID);

        /// <summary>
        /// Updates the specified preset.
        /// </summary>
        /// <param name="preset">preset to be updated</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string UpdatePreset(Preset preset, string oemID);

        /// <summary>
        /// Gets the specified preset.
        /// </summary>
        /// <param name="id">id of the searched preset</param>
        /// <param name="oemID">OEM</param>
        /// <returns>retrieved preset</returns>
        [OperationContract]
        Preset GetPreset(Guid id, string oemID);

        /// <summary>
        /// Removes the specified preset.
        /// The child presets are assigned to the specified new parent.
        /// </summary>
        /// <param name="pair">children to be removed and new asigned parent</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string RemovePreset(Link pair, string oemID);


        /// <summary>
        /// Removes the specified preset.
        /// </summary>
        /// <param name="pair">children to be removed</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string RemovePresetNoReplacement(Guid pair, string oemID);

        /// <summary>
        /// Checks if the specified component is default.
        /// </summary>
        /// <param name="componentId">ID of component to be checked</param>
        /// <param name="oemID">OEM</param>
        /// <returns>true if the presets is default, false otherwise</returns>
        [OperationContract]
        bool CheckDefaultPreset(Guid componentId, string oemID);

        /// <summary>
        /// Gets the contextual preset.
        /// </summary>
        /// <param name="path">more contexts for get the preset</param>
        /// <param name="oemID">OEM</param>
        /// <returns>retrieved preset</returns>
        [OperationContract]
        Preset GetContextualPreset(GuidPath path, string oemID);

        /// <summary>
        /// Gets the presets by component.
        /// </summary>
        /// <param name="request">Presets request data</param>
        /// <param name="oemID">OEM</param>
        /// <param name="considerVendorDefinedPresets">considerVendorDefinedPresets</param>
        /// <param name="printer">Printer's name</param>
        /// <param name="isVendorMode">isVendorMode</param>
        /// <returns>collection of presets</returns>
        [OperationContract]
        Collection<Preset> GetPresetsByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode);

        /// <summary>
        /// Saves the preset tree.
        /// </summary>
        /// <param name="presetTree">preset tree to be saved</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string SavePresetTree(PresetTreeData presetTree, string oemID);

        /// <summary>
        /// Loads the preset tree.
        /// </summary>
        /// <param name="rootId">tree's root id</param>
        /// <param name="oemID">OEM</param>
        /// <returns>saved preset tree</returns>
        [OperationContract]
        PresetTreeData LoadPresetTree(Guid rootId, string oemID);



        /// <summary>
        /// Compiles the preset with the specified id.
        /// </summary>
        /// <param name="id">id of the preset to be compiled</param>
        /// <param name="oemID">OEM</param>
        /// <returns>compiled preset</returns>
        [OperationContract]
        string CompilePreset(Guid id, string oemID);

        /// <summary>
        /// Gets all children of a preset (children's children).
        /// </summary>
        /// <param name="parentId">parent's id</param>
        /// <param name="oemID">OEM</param>
        /// <returns>all children of given parent</returns>
        [OperationContract]
        Collection<Preset> GetAllChildren(Guid parentId, string oemID);

        /// <summary>
        /// Gets all profiles.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="onlyPublic">flag to get only public profiles</param>
        /// <returns>all the profiles</returns>
        [OperationContract]
        Collection<Preset> GetAllProfiles(string oemID, bool onlyPublic);

        /// <summary>
        /// Gets the printer  data.
        /// </summary>
        /// <param name="printer">printer's name</param>
        /// <param name="oemID">OEM</param>
        /// <returns>printer's data</returns>
        [OperationContract]
        PrinterProfilesData GetPrinterData(string printer, string oemID);

        /// <summary>
        /// Add a link between tagged presets with their context preset.
        /// </summary>
        /// <param name="link">a preset link containig the data needed between tagged preset and its context</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if succesfully or error message</returns>
        [OperationContract]
        string AddPresetLink(Link link, string oemID);

        /// <summary>
        /// Removes all links between tagged presets with their context preset for a specified context preset.
        /// </summary>
        /// <param name="contextId">contextId</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if succesfully or error message</returns>
        [OperationContract]
        string RemovePresetLinksByContext(Guid contextId, string oemID);

        /// <summary>
        /// Get all the links for the preset identified by child guid.
        /// </summary>
        /// <param name="childId">child Guid</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if succesfully or error message</returns>
        [OperationContract]
        Collection<Link> GetPresetLinksByChild(Guid childId, string oemID);

        /// <summary>
        /// Really expensive call
        /// Called once when the client starts
        /// </summary>
        [OperationContract]
        Blob GetGuiArchive();

        /// <summary>
        /// Really expensive call
        /// Called periodically, maybe once for hours
        /// </summary>
        [OperationContract]
        Blob GetOEMArchive(string oemID);

        /// <summary>
        /// Really expensive call
        /// Called whenever the user switches printer in the Application Profile tab
        /// </summary>
        [OperationContract]
        Blob GetPrinterForms(string oemID, string printerGUID);

        /// <summary>
        /// Really expensive call
        /// Called whenever the user switches printer in the Application Profile tab
        /// </summary>
        [OperationContract]
        Blob GetPrinterResolutions(string oemID, string printerGUID);

       
        /// <summary>
        /// Computes the CRC32 of a byte array
        /// </summary>
        /// <param name="array">the array</param>
        /// <returns>the CRC32 of the array</returns>
        [OperationContract]
        uint ComputeCRC32(Byte[] array);

        /// <summary>
        /// Really expensive call
        /// Called periodically, maybe once for each run of htg client
        /// </summary>
        [OperationContract]
        uint GetOEMArchiveCRC32(string oemID);

        /// <summary>
        /// Really expensive call
        /// Called periodically, maybe once for each run of htg client
        /// </summary>
        [OperationContract]
        uint GetOEMLicArchiveCRC32(string oemID);

        /// <summary>
        ///  Called every time necessary
        /// </summary>
        [OperationContract]
        Blob GetOEMLicArchive(string oemID);

        /// <summary>
        ///  Called every time necessary
        /// </summary>
        [OperationContract]
        KeyValuePair<string, UInt32> GetOEMLicData(string oemId);


        /// <summary>
        /// Really expensive call
        /// Called periodically, maybe once for each printer resolution pop-up
        /// </summary>
        [OperationContract]
        uint GetPrinterFormsCRC32(string oemID, string printerGUID);

        /// <summary>
        /// Really expensive call
        /// Called periodically, maybe once for each printer resolution pop-up
        /// </summary>
        [OperationContract]
        uint GetPrinterResolutionsCRC32(string oemID, string printerGUID);

        /// <summary>
        /// Really expensive call
        /// Called periodically, maybe once for each run of htg client
        /// </summary>
        [OperationContract]
        uint GetGUIArchiveCRC32();

      
        /// <summary>
        /// Gets the CRC from service for client
        /// </summary>
        /// <param name="oemID">printer's oemID.</param>
        /// <param name="printerGuid">printer's cplstrguid.</param>
        /// <returns>CRC's data</returns>
        [OperationContract]
        CRC32Data GetAllCRC32Data(string oemID, string printerGuid);

        /// <summary>
        /// Gets all needed printing data for client
        /// </summary>
        /// <param name="request">Presets request data</param>
        /// <param name="oemID">OEM</param>
        /// <param name="considerVendorDefinedPresets">considerVendorDefinedPresets</param>
        /// <param name="printer">Printer's name.</param>
        /// <param name="isVendorMode">if is in vendor mode</param>
        /// <param name="typeGuid">Printer's type Guid</param>
		/// <param name="sendTelemetry">Telemetry value</param>
        /// <param name="lastInstallSendTelemetry">Last install version of the telemetry value</param>
        /// <returns>all printing data</returns>
        [OperationContract]
        AllPrintingData GetAllPrintingData(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode, Guid typeGuid, string sendTelemetry, string lastInstallSendTelemetry);



        
        /// <summary>
        /// Gets the database's hash.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <returns>database's hash</returns>
        [OperationContract]
        string GetDBHash(string oemID);
        


        /// <summary>
        /// Add default preset licenses data
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <returns>Server's reply: success/fail</returns>
        [OperationContract]
        string AddDefaultLicenseData(string oemID);

        /// <summary>
        /// Tries to add trial data. Returns -1 if it fails or core level if it succeeds
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="productName">product name</param>
        /// <returns>Server's reply: success/fail</returns>
        [OperationContract]
        int TryAddTrialData(string oemID, string productName = "novaPDF");

        /// <summary>
        /// Determines if a trial licence is expired.
        /// </summary>
        /// <param name="oemID">OEM</param>        
        /// <returns>if the licence is expired</returns>
        [OperationContract]
        bool? IsTrialExpired(string oemID);

        /// <summary>
        /// Determines if a trial licence has already been added.
        /// </summary>
        /// <param name="oemID">OEM</param>        
        /// <returns>true if trial data has been added, fals otherwise</returns>
        [OperationContract]
        bool IsTrialDataAdded(string oemID);

        /// <summary>
        /// Gets licenses data
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <param name="productName">the name of the product for whom the licences data will be retrieved</param>  
        /// <param name="checkUsedLicenses">flag to mark that the used licenses should be checked</param>
        /// <returns>licenses data</returns>
        [OperationContract]
        Licences GetLicencesData(string oemID, OwnerType ownerType, string productName = "novaPDF", bool checkUsedLicenses = false);

        /// <summary>
        /// Saves licences data
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="licences">licenses data</param> 
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <returns>Server's reply: success/fail</returns>
        [OperationContract]
        string SaveLicencesData(string oemID, Licences licences, OwnerType ownerType);

		/// <summary>
		/// Sets a licence to OnGoing status.
        /// Resets the data in the corresponding licence.
		/// </summary>        
		/// <param name="oemID">OEM</param>
		/// <param name="ownerType">type of owner: user/admin/local machine</param>
		/// <param name="owners">owners list</param>
		/// <param name="allowedChanges">the number of allowed changes</param>
		/// <returns>returns the licence type, -2 if the licence is invalid</returns>
		[OperationContract]
		int SetLicenceChange(string oemID, OwnerType ownerType, List<LicenceData> owners, int allowedChanges);

		/// <summary>
		/// Resets the licence change to initial value: 0.
		/// </summary>
		/// <param name="oemID">OEM</param>        
		/// <returns>null if success or the error message</returns>
		[OperationContract]
		string ResetLicenceChange(string oemID);

		/// <summary>
		/// Determines if an unlicensing operation is allowed.
		/// </summary>
		/// <param name="oemID">OEM</param>
		/// <param name="ownerType">type of owner: user/admin/local machine</param>
		/// <param name="allowedChanges">the number of allowed changes</param>
		/// <returns>if is allowed</returns>
		[OperationContract]
		bool IsUnlicensingAllowed(string oemID, OwnerType ownerType, int allowedChanges);


        /// <summary>
        /// Set the concurent license timeslot for ownerType/ownerName
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <param name="ownerName">owner name</param>
        /// <param name="licencesCount">number of licences</param>
        /// <param name="seconds">timeslot length in seconds</param>
        /// <returns>Success/Fail</returns>
        [OperationContract]
        bool SaveConcurentLicense(string oemID, OwnerType ownerType, string ownerName, int licencesCount, double seconds);

        /// <summary>
        /// Set the concurent license timeslot for ownerType/ownerName
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <param name="owners">owners list</param>
        /// <param name="licencesCount">number of licences</param>
        /// <param name="seconds">timeslot length in seconds</param>
        /// <returns>Success/Fail</returns>
        [OperationContract]
        bool SaveConcurentLicenseList(string oemID, OwnerType ownerType, List<LicenceData> owners, int licencesCount, double seconds);

        /// <summary>
        /// Informs the core that a licence has changed.
        /// </summary>        
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <param name="licenceData">licence data containing the serial, code and owner for the affected licence</param>
        /// <returns>empty string if success or the error message</returns>
        [OperationContract]
        string UpdateLicencesData(string oemID, LicenceData licenceData, OwnerType ownerType);

        /// <summary>
        /// Stop concurent licences used timeslot
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <param name="owners">licences to be stoped</param>
        [OperationContract]
        void StopConcurentLicences(string oemID, OwnerType ownerType, List<LicenceData> owners);

        /// <summary>
        /// Re-add current user's remaining usage time to database since it will be an inaccurate timestamp. Use current time to set user's usage time - should take into consideration days inactive(e.g. computer off during weekend).
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <param name="owners">licences used for which to add the remaining usage time</param>
        [OperationContract]
        void UpdateTimeslots(string oemID, OwnerType ownerType, List<LicenceData> owners);

        /// <summary>
        /// Gets the concurent licences data
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        [OperationContract]
        Collection<ConcurentLicense> GetConcurentLicencesData(string oemID, OwnerType ownerType);

        /// <summary>
        /// Checks if the licence is a concurent one
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="ownerType">type of owner: user/admin/local machine</param>
        /// <param name="ownerName">owner name</param>
        [OperationContract]
        bool IsConcurentLicense(string oemID, OwnerType ownerType, string ownerName);

        /// <summary>
        /// Removal of licencing database
        /// </summary>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string RemoveLicensingDataCustomPath(string dbPath);

        /// <summary>
        /// Sets periods for deactivation and reactivation.
        /// </summary>        
        /// <param name="oemID">OEM</param>
        /// <param name="unblockingTime">the unblocking end time</param>
        /// <returns>Success/Fail</returns>
        [OperationContract]
        bool SetUnblockingEndDate(string oemID, string unblockingTime);

        /// <summary>
        /// Get expiration date for unliseced login
        /// </summary>        
        /// <param name="oemID">OEM</param>
        /// <returns>expiration date</returns>
        [OperationContract]
        System.DateTime GetExpirationDate(string oemID);

        /// <summary>
        /// Get number of trial licences
        /// </summary>        
        /// <param name="oemID">OEM</param>
        /// <returns>number of trial licences</returns>
        [OperationContract]
        int GetTrialQuantity(string oemID);

        /// <summary>
        /// Set number of trial licences
        /// </summary>        
        /// <param name="oemID">OEM</param>
        /// <param name="quantity">number of trial licences</param>
        [OperationContract]
        void SetTrialQuantity(string oemID, int quantity);

        /// <summary>
        /// Deletes the reactivation start date
        /// </summary>        
        /// <param name="oemID">OEM</param>
        [OperationContract]
        string DeleteReactivationStartDate(string oemID);

        /// <summary>
        /// Sets the start date for manual or reactivation.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="manualActivationStartDate">start date</param>
        /// <param name="startDateType">type of start date to be kept: manual or reactivation</param>
        /// <returns>error message</returns>
        [OperationContract]
        string AddStartDate(string oemID, string manualActivationStartDate, StartDateType startDateType);

        /// <summary>
        /// Check if manual activation is in progress.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <returns>true if started, false otherwise</returns>
        [OperationContract]
        bool IsManualActivationStarted(string oemID);

        /// <summary>
        /// Gets the manual activation start date.
        /// </summary>
        /// <param name="oemID">OEM</param>        
        /// <returns>the manual activation start date</returns>
        [OperationContract]
        DateTime GetManualActivationStartDate(string oemID);

        /// <summary>
        /// Gets the reactivation start date.
        /// </summary>
        /// <param name="oemID">OEM</param>        
        /// <returns>the reactivation start date</returns>
        [OperationContract]
        DateTime GetReactivationStartDate(string oemID);

        /// <summary>
        /// Updates the printer's data.
        /// </summary>
        /// <param name="printerData">the printer's data</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null/"Success" if success or the error message</returns>
        [OperationContract]
        string UpdatePrinterData(PrinterProfilesData printerData, string oemID);

        /// <summary>
        /// Updates the active profile printer data. Updates the other necessary values.
        /// </summary>
        /// <param name="printer">printer name</param>
        /// <param name="activeProfile">active profile name</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string UpdateActiveProfilePrinterData(string printer, string activeProfile, string oemID);


        /// <summary>
        /// Updates the printer flags data.
        /// </summary>
        /// <param name="printer">printer name</param>
        /// <param name="allowPrivateProfiles">the allow private profiles flag</param>
        /// <param name="showSelectProfile">the preselect profile flag</param>
        /// <param name="allowHideDialog">the allow hide dialogflag</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string UpdateFlagsPrinterData(string printer, bool allowPrivateProfiles, bool showSelectProfile, bool allowHideDialog, string oemID);

        /// <summary>
        /// Checks the printers consistency
        /// </summary>
        /// <param name="printersList">printers list</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string CheckPrintersConsistencyData(List<string> printersList, string oemID);

        /// <summary>
        /// Deletes printer active profile data
        /// </summary>
        /// <param name="printer">printer name</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string DeletePrinterActiveProfileData(string printer, string oemID, bool? allowPrivateProfiles = null, bool? showSelectProfile = null, bool? allowHideDialog = null);

        /// <summary>
        /// Gets the list of printers with the specified active profile.
        /// </summary>
        /// <param name="activeProfile">Active profile.</param>
        /// <param name="oemID">OEM</param>
        /// <returns>the list of printers that have the specified active profile</returns>
        [OperationContract]
        List<string> GetPrintersForActiveProfile(string activeProfile, string oemID);

        /// <summary>
        /// Updates the printers active profile.
        /// </summary>
        /// <param name="printers">the printers list to be updated</param>
        /// <param name="activeProfile">the printers new active profile</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string UpdatePrintersActiveProfile(List<string> printers, string activeProfile, string oemID);

        /// <summary>
        /// Gets the public profiles information for printer.
        /// The client profiles data that are not compiled are ignored
        /// </summary>
        /// <param name="printer">printer name</param>
        /// <param name="oemID">OEM</param>
        /// <returns>the public profiles information for printer from data base</returns>
        [OperationContract]
        Collection<PrinterInfo> GetPrinterPublicProfilesInfo(string printer, string oemID);

        /// <summary>
        /// Save the public profiles information for printer.
        /// </summary>
        /// <param name="printer">printer name</param>
        /// <param name="profiles">the public profiles information</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string SavePrinterPublicProfilesInfo(string printer, Collection<PrinterInfo> profiles, string oemID);

        /// <summary>
        /// Sets the printer public profiles visibility.
        /// The difference between this methods and the general used to update the printer settings is that
        /// this method also updates the active profile constraints.
        /// </summary>
        /// <param name="printer">printer name</param>
        /// <param name="publicProfile">name of public profile for which visiblity is changed</param>
        /// <param name="visible">the visibility (if the profile is visible or not)</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if success or the error message</returns>
        [OperationContract]
        string SetPrinterPublicProfileVisibility(string printer, string publicProfile, bool visible, string oemID);

        /// <summary>
        /// Gets Default Preset by TypeID
        /// </summary>
        /// <param name="typeGuid">type Guid</param>
        /// <param name="oemID">OEM</param>
        /// <returns>the preset</returns>
        [OperationContract]
        Preset GetDefaultPresetByTypeGuid(Guid typeGuid, string oemID);

        /// <summary>
        /// Check if there is a public parent in the tree of child
        /// The method return true if parent is public
        /// </summary>
        /// <param name="childId">the child node</param>
        /// <param name="oemID">OEM</param>
        /// <returns>if is a public parent or not</returns>
        [OperationContract]
        bool CheckForPublicParent(Guid childId, string oemID);

        /// <summary>
        /// Get the child node from a component type parent
        /// Usable for one node children from combobox component type
        /// </summary>
        /// <param name="parentId">the root parent ID</param>
        /// <param name="childComponentId">the child node component ID</param>
        /// <param name="oemID">OEM</param>
        /// <returns>the collection of presets from component</returns>
        [OperationContract]
        Collection<Preset> GetChildByComponent(Guid parentId, Guid childComponentId, string oemID);

        /// <summary>
        /// Gets the custom profiles by component.
        /// </summary>
        /// <param name="request">Presets request data</param>
        /// <param name="oemID">OEM</param>
        /// <param name="considerVendorDefinedPresets">considerVendorDefinedPresets</param>
        /// <param name="printer">Printer's name</param>
        /// <param name="isVendorMode">isVendorMode</param>
        /// <returns>collection of presets</returns>
        [OperationContract]
        Collection<CustomPreset> GetCustomProfilesByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode);

        /// <summary>
        /// Inserts a new job into monitoring history. 
        /// </summary>
        /// <param name="printerID">the printer ID</param>
        /// <param name="printerName">the printer name</param>
        /// <param name="oemID">OEM</param>
        /// <param name="user">the user</param>
        /// <param name="domain">the domain</param>
        /// <param name="computer">the computer</param>
        /// <param name="docName">the document name</param>
        /// <param name="job">the printing job</param>
        /// <returns>last inserted job index</returns>
        [OperationContract]
        KeyValuePair<long, bool> StartJob(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job);

        /// <summary>
        /// Updates a pending job in monitoring history. 
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <param name="jobIndex">the job index</param>
        /// <param name="pdfPath">the pdf path and file name</param>
        /// <returns>null or error</returns>
        [OperationContract]
        string FinishJob(long jobIndex, string pdfPath, string oemID);

        /// <summary>
        /// Updates job error info. 
        /// </summary>
        /// <param name="jobIndex">the job index</param>
        /// <param name="oemID">OEM</param>
        /// <param name="extraInfo">the extra info</param>
        /// <param name="errorNumber">the error number</param>
        /// <returns>error result</returns>
        [OperationContract]
        string UpdateJobErrorInfo(long jobIndex, string extraInfo, string errorNumber, string oemID);

        /// <summary>
        /// Updates job status info.
        /// </summary>
        /// <param name="jobIndex">the job index</param>
        /// <param name="oemID">OEM</param>
        /// <param name="status">the status</param>
        /// <param name="extraInfo">the extra info</param>
        /// <returns>error result</returns>
        [OperationContract]
        string UpdateJobStatusInfo(long jobIndex, int status, string extraInfo, string oemID);

        /// <summary>
        /// Updates job page info.
        /// </summary>
        /// <param name="jobIndex">the job index</param>
        /// <param name="oemID">OEM</param>
        /// <param name="page">the page</param>
        /// <returns>error result</returns>
        [OperationContract]
        string UpdateJobPageInfo(long jobIndex, int page, string oemID);

        /// <summary>
        /// Updates job file info.
        /// </summary> 
        /// <param name="jobIndex">the job index</param>
        /// <param name="oemID">OEM</param>
        /// <param name="pdfPath">the pdf path</param>
        /// <param name="profileName">the profile name</param>
        /// <param name="location">the location</param>
        /// <returns>error result</returns>
        [OperationContract]
        string UpdateJobFileInfo(long jobIndex, string pdfPath, string profileName, int location, string oemID);

        /// <summary>
        /// Gets the monitoring data.
        /// </summary>
        /// <param name="selectedPrintersIDs">the printer data</param>
        /// <param name="start">the start time</param>
        /// <param name="stop">the stop time</param>
        /// <param name="selectedStatus">the selected status</param>        
        /// <param name="entryIndexes">indexes of entries</param>         
        /// <param name="searchText">filter the monitor data based on this test in specified columns</param>  
        /// <param name="archived">flag to indicate whether archive data should be requested</param>  
        /// <param name="realTimeMonitoring">real time monitoring active true/false</param>
        /// <param name="oemID">OEM</param>
        /// <returns>the monitoring data</returns>
        [OperationContract]
        Collection<MonitoringData> GetMonitoringData(List<string> selectedPrintersIDs,
                                                   long start,
                                                   long stop,
                                                   List<int> selectedStatus,
                                                   List<int> entryIndexes,
                                                   string searchText,
                                                   bool archived,
                                                   bool realTimeMonitoring,
                                                   string oemID);

        /// <summary>
        /// Gets the monitoring data count.
        /// </summary>
        /// <param name="selectedPrintersIDs">the selected printers IDs</param>
        /// <param name="start">the start</param>
        /// <param name="stop">the stop</param>
        /// <param name="selectedStatus">the selected status</param>
        /// <param name="archived">flag to indicate whether archive data should be requested</param>         
        /// <param name="oemID">OEM</param>
        /// <returns>the monitor data count</returns>
        [OperationContract]
        int GetNewMonitoringDataCount(List<string> selectedPrintersIDs,
                                    long start,
                                    long stop,
                                    List<int> selectedStatus,
                                    bool archived,
                                    string oemID);

        /// <summary>
        /// Gets the printer monitor enabling.
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <returns>enabled/disabled</returns>
        [OperationContract]
        bool GetPrinterMonitorEnabling(string oemID);

        /// <summary>
        /// Sets the printer monitor enabling.
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <param name="enableMonitor">if true then enabled, else disabled</param>
        /// <returns>result messsage</returns>
        [OperationContract]
        string SetPrinterMonitorEnabling(string oemID, bool enableMonitor);

        /// <summary>
        /// Deletes the selected monitor data.
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <param name="selectedEntries">the selected entries</param>
        /// <returns>result message</returns>
        [OperationContract]
        string DeleteSelectedMonitorData(List<MonitoringData> selectedEntries, string oemID);

        /// <summary>
        /// Deletes all monitor data.
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <returns>result message</returns>
        [OperationContract]
        string DeleteAllMonitorData(string oemID);

        /// <summary>
        /// Deletes monitor data by filter.
        /// </summary>
        /// <param name="selectedPrintersIDs">the selected printers</param>
        /// <param name="start">the first job id</param>
        /// <param name="stop">the last job id</param>
        /// <param name="selectedStatus">the selected status</param>
        /// <param name="oemID">the OEM Id</param>
        /// <returns>result message</returns>
        [OperationContract]
        string DeleteByFilterMonitoringData(List<string> selectedPrintersIDs,
                                                        long start,
                                                        long stop,
                                                        List<int> selectedStatus,
                                                        string searchText,
                                                        string oemID);

        /// <summary>
        /// Archives the selected monitor data.
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <param name="selectedEntries">the selected entries</param>
        /// <returns>result message</returns>
        [OperationContract]
        string ArchiveSelectedMonitorData(List<MonitoringData> selectedEntries, string oemID);

        /// <summary>
        /// Archives all monitor data.
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <returns>result message</returns>
        [OperationContract]
        string ArchiveAllMonitorData(string oemID);

        /// <summary>
        /// Archives the by filter monitoring data.
        /// </summary>
        /// <param name="selectedPrintersIDs">the selected printers</param>
        /// <param name="start">the first job id</param>
        /// <param name="stop">the last job id</param>
        /// <param name="selectedStatus">the selected status</param>
        /// <param name="oemID">OEM</param>
        /// <returns>result message</returns>
        [OperationContract]
        string ArchiveByFilterMonitoringData(List<string> selectedPrintersIDs,
                                                        long start,
                                                        long stop,
                                                        List<int> selectedStatus,
                                                        string searchText,
                                                        string oemID);

        /// <summary>
        /// Deletes the oversized monitoring data.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <returns>result message</returns>
        [OperationContract]
        string DeleteOversizedMonitoringData(string oemID);

        /// <summary>
        /// Gets the first monitoring data startime.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <returns>start date</returns>
        [OperationContract]
        long GetFirstMonitoringDataStartime(string oemID);

        /// <summary>
        /// Determines whether the specified printer has monitoring data.
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="printer">printer name</param>
        /// <returns>true or false</returns>
        [OperationContract]
        bool PrinterHasMonitoringData(string oemID, string printer);
      
        /// <summary>
        /// Gets all public profiles custom path.
        /// </summary>        
        /// <param name="dbPath">db path</param>
        /// <returns>collection of profiles</returns>
        [OperationContract]
        Collection<Preset> GetAllPublicProfilesCustomPath(string dbPath);

        /// <summary>
        /// Update the project link presets with new compiled preset
        /// </summary>
        /// <param name="modifiedPresets">The modified presets (key:original preset guid, value:new preset guid)</param>
        /// <param name="oemID">OEM id</param>
        [OperationContract]
        void UpdateLinksModifiedPresets(Dictionary<Guid, Guid> modifiedPresets, string oemID);

        /// <summary>
        /// Get the old monitoring printers
        /// </summary>
        /// <returns>The monitoring printers with oem ids deleted from printers table</returns>
        [OperationContract]
        List<KeyValuePair<string, string>> GetOldMonitoringPrinters(string oemID);

        /// <summary>
        /// Adds monitor history data.
        /// </summary>
        /// <param name="oemID">the OEM Id</param>
        /// <param name="enableMonitor">the enable monitor flag</param>
        [OperationContract]
        void AddMonitoringHistory(string oemID, bool enableMonitor);

        /// <summary>
        /// Deletes the monitor history.
        /// </summary>
        /// <param name="oemID">the OEM Id.</param>
        /// <returns>result</returns>
        [OperationContract]
        string DeleteMonitorHistoryData(string oemID);

        /// <summary>
        /// Gets the monitoring history data.
        /// </summary>
        /// <param name="oemID">the OEM Id.</param>
        /// <returns>the monitoring history data</returns>
        [OperationContract]
        Collection<MonitoringHistoryData> GetMonitoringHistoryData(string oemID);

        /// <summary>
        /// Inserts a new job into monitoring history. 
        /// </summary>
        /// <param name="printerID">the printer ID</param>
        /// <param name="printerName">the printer name</param>
        /// <param name="oemID">OEM</param>
        /// <param name="user">the user</param>
        /// <param name="domain">the domain</param>
        /// <param name="computer">the computer</param>
        /// <param name="startTime">the start time</param>
        /// <param name="status">the status</param>
        /// <param name="job">the printing job</param>
        /// <param name="docName">the doc name</param>
        /// <param name="path">the flie path</param>
        /// <param name="profileName">the profile name</param>
        /// <param name="stopTime">the stop time</param>
        /// <returns>last inserted job index</returns>
        [OperationContract]
        long StartCustomJob(string printerID, string printerName, string oemID, string user, string domain, string computer,
            DateTime startTime, int status, int job, string docName, string path, string profileName, DateTime stopTime);

        /// <summary>
        /// Finishes a custom job if the job had status pending.
        /// </summary>
        /// <param name="jobIndex">the job index</param>
        /// <param name="stopTime">the stop time.</param>
        /// <param name="oemID">OEM</param>
        /// <returns>error result</returns>
        [OperationContract]
        string FinishCustomJob(long jobIndex, DateTime stopTime, string oemID);

        /// <summary>
        /// Saves the record pages setting.
        /// </summary>
        /// <param name="oemID">the OEM ID</param>
        /// <param name="recordPage">the value</param>
        [OperationContract]
        void SaveRecordPagesSetting(string oemID, bool recordPage);

        /// <summary>
        /// Gets the record pages setting.
        /// </summary>
        /// <param name="oemID">the OEM ID</param>
        /// <returns>the record page value.</returns>
        [OperationContract]
        bool GetRecordPagesSetting(string oemID);


        /// <summary>
        /// Inserts a new job into monitoring history. 
        /// </summary>
        /// <param name="printerID">the printer ID</param>
        /// <param name="printerName">the printer name</param>
        /// <param name="oemID">OEM</param>
        /// <param name="user">the user</param>
        /// <param name="domain">the domain</param>
        /// <param name="computer">the computer</param>
        /// <param name="docName">the document name</param>
        /// <param name="job">the printing job</param>
        /// <param name="connection">the connection type</param>
        /// <returns>last inserted job index</returns>
        [OperationContract]
        KeyValuePair<long, bool> StartJobExt(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job, ConnectionType connection);

        /// <summary>
        /// Loads the preset tree.
        /// </summary>
        /// <param name="rootId">tree's root id</param>
        /// <param name="dbPath">DB path</param>
        /// <returns>saved preset tree</returns>
        [OperationContract]
        PresetTreeData LoadPresetTreeCustomPath(Guid rootId, string dbPath);

        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <param name="dbPath">custom db path, can be empty</param>
        /// <returns>all the users</returns>
        [OperationContract]
        Collection<User> GetAllUsers(string dbPath);

        /// <summary>
        /// Reset to factory defaults custom db path.
        /// </summary>
        /// <param name="dbPath">custom db path</param>
        /// <param name="deleteTokens">flag stating if tokens should also be deleted</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string ResetFactoryCustomPath(string dbPath, bool deleteTokens);

        /// <summary>
        /// Gets the specified user.
        /// </summary>
        /// <param name="id">id of the searched user</param>
        /// <param name="dbPath">custom db path</param>
        /// <returns>User</returns>
        [OperationContract]
        User GetUserCustomPath(Guid id, string dbPath);

        /// <summary>
        /// Saves the preset tree.
        /// </summary>
        /// <param name="presetTree">preset tree to be saved</param>
        /// <param name="dbPath">custom db path</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string SavePresetTreeCustomPath(PresetTreeData presetTree, string dbPath);

        /// <summary>
        /// Gets all public profiles custom path.
        /// </summary>        
        /// <param name="dbPath">db path</param>
        /// <returns>collection of profiles</returns>
        [OperationContract]
        Collection<Preset> GetAllPublicPresetsCustomPath(string dbPath);

        /// <summary>
        /// Gets all private profiles custom path.
        /// </summary>        
        /// <param name="dbPath">db path</param>
        /// <returns>collection of profiles</returns>
        [OperationContract]
        Collection<Preset> GetAllPrivatePresetsCustomPath(string dbPath, Guid userId);

        /// <summary>
        /// Saves the complete preset tree.
        /// </summary>
        /// <param name="presetTree">preset tree to be saved</param>
        /// <param name="oemID">OEM</param>
        /// <returns>null if successfully, message if fail</returns>
        [OperationContract]
        string SaveCompletePresetTree(PresetTreeData presetTree, string oemID);
        

        /// <summary>
        /// Gets the last save date for a given preset id given a custom DB path.
        /// For non-compiled presets, this is the last modified date
        /// For compiled presets, this is the SaveDate field.
        /// </summary>
        /// <param name="presetID">the preset id</param>
        /// <param name="dbPath">the custom DB path</param>
        /// <returns>the last save date. Calendar.GetInstance().getTimeInMillis()</returns>
        [OperationContract]
        long GetLastSaveDateCustomPath(Guid presetID, string dbPath);

        /// <summary>
        /// Gets the last save date for a given preset id.
        /// For non-compiled presets, this is the last modified date
        /// For compiled presets, this is the SaveDate field.
        /// </summary>
        /// <param name="presetID">the preset id</param>
        /// <param name="oemID">the oem id</param>
        /// <returns>the last save date. Calendar.GetInstance().getTimeInMillis()</returns>
        [OperationContract]
        long GetLastSaveDate(Guid presetID, string oemID);
 

        /// <summary>
        /// Gets the DB version.
        /// </summary>
        /// <param name="oemID">The OEM id</param>
        /// <returns>The version number</returns>
        [OperationContract]
        string GetDBVersion(string oemID);


        /// <summary>
        /// Gets the Client path for an OEM
        /// </summary>
        /// <param name="oemID">The OEM id</param>
        /// <returns>The client path</returns>
        [OperationContract]
        string GetClientPath(string oemID);

        /// <summary>
        /// Sets the Client path for an OEM
        /// </summary>
        /// <param name="oemID">The OEM id</param>
        /// <param name="clientPath">The client path</param>
        [OperationContract]
        void SetClientPath(string oemID, string clientPath);

        /// <summary>
        /// Gets the DB version given a custom DB path.
        /// </summary>
        /// <param name="dbPath">the custom DB path</param>
        /// <returns>The version number</returns>
        [OperationContract]
        string GetDBVersionCustomPath(string dbPath);

        /// <summary>
        /// Saves the proxy settings.
        /// </summary>
        /// <param name="oemID">the oem id</param>
        /// <param name="proxy">the proxy settings</param>
        /// <returns>the server answer</returns>
        [OperationContract]
        string SetProxySettings(string oemID, ProxyData proxy);

        /// <summary>
        /// Gets the proxy data.
        /// </summary>
        /// <param name="oemID">the oem id.</param>
        /// <returns>the proxy data</returns>
        [OperationContract]
        ProxyData GetProxySettings(string oemID);

        /// <summary>
        /// Saves local telemetry data
        /// </summary>
        /// <param name="data">the data to be saved</param>
        [OperationContract]
        void AddTelemetryData(string oemID, List<KeyValuePair<string, DateTime>> data);
        
        /// <summary>
        /// Gets the local telemetry data
        /// </summary>        
        /// <returns>the telemetry data</returns>
        [OperationContract]
        List<KeyValuePair<string, DateTime>> GetTelemetryData(string oemID);

        /// <summary>
        /// Deletes the telemetry data
        /// </summary>        
        [OperationContract]
        void DeleteTelemetryData(string oemID, List<KeyValuePair<string, DateTime>> data);

        /// <summary>
        /// Gets the installation of the product that was used for local machine licensng.
        /// </summary>
        /// <returns>the guid of the installation and the date of the last usage time</returns>
        [OperationContract]
        KeyValuePair<string, string>? GetLocalMachineTelemetrySettings(string oemID, string sendTelemetry, string lastInstallSendTelemetry, string productName);

        /// <summary>
        /// Gets the general settings values
        /// </summary>
        /// <param name="oemID">OEM</param>
        [OperationContract]
        GeneralSettings GetGeneralSettings(string oemID);

        /// <summary>
        /// Saves the genereal settings values in the DB
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="generalSettings">general settings object</param>
        [OperationContract]
        void SetGeneralSettings(string oemID, GeneralSettings generalSettings);
        
        /// <summary>
        /// Set presets tokens
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="presetGuid">the preset guid</param>
        /// <param name="accessToken">the access token</param>
        /// <param name="refreshToken">the refresh token</param>
        [OperationContract]
        void SetPresetTokens(string oemID, Guid presetGuid, string accessToken, string refreshToken);
        
        /// <summary>
        /// Get presets tokens
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="presetGuid">the preset guid</param>
        [OperationContract]
        KeyValuePair<string, string>? GetPresetTokens(string oemID, Guid presetGuid);
        
        /// <summary>
        /// Get all tokens
        /// </summary>
        /// <param name="dbPath">custom db path</param>
        [OperationContract]
        Collection<TokenData> GetAllTokensCustomPath(string dbPath);

        /// <summary>
        /// Save presets tokens
        /// </summary>
        /// <param name="oemID">OEM</param>
        /// <param name="tokens">the tokens</param>
        [OperationContract]
        void SaveTokens(string oemID, List<TokenData> tokens);


        /// <summary>
        /// Sets the http setting.
        /// </summary>
        /// <param name="oemID">the oem id</param>
        /// <param name="useHttpConnection">the value</param>
        [OperationContract]
        void SetUseHttpSetting(string oemID, bool useHttpConnection);

        /// <summary>
        /// Gets the http setting.
        /// </summary>
        /// <param name="oemID">the oem id</param>
        /// <returns>the record http value.</returns>
        [OperationContract]
        bool GetUseHttpSetting(string oemID);

       
    }
}
