-- The bills forest's tables (SQLite). The bill tables themselves (Id, BillNo, BillDate, State, ...) are the host's.
CREATE TABLE IF NOT EXISTS BillInformation (
    BillName TEXT PRIMARY KEY,
    BillType TEXT NOT NULL UNIQUE,
    BillTableName TEXT NOT NULL,
    BillTitle TEXT
);

CREATE TABLE IF NOT EXISTS FlowLinkTarget (
    BillFullRelation TEXT NOT NULL,
    LastBillId TEXT NOT NULL,
    LastBillName TEXT NOT NULL
);
