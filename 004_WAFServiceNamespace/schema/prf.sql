-- <oem>.prf: presets and profiles, users, settings, licensing data, printers, proxy and tokens.
CREATE TABLE IF NOT EXISTS preset (
    PKGuid nvarchar(50) PRIMARY KEY,
    FKOwner nvarchar(50),
    TypeGuid nvarchar(50),
    IsProfile int DEFAULT 0,
    IsPrivate int DEFAULT 0,
    IsTemporary int DEFAULT 0,
    IsDefault int DEFAULT 0,
    IsVendor int DEFAULT 0,
    Data text,
    PresetName nvarchar(255),
    Usage int DEFAULT 0,
    LastSave nvarchar(50),
    FileTimeLastSave nvarchar(50));
CREATE TABLE IF NOT EXISTS link (
    PKLink nvarchar(50) PRIMARY KEY,
    FKParent nvarchar(50),
    FKChild nvarchar(50),
    FKParentLink nvarchar(50),
    Semantic nvarchar(50),
    Context nvarchar(50));
CREATE TABLE IF NOT EXISTS user (
    PKGuid nvarchar(50) PRIMARY KEY,
    Name nvarchar(255),
    Domain nvarchar(255));
CREATE TABLE IF NOT EXISTS dbinfo (
    PKName nvarchar(50) PRIMARY KEY,
    Value nvarchar(255));
CREATE TABLE IF NOT EXISTS Tokens (
    PresetGuid nvarchar(50) PRIMARY KEY,
    AccessToken nvarchar(2048),
    RefreshToken nvarchar(2048));
CREATE TABLE IF NOT EXISTS License (
    NtwType nvarchar(10),
    Hash nvarchar(512),
    Quantity nvarchar(10),
    ExpirationDate nvarchar(50),
    ManualActivationStartDate nvarchar(50),
    ReactivationStartDate nvarchar(50),
    UnblockingEndDate nvarchar(50));
CREATE TABLE IF NOT EXISTS LicenseInfo (
    Machine nvarchar(255) PRIMARY KEY COLLATE NOCASE,
    Licensed nvarchar(10),
    Disabled nvarchar(10),
    Changes nvarchar(10),
    User nvarchar(255),
    LastOperation nvarchar(50),
    Connection nvarchar(100),
    Timeslot nvarchar(50),
    MachineID nvarchar(255),
    FriendlyName nvarchar(255),
    Operations nvarchar(255));
CREATE TABLE IF NOT EXISTS LicenseUserInfo (
    User nvarchar(255) PRIMARY KEY COLLATE NOCASE,
    Licensed nvarchar(10),
    Disabled nvarchar(10),
    Changes nvarchar(10),
    Machine nvarchar(255),
    LastOperation nvarchar(50),
    Connection nvarchar(100),
    Timeslot nvarchar(50),
    MachineID nvarchar(255),
    FriendlyName nvarchar(255),
    Operations nvarchar(255));
CREATE TABLE IF NOT EXISTS LicenseConcurentInfo (
    Machine nvarchar(255),
    Start nvarchar(50),
    Stop nvarchar(50));
CREATE TABLE IF NOT EXISTS LicenseUserConcurentInfo (
    User nvarchar(255),
    Start nvarchar(50),
    Stop nvarchar(50));
CREATE TABLE IF NOT EXISTS Printer (
    Printer nvarchar(255) PRIMARY KEY,
    ActiveProfile nvarchar(50),
    AllowPrivateProfiles nvarchar(10),
    ShowSelectProfile nvarchar(10),
    AllowHideDialog nvarchar(10));
CREATE TABLE IF NOT EXISTS InvisiblePrinterProfiles (
    Printer nvarchar(255),
    Profile nvarchar(50));
CREATE TABLE IF NOT EXISTS ProxySettings (
    Name nvarchar(50),
    Value nvarchar(255));

-- A fresh installation: the database version (10.0 lets the service add its OAuth defaults),
-- no administrator password (the SHA-1 of an empty one, as the programs compare it) and the vendor, owner of the vendor presets.
INSERT OR IGNORE INTO dbinfo (PKName, Value) VALUES ('DBVersion', '10.0');
INSERT OR IGNORE INTO dbinfo (PKName, Value) VALUES ('admin_password', 'da39a3ee5e6b4b0d3255bfef95601890afd80709');
INSERT OR IGNORE INTO user (PKGuid, Name, Domain) VALUES ('e631aa7dd6bb489c8f25cfdb1b4fd367', 'Vendor', '');
