namespace ServiceClient.WAFService {
    using System.Runtime.Serialization;
    using System;


    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]

    
    public class WAFServiceContractClient : System.ServiceModel.ClientBase<WAFServiceContract>, WAFServiceContract {
        
        public WAFServiceContractClient() {
        }
        
        public WAFServiceContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
            Endpoint.Address = LocalService.Complete(Endpoint.Address);
        }
        
        public WAFServiceContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WAFServiceContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WAFServiceContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool CheckAdminPassword(string password, string oemID) {
            return base.Channel.CheckAdminPassword(password, oemID);
        }
        
        public string SetAdminPassword(PasswordPair passwords, string oemID) {
            return base.Channel.SetAdminPassword(passwords, oemID);
        }
        
        public string GetAdminPassword(string oemID) {
            return base.Channel.GetAdminPassword(oemID);
        }
        
        public string ResetFactory(string oemID, bool deleteTokens) {
            return base.Channel.ResetFactory(oemID, deleteTokens);
        }
        
        public void ExecuteSpecialOp(SpecialOpInput input) {
            base.Channel.ExecuteSpecialOp(input);
        }
        
        public System.Collections.ObjectModel.Collection<string> GetPresetsUsedByOtherUsers(User user, string oemID) {
            return base.Channel.GetPresetsUsedByOtherUsers(user, oemID);
        }
        
        public string ResetDefaults(User user, System.Collections.ObjectModel.Collection<string> usedPresetsList, string oemID) {
            return base.Channel.ResetDefaults(user, usedPresetsList, oemID);
        }
        
        public string AddUser(User user, string oemID) {
            return base.Channel.AddUser(user, oemID);
        }
        
        public User GetUser(System.Guid id, string oemID) {
            return base.Channel.GetUser(id, oemID);
        }
        
        public string RemoveUser(System.Guid id, string oemID) {
            return base.Channel.RemoveUser(id, oemID);
        }
        
        public string AddPreset(Preset preset, string oemID) {
            return base.Channel.AddPreset(preset, oemID);
        }
        
        public string UpdatePreset(Preset preset, string oemID) {
            return base.Channel.UpdatePreset(preset, oemID);
        }
        
        public Preset GetPreset(System.Guid id, string oemID) {
            return base.Channel.GetPreset(id, oemID);
        }
        
        public string RemovePreset(Link pair, string oemID) {
            return base.Channel.RemovePreset(pair, oemID);
        }
        
        public string RemovePresetNoReplacement(System.Guid pair, string oemID) {
            return base.Channel.RemovePresetNoReplacement(pair, oemID);
        }
        
        public bool CheckDefaultPreset(System.Guid componentId, string oemID) {
            return base.Channel.CheckDefaultPreset(componentId, oemID);
        }
        
        public Preset GetContextualPreset(GuidPath path, string oemID) {
            return base.Channel.GetContextualPreset(path, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<Preset> GetPresetsByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode) {
            return base.Channel.GetPresetsByComponent(request, oemID, considerVendorDefinedPresets, printer, isVendorMode);
        }
        
        public string SavePresetTree(PresetTreeData presetTree, string oemID) {
            return base.Channel.SavePresetTree(presetTree, oemID);
        }
        
        public PresetTreeData LoadPresetTree(System.Guid rootId, string oemID) {
            return base.Channel.LoadPresetTree(rootId, oemID);
        }
        
        public string CompilePreset(System.Guid id, string oemID) {
            return base.Channel.CompilePreset(id, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<Preset> GetAllChildren(System.Guid parentId, string oemID) {
            return base.Channel.GetAllChildren(parentId, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<Preset> GetAllProfiles(string oemID, bool onlyPublic) {
            return base.Channel.GetAllProfiles(oemID, onlyPublic);
        }
        
        public PrinterProfilesData GetPrinterData(string printer, string oemID) {
            return base.Channel.GetPrinterData(printer, oemID);
        }
        
        public string AddPresetLink(Link link, string oemID) {
            return base.Channel.AddPresetLink(link, oemID);
        }
        
        public string RemovePresetLinksByContext(System.Guid contextId, string oemID) {
            return base.Channel.RemovePresetLinksByContext(contextId, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<Link> GetPresetLinksByChild(System.Guid childId, string oemID) {
            return base.Channel.GetPresetLinksByChild(childId, oemID);
        }
        
        public Blob GetGuiArchive() {
            return base.Channel.GetGuiArchive();
        }
        
        public Blob GetOEMArchive(string oemID) {
            return base.Channel.GetOEMArchive(oemID);
        }
        
        public Blob GetPrinterForms(string oemID, string printerGUID) {
            return base.Channel.GetPrinterForms(oemID, printerGUID);
        }
        
        public Blob GetPrinterResolutions(string oemID, string printerGUID) {
            return base.Channel.GetPrinterResolutions(oemID, printerGUID);
        }
        
        public uint ComputeCRC32(byte[] array) {
            return base.Channel.ComputeCRC32(array);
        }
        
        public uint GetOEMArchiveCRC32(string oemID) {
            return base.Channel.GetOEMArchiveCRC32(oemID);
        }
        
        public uint GetPrinterFormsCRC32(string oemID, string printerGUID) {
            return base.Channel.GetPrinterFormsCRC32(oemID, printerGUID);
        }
        
        public uint GetPrinterResolutionsCRC32(string oemID, string printerGUID) {
            return base.Channel.GetPrinterResolutionsCRC32(oemID, printerGUID);
        }
        
        public uint GetGUIArchiveCRC32() {
            return base.Channel.GetGUIArchiveCRC32();
        }
        
        public CRC32Data GetAllCRC32Data(string oemID, string printerGuid) {
            return base.Channel.GetAllCRC32Data(oemID, printerGuid);
        }
        
        public AllPrintingData GetAllPrintingData(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode, System.Guid typeGuid, string sendTelemetry, string lastInstallSendTelemetry) {
            return base.Channel.GetAllPrintingData(request, oemID, considerVendorDefinedPresets, printer, isVendorMode, typeGuid, sendTelemetry, lastInstallSendTelemetry);
        }
        
        public string GetDBHash(string oemID) {
            return base.Channel.GetDBHash(oemID);
        }
        
        public string AddDefaultLicenseData(string oemID) {
            return base.Channel.AddDefaultLicenseData(oemID);
        }
        
        public int TryAddTrialData(string oemID, string productName) {
            return base.Channel.TryAddTrialData(oemID, productName);
        }
        
        public System.Nullable<bool> IsTrialExpired(string oemID) {
            return base.Channel.IsTrialExpired(oemID);
        }
        
        public bool IsTrialDataAdded(string oemID) {
            return base.Channel.IsTrialDataAdded(oemID);
        }
        
        public Licences GetLicencesData(string oemID, OwnerType ownerType, string productName, bool checkUsedLicenses) {
            return base.Channel.GetLicencesData(oemID, ownerType, productName, checkUsedLicenses);
        }
        
        public string SaveLicencesData(string oemID, Licences licences, OwnerType ownerType) {
            return base.Channel.SaveLicencesData(oemID, licences, ownerType);
        }
        
        public int SetLicenceChange(string oemID, OwnerType ownerType, System.Collections.ObjectModel.Collection<LicenceData> owners, int allowedChanges) {
            return base.Channel.SetLicenceChange(oemID, ownerType, owners, allowedChanges);
        }
        
        public string ResetLicenceChange(string oemID) {
            return base.Channel.ResetLicenceChange(oemID);
        }
        
        public bool IsUnlicensingAllowed(string oemID, OwnerType ownerType, int allowedChanges) {
            return base.Channel.IsUnlicensingAllowed(oemID, ownerType, allowedChanges);
        }
        
        public bool SaveConcurentLicense(string oemID, OwnerType ownerType, string ownerName, int licencesCount, double seconds) {
            return base.Channel.SaveConcurentLicense(oemID, ownerType, ownerName, licencesCount, seconds);
        }
        
        public bool SaveConcurentLicenseList(string oemID, OwnerType ownerType, System.Collections.ObjectModel.Collection<LicenceData> owners, int licencesCount, double seconds) {
            return base.Channel.SaveConcurentLicenseList(oemID, ownerType, owners, licencesCount, seconds);
        }
        
        public string UpdateLicencesData(string oemID, LicenceData licenceData, OwnerType ownerType) {
            return base.Channel.UpdateLicencesData(oemID, licenceData, ownerType);
        }
        
        public void StopConcurentLicences(string oemID, OwnerType ownerType, System.Collections.ObjectModel.Collection<LicenceData> owners) {
            base.Channel.StopConcurentLicences(oemID, ownerType, owners);
        }
        
        public void UpdateTimeslots(string oemID, OwnerType ownerType, System.Collections.ObjectModel.Collection<LicenceData> owners) {
            base.Channel.UpdateTimeslots(oemID, ownerType, owners);
        }
        
        public System.Collections.ObjectModel.Collection<ConcurentLicense> GetConcurentLicencesData(string oemID, OwnerType ownerType) {
            return base.Channel.GetConcurentLicencesData(oemID, ownerType);
        }
        
        public bool IsConcurentLicense(string oemID, OwnerType ownerType, string ownerName) {
            return base.Channel.IsConcurentLicense(oemID, ownerType, ownerName);
        }
        
        public string RemoveLicensingDataCustomPath(string dbPath) {
            return base.Channel.RemoveLicensingDataCustomPath(dbPath);
        }
        
        public bool SetUnblockingEndDate(string oemID, string unblockingTime) {
            return base.Channel.SetUnblockingEndDate(oemID, unblockingTime);
        }
        
        public System.DateTime GetExpirationDate(string oemID) {
            return base.Channel.GetExpirationDate(oemID);
        }
        
        public string DeleteReactivationStartDate(string oemID) {
            return base.Channel.DeleteReactivationStartDate(oemID);
        }
        
        public string AddStartDate(string oemID, string manualActivationStartDate, StartDateType startDateType) {
            return base.Channel.AddStartDate(oemID, manualActivationStartDate, startDateType);
        }
        
        public bool IsManualActivationStarted(string oemID) {
            return base.Channel.IsManualActivationStarted(oemID);
        }
        
        public System.DateTime GetManualActivationStartDate(string oemID) {
            return base.Channel.GetManualActivationStartDate(oemID);
        }
        
        public System.DateTime GetReactivationStartDate(string oemID) {
            return base.Channel.GetReactivationStartDate(oemID);
        }
        
        public string UpdatePrinterData(PrinterProfilesData printerData, string oemID) {
            return base.Channel.UpdatePrinterData(printerData, oemID);
        }
        
        public string UpdateActiveProfilePrinterData(string printer, string activeProfile, string oemID) {
            return base.Channel.UpdateActiveProfilePrinterData(printer, activeProfile, oemID);
        }
        
        public string UpdateFlagsPrinterData(string printer, bool allowPrivateProfiles, bool showSelectProfile, bool allowHideDialog, string oemID) {
            return base.Channel.UpdateFlagsPrinterData(printer, allowPrivateProfiles, showSelectProfile, allowHideDialog, oemID);
        }
        
        public string CheckPrintersConsistencyData(System.Collections.ObjectModel.Collection<string> printersList, string oemID) {
            return base.Channel.CheckPrintersConsistencyData(printersList, oemID);
        }
        
        public string DeletePrinterActiveProfileData(string printer, string oemID, System.Nullable<bool> allowPrivateProfiles, System.Nullable<bool> showSelectProfile, System.Nullable<bool> allowHideDialog) {
            return base.Channel.DeletePrinterActiveProfileData(printer, oemID, allowPrivateProfiles, showSelectProfile, allowHideDialog);
        }
        
        public System.Collections.ObjectModel.Collection<string> GetPrintersForActiveProfile(string activeProfile, string oemID) {
            return base.Channel.GetPrintersForActiveProfile(activeProfile, oemID);
        }
        
        public string UpdatePrintersActiveProfile(System.Collections.ObjectModel.Collection<string> printers, string activeProfile, string oemID) {
            return base.Channel.UpdatePrintersActiveProfile(printers, activeProfile, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<PrinterInfo> GetPrinterPublicProfilesInfo(string printer, string oemID) {
            return base.Channel.GetPrinterPublicProfilesInfo(printer, oemID);
        }
        
        public string SavePrinterPublicProfilesInfo(string printer, System.Collections.ObjectModel.Collection<PrinterInfo> profiles, string oemID) {
            return base.Channel.SavePrinterPublicProfilesInfo(printer, profiles, oemID);
        }
        
        public string SetPrinterPublicProfileVisibility(string printer, string publicProfile, bool visible, string oemID) {
            return base.Channel.SetPrinterPublicProfileVisibility(printer, publicProfile, visible, oemID);
        }
        
        public Preset GetDefaultPresetByTypeGuid(System.Guid typeGuid, string oemID) {
            return base.Channel.GetDefaultPresetByTypeGuid(typeGuid, oemID);
        }
        
        public bool CheckForPublicParent(System.Guid childId, string oemID) {
            return base.Channel.CheckForPublicParent(childId, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<Preset> GetChildByComponent(System.Guid parentId, System.Guid childComponentId, string oemID) {
            return base.Channel.GetChildByComponent(parentId, childComponentId, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<CustomPreset> GetCustomProfilesByComponent(PresetsByUserRequest request, string oemID, bool considerVendorDefinedPresets, string printer, bool isVendorMode) {
            return base.Channel.GetCustomProfilesByComponent(request, oemID, considerVendorDefinedPresets, printer, isVendorMode);
        }
        
        public System.Collections.Generic.KeyValuePair<long, bool> StartJob(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job) {
            return base.Channel.StartJob(printerID, printerName, oemID, user, domain, computer, docName, job);
        }
        
        public string FinishJob(long jobIndex, string pdfPath, string oemID) {
            return base.Channel.FinishJob(jobIndex, pdfPath, oemID);
        }
        
        public string UpdateJobErrorInfo(long jobIndex, string extraInfo, string errorNumber, string oemID) {
            return base.Channel.UpdateJobErrorInfo(jobIndex, extraInfo, errorNumber, oemID);
        }
        
        public string UpdateJobStatusInfo(long jobIndex, int status, string extraInfo, string oemID) {
            return base.Channel.UpdateJobStatusInfo(jobIndex, status, extraInfo, oemID);
        }
        
        public string UpdateJobPageInfo(long jobIndex, int page, string oemID) {
            return base.Channel.UpdateJobPageInfo(jobIndex, page, oemID);
        }
        
        public string UpdateJobFileInfo(long jobIndex, string pdfPath, string profileName, int location, string oemID) {
            return base.Channel.UpdateJobFileInfo(jobIndex, pdfPath, profileName, location, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<MonitoringData> GetMonitoringData(System.Collections.ObjectModel.Collection<string> selectedPrintersIDs, long start, long stop, System.Collections.ObjectModel.Collection<int> selectedStatus, System.Collections.ObjectModel.Collection<int> entryIndexes, string searchText, bool archived, bool realTimeMonitoring, string oemID) {
            return base.Channel.GetMonitoringData(selectedPrintersIDs, start, stop, selectedStatus, entryIndexes, searchText, archived, realTimeMonitoring, oemID);
        }
        
        public int GetNewMonitoringDataCount(System.Collections.ObjectModel.Collection<string> selectedPrintersIDs, long start, long stop, System.Collections.ObjectModel.Collection<int> selectedStatus, bool archived, string oemID) {
            return base.Channel.GetNewMonitoringDataCount(selectedPrintersIDs, start, stop, selectedStatus, archived, oemID);
        }
        
        public bool GetPrinterMonitorEnabling(string oemID) {
            return base.Channel.GetPrinterMonitorEnabling(oemID);
        }
        
        public string SetPrinterMonitorEnabling(string oemID, bool enableMonitor) {
            return base.Channel.SetPrinterMonitorEnabling(oemID, enableMonitor);
        }
        
        public string DeleteSelectedMonitorData(System.Collections.ObjectModel.Collection<MonitoringData> selectedEntries, string oemID) {
            return base.Channel.DeleteSelectedMonitorData(selectedEntries, oemID);
        }
        
        public string DeleteAllMonitorData(string oemID) {
            return base.Channel.DeleteAllMonitorData(oemID);
        }
        
        public string DeleteByFilterMonitoringData(System.Collections.ObjectModel.Collection<string> selectedPrintersIDs, long start, long stop, System.Collections.ObjectModel.Collection<int> selectedStatus, string searchText, string oemID) {
            return base.Channel.DeleteByFilterMonitoringData(selectedPrintersIDs, start, stop, selectedStatus, searchText, oemID);
        }
        
        public string ArchiveSelectedMonitorData(System.Collections.ObjectModel.Collection<MonitoringData> selectedEntries, string oemID) {
            return base.Channel.ArchiveSelectedMonitorData(selectedEntries, oemID);
        }
        
        public string ArchiveAllMonitorData(string oemID) {
            return base.Channel.ArchiveAllMonitorData(oemID);
        }
        
        public string ArchiveByFilterMonitoringData(System.Collections.ObjectModel.Collection<string> selectedPrintersIDs, long start, long stop, System.Collections.ObjectModel.Collection<int> selectedStatus, string searchText, string oemID) {
            return base.Channel.ArchiveByFilterMonitoringData(selectedPrintersIDs, start, stop, selectedStatus, searchText, oemID);
        }
        
        public string DeleteOversizedMonitoringData(string oemID) {
            return base.Channel.DeleteOversizedMonitoringData(oemID);
        }
        
        public long GetFirstMonitoringDataStartime(string oemID) {
            return base.Channel.GetFirstMonitoringDataStartime(oemID);
        }
        
        public bool PrinterHasMonitoringData(string oemID, string printer) {
            return base.Channel.PrinterHasMonitoringData(oemID, printer);
        }
        
        public System.Collections.ObjectModel.Collection<Preset> GetAllPublicProfilesCustomPath(string dbPath) {
            return base.Channel.GetAllPublicProfilesCustomPath(dbPath);
        }
        
        public void UpdateLinksModifiedPresets(System.Collections.Generic.Dictionary<System.Guid, System.Guid> modifiedPresets, string oemID) {
            base.Channel.UpdateLinksModifiedPresets(modifiedPresets, oemID);
        }
        
        public System.Collections.ObjectModel.Collection<System.Collections.Generic.KeyValuePair<string, string>> GetOldMonitoringPrinters(string oemID) {
            return base.Channel.GetOldMonitoringPrinters(oemID);
        }
        
        public void AddMonitoringHistory(string oemID, bool enableMonitor) {
            base.Channel.AddMonitoringHistory(oemID, enableMonitor);
        }
        
        public string DeleteMonitorHistoryData(string oemID) {
            return base.Channel.DeleteMonitorHistoryData(oemID);
        }
        
        public System.Collections.ObjectModel.Collection<MonitoringHistoryData> GetMonitoringHistoryData(string oemID) {
            return base.Channel.GetMonitoringHistoryData(oemID);
        }
        
        public long StartCustomJob(string printerID, string printerName, string oemID, string user, string domain, string computer, System.DateTime startTime, int status, int job, string docName, string path, string profileName, System.DateTime stopTime) {
            return base.Channel.StartCustomJob(printerID, printerName, oemID, user, domain, computer, startTime, status, job, docName, path, profileName, stopTime);
        }
        
        public string FinishCustomJob(long jobIndex, System.DateTime stopTime, string oemID) {
            return base.Channel.FinishCustomJob(jobIndex, stopTime, oemID);
        }
        
        public void SaveRecordPagesSetting(string oemID, bool recordPage) {
            base.Channel.SaveRecordPagesSetting(oemID, recordPage);
        }
        
        public bool GetRecordPagesSetting(string oemID) {
            return base.Channel.GetRecordPagesSetting(oemID);
        }
        
        public System.Collections.Generic.KeyValuePair<long, bool> StartJobExt(string printerID, string printerName, string oemID, string user, string domain, string computer, string docName, int job, ConnectionType connection) {
            return base.Channel.StartJobExt(printerID, printerName, oemID, user, domain, computer, docName, job, connection);
        }
        
        public PresetTreeData LoadPresetTreeCustomPath(System.Guid rootId, string dbPath) {
            return base.Channel.LoadPresetTreeCustomPath(rootId, dbPath);
        }
        
        public System.Collections.ObjectModel.Collection<User> GetAllUsers(string dbPath) {
            return base.Channel.GetAllUsers(dbPath);
        }
        
        public string ResetFactoryCustomPath(string dbPath, bool deleteTokens) {
            return base.Channel.ResetFactoryCustomPath(dbPath, deleteTokens);
        }
        
        public User GetUserCustomPath(System.Guid id, string dbPath) {
            return base.Channel.GetUserCustomPath(id, dbPath);
        }
        
        public string SavePresetTreeCustomPath(PresetTreeData presetTree, string dbPath) {
            return base.Channel.SavePresetTreeCustomPath(presetTree, dbPath);
        }
        
        public System.Collections.ObjectModel.Collection<Preset> GetAllPublicPresetsCustomPath(string dbPath) {
            return base.Channel.GetAllPublicPresetsCustomPath(dbPath);
        }
        
        public System.Collections.ObjectModel.Collection<Preset> GetAllPrivatePresetsCustomPath(string dbPath, System.Guid userId) {
            return base.Channel.GetAllPrivatePresetsCustomPath(dbPath, userId);
        }
        
        public string SaveCompletePresetTree(PresetTreeData presetTree, string oemID) {
            return base.Channel.SaveCompletePresetTree(presetTree, oemID);
        }
        
        public long GetLastSaveDateCustomPath(System.Guid presetID, string dbPath) {
            return base.Channel.GetLastSaveDateCustomPath(presetID, dbPath);
        }
        
        public long GetLastSaveDate(System.Guid presetID, string oemID) {
            return base.Channel.GetLastSaveDate(presetID, oemID);
        }
        
        public string GetDBVersion(string oemID) {
            return base.Channel.GetDBVersion(oemID);
        }
        
        public string GetClientPath(string oemID) {
            return base.Channel.GetClientPath(oemID);
        }
        
        public void SetClientPath(string oemID, string clientPath) {
            base.Channel.SetClientPath(oemID, clientPath);
        }
        
        public string GetDBVersionCustomPath(string dbPath) {
            return base.Channel.GetDBVersionCustomPath(dbPath);
        }
        
        public string SetProxySettings(string oemID, ProxyData proxy) {
            return base.Channel.SetProxySettings(oemID, proxy);
        }
        
        public ProxyData GetProxySettings(string oemID) {
            return base.Channel.GetProxySettings(oemID);
        }
        
        public void AddTelemetryData(string oemID, System.Collections.ObjectModel.Collection<System.Collections.Generic.KeyValuePair<string, System.DateTime>> data) {
            base.Channel.AddTelemetryData(oemID, data);
        }
        
        public System.Collections.ObjectModel.Collection<System.Collections.Generic.KeyValuePair<string, System.DateTime>> GetTelemetryData(string oemID) {
            return base.Channel.GetTelemetryData(oemID);
        }
        
        public void DeleteTelemetryData(string oemID, System.Collections.ObjectModel.Collection<System.Collections.Generic.KeyValuePair<string, System.DateTime>> data) {
            base.Channel.DeleteTelemetryData(oemID, data);
        }
        
        public System.Nullable<System.Collections.Generic.KeyValuePair<string, string>> GetLocalMachineTelemetrySettings(string oemID, string sendTelemetry, string lastInstallSendTelemetry, string productName) {
            return base.Channel.GetLocalMachineTelemetrySettings(oemID, sendTelemetry, lastInstallSendTelemetry, productName);
        }
        
        public int GetTrialQuantity(string oemID) {
            return base.Channel.GetTrialQuantity(oemID);
        }
        
        public void SetTrialQuantity(string oemID, int quantity) {
            base.Channel.SetTrialQuantity(oemID, quantity);
        }
        
        public GeneralSettings GetGeneralSettings(string oemID) {
            return base.Channel.GetGeneralSettings(oemID);
        }
        
        public void SetPresetTokens(string oemID, System.Guid presetGuid, string accessToken, string refreshToken) {
            base.Channel.SetPresetTokens(oemID, presetGuid, accessToken, refreshToken);
        }
        
        public System.Nullable<System.Collections.Generic.KeyValuePair<string, string>> GetPresetTokens(string oemID, System.Guid presetGuid) {
            return base.Channel.GetPresetTokens(oemID, presetGuid);
        }
        
        public System.Collections.ObjectModel.Collection<TokenData> GetAllTokensCustomPath(string dbPath) {
            return base.Channel.GetAllTokensCustomPath(dbPath);
        }
        
        public void SaveTokens(string oemID, System.Collections.ObjectModel.Collection<TokenData> tokens) {
            base.Channel.SaveTokens(oemID, tokens);
        }
    }

    
    /// <summary>
    /// Defines the connection type.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ConnectionType", Namespace="http://schemas.datacontract.org/2004/07/WAFServiceNamespace")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ConnectionType : int {
        
        /// <summary>
        /// Direct connection.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Direct = 0,
        
        /// <summary>
        /// Network connection.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Network = 1,
        
        /// <summary>
        /// Remote connection.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Remote = 2,
        
        /// <summary>
        /// RemoteNetwork connection.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RemoteNetwork = 3,
        
        /// <summary>
        /// None connection.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 4,
    }
}
