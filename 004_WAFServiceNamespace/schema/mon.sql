-- <oem>.mon: the print jobs that the printers record. EntryIndex is the rowid that StartJob returns;
-- an unfinished job has an empty StopTime and an unarchived one Archived '0', as the filters expect.
CREATE TABLE IF NOT EXISTS Monitor (
    EntryIndex integer PRIMARY KEY AUTOINCREMENT,
    Job nvarchar(50),
    PrinterID nvarchar(50),
    PrinterName nvarchar(255),
    User nvarchar(255),
    Domain nvarchar(255),
    Computer nvarchar(255),
    DocName nvarchar(1024),
    StartTime nvarchar(50),
    StopTime nvarchar(50) DEFAULT '',
    PDFPath nvarchar(1024),
    Status nvarchar(10),
    ProfileName nvarchar(255),
    Location nvarchar(1024),
    Page nvarchar(10),
    ExtraInfo nvarchar(1024),
    ErrorNumber nvarchar(50),
    StartPrinting nvarchar(50),
    StopPrinting nvarchar(50),
    Archived nvarchar(10) DEFAULT '0',
    History text,
    Connection nvarchar(100));
CREATE TABLE IF NOT EXISTS DatabaseInfo (
    Name nvarchar(50) PRIMARY KEY,
    Value nvarchar(255));
CREATE TABLE IF NOT EXISTS History (
    Id integer PRIMARY KEY AUTOINCREMENT,
    StartDate nvarchar(50),
    StopDate nvarchar(50));

INSERT OR IGNORE INTO DatabaseInfo (Name, Value) VALUES ('DBVersion', '2');
INSERT OR IGNORE INTO DatabaseInfo (Name, Value) VALUES ('EnableMonitor', '1');
INSERT OR IGNORE INTO DatabaseInfo (Name, Value) VALUES ('RecordPages', '0');
