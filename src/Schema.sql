-- The audit database (SQLite). Create one with: sqlite3 sams.db < src/Schema.sql

-- The vulnerability checks of each audit profile and category: the identification string
-- (command:block:flags:operator:value, joined by A and O) and the affected versions.
CREATE TABLE IF NOT EXISTS AuditProfileVulnerability (
    NMAUPRID INTEGER NOT NULL,
    NMVLCTID INTEGER NOT NULL,
    VCVLSTRG TEXT NOT NULL,
    TXVLVRSN TEXT NOT NULL DEFAULT 'all'
);

-- ACL parser scripts by OS version.
CREATE TABLE IF NOT EXISTS ACLParserScript (
    VCOSVRSN TEXT NOT NULL,
    TXACLSCRP TEXT NOT NULL
);
