-- <oem>.tel: the usage telemetry that the analytics program sends.
CREATE TABLE IF NOT EXISTS Analytics (
    Data text,
    Timestamp nvarchar(50));
