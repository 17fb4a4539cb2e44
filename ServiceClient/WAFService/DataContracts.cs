/*
 * Defines the data types that the WAF service contract sends and receives, serialized by WCF's
 * DataContractSerializer. The assembly attribute places every data contract in
 * ServiceClient.WAFService in the service's contract namespace, so the XML names match the
 * server's. The serializer matches elements by that namespace and by each class and member name.
 * Members without an Order are written alphabetically, so their order in code does not matter. A
 * renamed class or member no longer matches: the serializer skips the unknown element and leaves
 * the member at its default.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

// The data contracts keep the server's names and namespace, so they travel as the service's own.
[assembly: ContractNamespace("http://schemas.datacontract.org/2004/07/WAFServiceNamespace", ClrNamespace = "ServiceClient.WAFService")]

namespace ServiceClient.WAFService
{
    // The data types of the WAF service's contract, member for member as the server declares them
    // (WAFServiceNamespace, WafService.DataContracts.cs).
    [DataContract]
    public class Blob
    {
        /// <summary>
        /// Data travels as base64 text. Size is a separate member and is not computed from Data
        /// here.
        /// </summary>
        [DataMember] public byte[] Data { get; set; }
        [DataMember] public long Size { get; set; }
    }

    [DataContract]
    public class LicenceData
    {
        [DataMember] public string LicensedTo { get; set; }
        [DataMember] public bool Licensed { get; set; }
        [DataMember] public bool Disabled { get; set; }
        [DataMember] public int Changes { get; set; }
        /// <summary>
        /// Start, Stop and LastOperation are long, not DateTime. The serializer passes the numbers
        /// as they are, and any conversion is left to the code that reads them.
        /// </summary>
        [DataMember] public long Start { get; set; }
        [DataMember] public long Stop { get; set; }
        [DataMember] public string LicensedToAdditional { get; set; }
        [DataMember] public long LastOperation { get; set; }
        /// <summary>
        /// The same ConnectionType appears in MonitoringData and as a parameter of StartJobExt.
        /// </summary>
        [DataMember] public ConnectionType Connection { get; set; }
        [DataMember] public int Timeslot { get; set; }
        [DataMember] public string MachineID { get; set; }
        [DataMember] public string FriendlyName { get; set; }
        [DataMember] public bool Modified { get; set; }
        [DataMember] public int Operations { get; set; }
    }

    [DataContract]
    public class Licences
    {
        [DataMember] public int NtwType { get; set; }
        /// <summary>
        /// This comes back null when the service sends no list and empty when it sends an empty
        /// one, so readers check both.
        /// </summary>
        [DataMember] public Collection<LicenceData> LicencesData { get; set; }
        /// <summary>
        /// A missing ExpirationDate deserializes as DateTime.MinValue. The two nullable dates below
        /// become null instead, which keeps "not set" apart from a real date.
        /// </summary>
        [DataMember] public DateTime ExpirationDate { get; set; }
        [DataMember] public DateTime? ManualActivationStartDate { get; set; }
        [DataMember] public DateTime? ReactivationStartDate { get; set; }
        [DataMember] public int Quantity { get; set; }
    }

    /// <summary>
    /// The class name is the contract name, so its spelling has to stay as the service has it.
    /// </summary>
    [DataContract]
    public class ConcurentLicense
    {
        [DataMember] public string LicensedTo { get; set; }
        [DataMember] public long Start { get; set; }
        [DataMember] public long Stop { get; set; }
    }

    [DataContract]
    public class PrinterInfo
    {
        [DataMember] public string PrinterGuid { get; set; }
        [DataMember] public string ProfileGuid { get; set; }
        [DataMember] public string ProfileName { get; set; }
        [DataMember] public bool IsVisible { get; set; }
    }

    [DataContract]
    public class PresetsByUserRequest
    {
        /// <summary>
        /// The same request type opens GetPresetsByComponent, GetCustomProfilesByComponent and
        /// GetAllPrintingData.
        /// </summary>
        [DataMember] public User User { get; set; }
        [DataMember] public Guid ComponentId { get; set; }
    }

    /// <summary>
    /// With EnumMember, values travel by name, not by number. Renaming a member changes the text
    /// sent, and a name the enum does not list fails deserialization with a SerializationException.
    /// </summary>
    [DataContract]
    public enum OwnerType { [EnumMember] Machine, [EnumMember] User }

    /// <summary>
    /// The same by-name rule applies; AddStartDate takes this type to choose which start date it
    /// sets.
    /// </summary>
    [DataContract]
    public enum StartDateType { [EnumMember] ManualActivation, [EnumMember] Reactivation }

    [DataContract]
    public class SpecialOpInput
    {
        [DataMember] public string OperationName { get; set; }
        [DataMember] public string OperationParameters { get; set; }
    }

    [DataContract]
    public class PasswordPair
    {
        [DataMember] public string OldPassword { get; set; }
        [DataMember] public string NewPassword { get; set; }
    }

    [DataContract]
    public class GuidPath
    {
        /// <summary>
        /// The serializer keeps the collection's order, so the Guids reach GetContextualPreset in
        /// the order they were added.
        /// </summary>
        [DataMember] public Collection<Guid> Guids { get; set; }
    }

    [DataContract]
    public class User
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Domain { get; set; }
    }

    [DataContract]
    public class Preset
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid Owner { get; set; }
        [DataMember] public Guid TypeGuid { get; set; }
        [DataMember] public bool IsPrivate { get; set; }
        [DataMember] public bool IsProfile { get; set; }
        [DataMember] public bool IsTemporary { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        [DataMember] public bool IsVendor { get; set; }
        [DataMember] public int Usage { get; set; }
        [DataMember] public DateTime LastSave { get; set; }
        [DataMember] public string Data { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class CustomPreset
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid TypeGuid { get; set; }
        [DataMember] public bool IsPrivate { get; set; }
        [DataMember] public bool IsProfile { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        [DataMember] public bool IsVendor { get; set; }
        /// <summary>
        /// LastSave is a long here but a DateTime in Preset, so values copied between the two types
        /// need converting.
        /// </summary>
        [DataMember] public long LastSave { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class Link
    {
        [DataMember] public Guid LinkId { get; set; }
        [DataMember] public Guid ParentId { get; set; }
        [DataMember] public Guid ChildId { get; set; }
        [DataMember] public Guid ParentLinkId { get; set; }
        [DataMember] public string Semantic { get; set; }
        [DataMember] public Guid Context { get; set; }
    }

    [DataContract]
    public class PresetTreeData
    {
        [DataMember] public User User { get; set; }
        [DataMember] public Collection<Link> Links { get; set; }
        [DataMember] public Collection<Preset> Presets { get; set; }
    }

    [DataContract]
    public class MonitoringData
    {
        [DataMember] public int EntryIndex { get; set; }
        [DataMember] public string Job { get; set; }
        [DataMember] public string PrinterName { get; set; }
        [DataMember] public string Computer { get; set; }
        [DataMember] public string User { get; set; }
        [DataMember] public string DocName { get; set; }
        [DataMember] public long Start { get; set; }
        [DataMember] public long Stop { get; set; }
        [DataMember] public long JobDuration { get; set; }
        [DataMember] public string PDFPath { get; set; }
        [DataMember] public int Status { get; set; }
        [DataMember] public string ProfileName { get; set; }
        [DataMember] public int Location { get; set; }
        [DataMember] public int Page { get; set; }
        [DataMember] public string ExtraInfo { get; set; }
        [DataMember] public string ErrorNumber { get; set; }
        [DataMember] public string Domain { get; set; }
        [DataMember] public long StartPrinting { get; set; }
        [DataMember] public long StopPrinting { get; set; }
        [DataMember] public long PrintDuration { get; set; }
        /// <summary>
        /// Archived is an int here, while GetMonitoringData and GetNewMonitoringDataCount take
        /// archived as a bool.
        /// </summary>
        [DataMember] public int Archived { get; set; }
        [DataMember] public string History { get; set; }
        [DataMember] public string PrinterID { get; set; }
        [DataMember] public ConnectionType Connection { get; set; }
    }

    [DataContract]
    public class MonitoringHistoryData
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public long StartDate { get; set; }
        [DataMember] public long StopDate { get; set; }
    }

    [DataContract]
    public class ProxyData
    {
        [DataMember] public bool UseProxy { get; set; }
        [DataMember] public string Server { get; set; }
        [DataMember] public int Port { get; set; }
        [DataMember] public bool RequireAuthentication { get; set; }
        [DataMember] public string Username { get; set; }
        [DataMember] public string Password { get; set; }
    }

    [DataContract]
    public class PrinterProfilesData
    {
        [DataMember] public string PrinterGuid { get; set; }
        /// <summary>
        /// Each nullable flag keeps "not sent" (null) apart from false.
        /// DeletePrinterActiveProfileData takes the same three flags as bool?.
        /// </summary>
        [DataMember] public bool? AllowPrivateProfiles { get; set; }
        [DataMember] public string ActiveProfile { get; set; }
        [DataMember] public bool? ShowSelectProfile { get; set; }
        [DataMember] public bool? AllowHideDialog { get; set; }
    }

    [DataContract]
    public class CRC32Data
    {
        /// <summary>
        /// DataMember works on public fields as well as properties. Each uint travels as an
        /// unsigned 32-bit value, matching the uint results of the separate CRC32 operations.
        /// </summary>
        [DataMember] public uint GUIArchive;
        [DataMember] public uint OEMArchive;
        [DataMember] public uint PrinterForms;
        [DataMember] public uint PrinterResolutions;
        [DataMember] public string DBHash;
        [DataMember] public string ClientPath;
    }

    [DataContract]
    public class AllPrintingData
    {
        /// <summary>
        /// CustomProfiles has the element type that GetCustomProfilesByComponent returns, and
        /// PrinterData has the type that GetPrinterData returns.
        /// </summary>
        [DataMember] public Collection<CustomPreset> CustomProfiles;
        [DataMember] public Preset DefaultPreset;
        [DataMember] public Collection<PrinterInfo> PrinterProfileInfo;
        [DataMember] public PrinterProfilesData PrinterData;
        /// <summary>
        /// The nullable KeyValuePair serializes with Key and Value members and is null when absent.
        /// GetLocalMachineTelemetrySettings returns the same type.
        /// </summary>
        [DataMember] public KeyValuePair<string, string>? TelemetryData;
        [DataMember] public GeneralSettings Settings;
    }

    [DataContract]
    public class GeneralSettings
    {
        [DataMember] public bool HideVendorPresets { get; set; }
        [DataMember] public bool OpenInAdminMode { get; set; }
    }

    [DataContract]
    public class TokenData
    {
        /// <summary>
        /// One token pair per preset Guid, in the shape GetAllTokensCustomPath returns and
        /// SaveTokens takes as a collection.
        /// </summary>
        [DataMember] public Guid PresetGuid { get; set; }
        [DataMember] public string AccessToken { get; set; }
        [DataMember] public string RefreshToken { get; set; }
    }
}
