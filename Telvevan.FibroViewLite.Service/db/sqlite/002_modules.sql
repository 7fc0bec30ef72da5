-- Tables of the service's modules: the devices (DSModule) and the dictionaries (DictionaryManagementModule).

CREATE TABLE fsconnect_device (
    SerialNumber TEXT NOT NULL PRIMARY KEY,
    Model TEXT,
    DisplayName TEXT,
    Active INTEGER
);

CREATE TABLE fsconnect_dictionary (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL UNIQUE
);

CREATE TABLE fsconnect_dictionaryitem (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    DictionaryID INTEGER NOT NULL,
    DisplayValue TEXT,
    ExternalID TEXT
);
CREATE INDEX ix_dictionaryitem_dictionary ON fsconnect_dictionaryitem (DictionaryID);

-- The dictionaries the desktop reads by name; departments and users by their IDs 2 and 4.
INSERT INTO fsconnect_dictionary (ID, Name) VALUES
    (1, 'CommentDictionary'), (2, 'DeptDictionary'), (3, 'IndicationDictionary'), (4, 'UserDictionary');
