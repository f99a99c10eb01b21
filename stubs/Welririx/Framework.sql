-- Stand-in for the Welririx framework's own tables: the events that business objects raise and
-- the handlers (formulas) that can be attached to them.
CREATE TABLE WelririxEvent (
    EventKey           INTEGER PRIMARY KEY AUTOINCREMENT,
    ProductFamilyName  TEXT NOT NULL,
    BusinessObjectName TEXT NOT NULL,
    Name               TEXT NOT NULL
);

CREATE TABLE EventHandler (
    HandlerKey         INTEGER PRIMARY KEY AUTOINCREMENT,
    EventKey           INTEGER NOT NULL REFERENCES WelririxEvent (EventKey),
    HandlerDisplayName TEXT NOT NULL
);
