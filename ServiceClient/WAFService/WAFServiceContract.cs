/*
 * Declares the WAF service's operations as a WCF service contract. A client endpoint in the
 * application configuration refers to it by its ConfigurationName "WAFService.WAFServiceContract".
 * ServiceContract sets no Name or Namespace, so WCF uses the interface name and its default
 * namespace, and each SOAP action is built from those and the method name; renaming the interface
 * or a method changes the action. Each request carries one element per parameter, named after it,
 * and the data types come from the ServiceClient.WAFService data contracts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace ServiceClient.WAFService
{
    /// <summary>
    /// The client side of the WAF service's contract (WAFServiceNamespace.WAFServiceContract):
    /// same contract name, namespace, operations and parameter names, so the same SOAP actions and
    /// messages; lists travel as Collection&lt;T&gt;. Operations that no client calls are left out.
    /// </summary>
    [ServiceContract(ConfigurationName = "WAFService.WAFServiceContract")]
    public interface WAFServiceContract
    {
        /// <summary>
        /// Operation names must be unique in a WCF contract, so an overload needs its own Name on
        /// OperationContract. Most operations take oemID, and its spelling and case are part of the
        /// message.
        /// </summary>
        [OperationContract]
        bool CheckAdminPassword(string password, string oemID);

        [OperationContract]
        string SetAdminPassword(PasswordPair passwords, string oemID);

        [OperationContract]
        string GetAdminPassword(string oemID);

        [OperationContract]
        string ResetFactory(string oemID, bool deleteTokens);

        /// <summary>
        /// This operation returns nothing, but IsOneWay is not set, so it is still request-reply:
        /// the call waits for the empty reply, and a service fault surfaces here as an exception.
        /// </summary>
        [OperationContract]
        void ExecuteSpecialOp(SpecialOpInput input);

        [OperationContract]
        Collection<string> GetPresetsUsedByOtherUsers(User user, string oemID);

        [OperationContract]
        string ResetDefaults(User user, Collection<string> usedPresetsList, string oemID);

        [OperationContract]
        string AddUser(User user, string oemID);

        [OperationContract]
        User GetUser(Guid id, string oemID);

        [OperationContract]
        string RemoveUser(Guid id, string oemID);

        [OperationContract]
        string AddPreset(Preset preset, string oemID);

        [OperationContract]
        string UpdatePreset(Preset preset, string oemID);

        [OperationContract]
        Preset GetPreset(Guid id, string oemID);

        /// <summary>
        /// The parameter names are the request's element names, so RemovePreset's Link and
        /// RemovePresetNoReplacement's Guid both keep the name pair.
        /// </summary>
        [OperationContract]
        string RemovePreset(Link pair, string oemID);

        [OperationContract]
        string RemovePresetNoReplacement(Guid pair, string oemID);

        [OperationContract]
        bool CheckDefaultPreset(Guid componentId, string oemID);

        /// <summary>
        /// The path's Guids are sent in list order.
        /// </summary>
        [OperationContract]
        Preset GetContextualPreset(GuidPath path, string oemID);

        /// <summary>
        /// These five parameters, in this order, also open GetCustomProfilesByComponent and
        /// GetAllPrintingData.
        /// </summary>
        [OperationContract]
        Collection<Preset> GetPresetsByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode);

        [OperationContract]
        string SavePresetTree(PresetTreeData presetTree, string oemID);

        [OperationContract]
        PresetTreeData LoadPresetTree(Guid rootId, string oemID);

        [OperationContract]
        string CompilePreset(Guid id, string oemID);

        [OperationContract]
        Collection<Preset> GetAllChildren(Guid parentId, string oemID);

        [OperationContract]
        Collection<Preset> GetAllProfiles(string oemID, bool onlyPublic);

        [OperationContract]
        PrinterProfilesData GetPrinterData(string printer, string oemID);

        [OperationContract]
        string AddPresetLink(Link link, string oemID);

        [OperationContract]
        string RemovePresetLinksByContext(Guid contextId, string oemID);

        [OperationContract]
        Collection<Link> GetPresetLinksByChild(Guid childId, string oemID);

        /// <summary>
        /// This operation and GetGUIArchiveCRC32 take no oemID, unlike the OEM, form and resolution
        /// operations beside them.
        /// </summary>
        [OperationContract]
        Blob GetGuiArchive();

        [OperationContract]
        Blob GetOEMArchive(string oemID);

        /// <summary>
        /// Forms and resolutions take printerGUID in upper case while GetAllCRC32Data takes
        /// printerGuid. XML names are case-sensitive, so each spelling stays as it is.
        /// </summary>
        [OperationContract]
        Blob GetPrinterForms(string oemID, string printerGUID);

        [OperationContract]
        Blob GetPrinterResolutions(string oemID, string printerGUID);

        /// <summary>
        /// The whole array goes in the request as base64, so its size is subject to the binding's
        /// message quotas.
        /// </summary>
        [OperationContract]
        uint ComputeCRC32(byte[] array);

        [OperationContract]
        uint GetOEMArchiveCRC32(string oemID);

        [OperationContract]
        uint GetPrinterFormsCRC32(string oemID, string printerGUID);

        [OperationContract]
        uint GetPrinterResolutionsCRC32(string oemID, string printerGUID);

        [OperationContract]
        uint GetGUIArchiveCRC32();

        /// <summary>
        /// The result has one field each for the GUI archive, OEM archive, printer forms and
        /// printer resolutions checksums, plus DBHash and ClientPath, the same items that the
        /// single operations around it request one at a time.
        /// </summary>
        [OperationContract]
        CRC32Data GetAllCRC32Data(string oemID, string printerGuid);

        /// <summary>
        /// This call takes the parameters of GetPresetsByComponent plus typeGuid and the two
        /// telemetry strings that GetLocalMachineTelemetrySettings also takes, and returns
        /// everything in one AllPrintingData.
        /// </summary>
        [OperationContract]
        AllPrintingData GetAllPrintingData(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode, Guid typeGuid, string sendTelemetry, string lastInstallSendTelemetry);

        [OperationContract]
        string GetDBHash(string oemID);

        [OperationContract]
        string AddDefaultLicenseData(string oemID);

        [OperationContract]
        int TryAddTrialData(string oemID, string productName);

        /// <summary>
        /// The nullable result gives a third answer besides true and false, so callers handle null.
        /// </summary>
        [OperationContract]
        bool? IsTrialExpired(string oemID);

        [OperationContract]
        bool IsTrialDataAdded(string oemID);

        /// <summary>
        /// ownerType travels by enum name; checkUsedLicenses and productName are sent as given.
        /// </summary>
        [OperationContract]
        Licences GetLicencesData(string oemID, OwnerType ownerType, string productName, bool checkUsedLicenses);

        [OperationContract]
        string SaveLicencesData(string oemID, Licences licences, OwnerType ownerType);

        [OperationContract]
        int SetLicenceChange(string oemID, OwnerType ownerType, Collection<LicenceData> owners, int allowedChanges);

        [OperationContract]
        string ResetLicenceChange(string oemID);

        [OperationContract]
        bool IsUnlicensingAllowed(string oemID, OwnerType ownerType, int allowedChanges);

        /// <summary>
        /// The spelling Concurent is part of the operation names and the action, so it stays.
        /// seconds is a double, while licencesCount is an int.
        /// </summary>
        [OperationContract]
        bool SaveConcurentLicense(string oemID, OwnerType ownerType, string ownerName, int licencesCount, double seconds);

        [OperationContract]
        bool SaveConcurentLicenseList(string oemID, OwnerType ownerType, Collection<LicenceData> owners, int licencesCount, double seconds);

        [OperationContract]
        string UpdateLicencesData(string oemID, LicenceData licenceData, OwnerType ownerType);

        [OperationContract]
        void StopConcurentLicences(string oemID, OwnerType ownerType, Collection<LicenceData> owners);

        [OperationContract]
        void UpdateTimeslots(string oemID, OwnerType ownerType, Collection<LicenceData> owners);

        [OperationContract]
        Collection<ConcurentLicense> GetConcurentLicencesData(string oemID, OwnerType ownerType);

        [OperationContract]
        bool IsConcurentLicense(string oemID, OwnerType ownerType, string ownerName);

        [OperationContract]
        string RemoveLicensingDataCustomPath(string dbPath);

        [OperationContract]
        bool SetUnblockingEndDate(string oemID, string unblockingTime);

        /// <summary>
        /// This returns a plain DateTime with no null, unlike the nullable start dates in Licences.
        /// </summary>
        [OperationContract]
        DateTime GetExpirationDate(string oemID);

        [OperationContract]
        int GetTrialQuantity(string oemID);

        [OperationContract]
        void SetTrialQuantity(string oemID, int quantity);

        [OperationContract]
        string DeleteReactivationStartDate(string oemID);

        [OperationContract]
        string AddStartDate(string oemID, string manualActivationStartDate, StartDateType startDateType);

        [OperationContract]
        bool IsManualActivationStarted(string oemID);

        [OperationContract]
        DateTime GetManualActivationStartDate(string oemID);

        [OperationContract]
        DateTime GetReactivationStartDate(string oemID);

        [OperationContract]
        string UpdatePrinterData(PrinterProfilesData printerData, string oemID);

        [OperationContract]
        string UpdateActiveProfilePrinterData(string printer, string activeProfile, string oemID);

        [OperationContract]
        string UpdateFlagsPrinterData(string printer, bool allowPrivateProfiles, bool showSelectProfile, bool allowHideDialog, string oemID);

        [OperationContract]
        string CheckPrintersConsistencyData(Collection<string> printersList, string oemID);

        /// <summary>
        /// The three flags are nullable here but plain bool in UpdateFlagsPrinterData, so null can
        /// be sent for a flag that is not being set.
        /// </summary>
        [OperationContract]
        string DeletePrinterActiveProfileData(string printer, string oemID, bool? allowPrivateProfiles, bool? showSelectProfile, bool? allowHideDialog);

        [OperationContract]
        Collection<string> GetPrintersForActiveProfile(string activeProfile, string oemID);

        [OperationContract]
        string UpdatePrintersActiveProfile(Collection<string> printers, string activeProfile, string oemID);

        [OperationContract]
        Collection<PrinterInfo> GetPrinterPublicProfilesInfo(string printer, string oemID);

        [OperationContract]
        string SavePrinterPublicProfilesInfo(string printer, Collection<PrinterInfo> profiles, string oemID);

        [OperationContract]
        string SetPrinterPublicProfileVisibility(string printer, string publicProfile, bool visible, string oemID);

        [OperationContract]
        Preset GetDefaultPresetByTypeGuid(Guid typeGuid, string oemID);

        [OperationContract]
        bool CheckForPublicParent(Guid childId, string oemID);

        [OperationContract]
        Collection<Preset> GetChildByComponent(Guid parentId, Guid childComponentId, string oemID);

        [OperationContract]
        Collection<CustomPreset> GetCustomProfilesByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode);

        /// <summary>
        /// The result's Key is a long, the type of the jobIndex taken by FinishJob and the
        /// UpdateJob operations. KeyValuePair serializes with Key and Value members.
        /// </summary>
        [OperationContract]
        KeyValuePair<long, bool> StartJob(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job);

        [OperationContract]
        string FinishJob(long jobIndex, string pdfPath, string oemID);

        [OperationContract]
        string UpdateJobErrorInfo(long jobIndex, string extraInfo, string errorNumber, string oemID);

        [OperationContract]
        string UpdateJobStatusInfo(long jobIndex, int status, string extraInfo, string oemID);

        [OperationContract]
        string UpdateJobPageInfo(long jobIndex, int page, string oemID);

        [OperationContract]
        string UpdateJobFileInfo(long jobIndex, string pdfPath, string profileName, int location, string oemID);

        /// <summary>
        /// start and stop are long, as are MonitoringData.Start and Stop. Statuses and entry
        /// indexes go as int lists, and an empty collection is sent differently from null.
        /// </summary>
        [OperationContract]
        Collection<MonitoringData> GetMonitoringData(Collection<string> selectedPrintersIDs, long start, long stop, Collection<int> selectedStatus, Collection<int> entryIndexes, string searchText, bool archived, bool realTimeMonitoring, string oemID);

        [OperationContract]
        int GetNewMonitoringDataCount(Collection<string> selectedPrintersIDs, long start, long stop, Collection<int> selectedStatus, bool archived, string oemID);

        [OperationContract]
        bool GetPrinterMonitorEnabling(string oemID);

        [OperationContract]
        string SetPrinterMonitorEnabling(string oemID, bool enableMonitor);

        [OperationContract]
        string DeleteSelectedMonitorData(Collection<MonitoringData> selectedEntries, string oemID);

        [OperationContract]
        string DeleteAllMonitorData(string oemID);

        [OperationContract]
        string DeleteByFilterMonitoringData(Collection<string> selectedPrintersIDs, long start, long stop, Collection<int> selectedStatus, string searchText, string oemID);

        [OperationContract]
        string ArchiveSelectedMonitorData(Collection<MonitoringData> selectedEntries, string oemID);

        [OperationContract]
        string ArchiveAllMonitorData(string oemID);

        [OperationContract]
        string ArchiveByFilterMonitoringData(Collection<string> selectedPrintersIDs, long start, long stop, Collection<int> selectedStatus, string searchText, string oemID);

        [OperationContract]
        string DeleteOversizedMonitoringData(string oemID);

        [OperationContract]
        long GetFirstMonitoringDataStartime(string oemID);

        [OperationContract]
        bool PrinterHasMonitoringData(string oemID, string printer);

        /// <summary>
        /// These CustomPath operations take dbPath in place of oemID, as do GetAllUsers and the
        /// other operations named CustomPath below.
        /// </summary>
        [OperationContract]
        Collection<Preset> GetAllPublicProfilesCustomPath(string dbPath);

        /// <summary>
        /// The dictionary serializes as a list of key and value pairs, so insertion order is not
        /// part of the call's meaning.
        /// </summary>
        [OperationContract]
        void UpdateLinksModifiedPresets(Dictionary<Guid, Guid> modifiedPresets, string oemID);

        [OperationContract]
        Collection<KeyValuePair<string, string>> GetOldMonitoringPrinters(string oemID);

        [OperationContract]
        void AddMonitoringHistory(string oemID, bool enableMonitor);

        [OperationContract]
        string DeleteMonitorHistoryData(string oemID);

        [OperationContract]
        Collection<MonitoringHistoryData> GetMonitoringHistoryData(string oemID);

        /// <summary>
        /// Unlike StartJob, this returns a plain long and takes DateTime start and stop times, not
        /// the long times used by MonitoringData.
        /// </summary>
        [OperationContract]
        long StartCustomJob(string printerID, string printerName, string oemID, string user, string domain, string computer, DateTime startTime, int status, int job, string docName, string path, string profileName, DateTime stopTime);

        [OperationContract]
        string FinishCustomJob(long jobIndex, DateTime stopTime, string oemID);

        [OperationContract]
        void SaveRecordPagesSetting(string oemID, bool recordPage);

        [OperationContract]
        bool GetRecordPagesSetting(string oemID);

        /// <summary>
        /// This takes the same parameters as StartJob plus a ConnectionType, and returns the same
        /// pair.
        /// </summary>
        [OperationContract]
        KeyValuePair<long, bool> StartJobExt(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job, ConnectionType connection);

        [OperationContract]
        PresetTreeData LoadPresetTreeCustomPath(Guid rootId, string dbPath);

        [OperationContract]
        Collection<User> GetAllUsers(string dbPath);

        [OperationContract]
        string ResetFactoryCustomPath(string dbPath, bool deleteTokens);

        [OperationContract]
        User GetUserCustomPath(Guid id, string dbPath);

        [OperationContract]
        string SavePresetTreeCustomPath(PresetTreeData presetTree, string dbPath);

        [OperationContract]
        Collection<Preset> GetAllPublicPresetsCustomPath(string dbPath);

        [OperationContract]
        Collection<Preset> GetAllPrivatePresetsCustomPath(string dbPath, Guid userId);

        [OperationContract]
        string SaveCompletePresetTree(PresetTreeData presetTree, string oemID);

        [OperationContract]
        long GetLastSaveDateCustomPath(Guid presetID, string dbPath);

        [OperationContract]
        long GetLastSaveDate(Guid presetID, string oemID);

        [OperationContract]
        string GetDBVersion(string oemID);

        [OperationContract]
        string GetClientPath(string oemID);

        [OperationContract]
        void SetClientPath(string oemID, string clientPath);

        [OperationContract]
        string GetDBVersionCustomPath(string dbPath);

        [OperationContract]
        string SetProxySettings(string oemID, ProxyData proxy);

        [OperationContract]
        ProxyData GetProxySettings(string oemID);

        /// <summary>
        /// Telemetry moves as string-and-DateTime pairs. Delete takes the same shape that Get
        /// returns.
        /// </summary>
        [OperationContract]
        void AddTelemetryData(string oemID, Collection<KeyValuePair<string, DateTime>> data);

        [OperationContract]
        Collection<KeyValuePair<string, DateTime>> GetTelemetryData(string oemID);

        [OperationContract]
        void DeleteTelemetryData(string oemID, Collection<KeyValuePair<string, DateTime>> data);

        [OperationContract]
        KeyValuePair<string, string>? GetLocalMachineTelemetrySettings(string oemID, string sendTelemetry, string lastInstallSendTelemetry, string productName);

        [OperationContract]
        GeneralSettings GetGeneralSettings(string oemID);

        /// <summary>
        /// This sets one preset's two tokens as separate strings, while SaveTokens sends many at
        /// once as TokenData.
        /// </summary>
        [OperationContract]
        void SetPresetTokens(string oemID, Guid presetGuid, string accessToken, string refreshToken);

        [OperationContract]
        KeyValuePair<string, string>? GetPresetTokens(string oemID, Guid presetGuid);

        [OperationContract]
        Collection<TokenData> GetAllTokensCustomPath(string dbPath);

        /// <summary>
        /// The void result is still awaited, as with every operation here, since none is marked
        /// IsOneWay.
        /// </summary>
        [OperationContract]
        void SaveTokens(string oemID, Collection<TokenData> tokens);
    }
}
