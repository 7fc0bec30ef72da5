-- Tables of the service's modules: the devices (DSModule) and the dictionaries (DictionaryManagementModule).

CREATE TABLE fsconnect_device (
    SerialNumber VARCHAR(128) NOT NULL PRIMARY KEY,
    Model VARCHAR(255),
    DisplayName VARCHAR(255),
    Active TINYINT(1)
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE fsconnect_dictionary (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(128) NOT NULL UNIQUE
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE fsconnect_dictionaryitem (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    DictionaryID INT NOT NULL,
    DisplayValue TEXT,
    ExternalID VARCHAR(255)
) DEFAULT CHARSET=utf8mb4;
CREATE INDEX ix_dictionaryitem_dictionary ON fsconnect_dictionaryitem (DictionaryID);

-- The dictionaries the desktop reads by name; departments and users by their IDs 2 and 4.
INSERT INTO fsconnect_dictionary (ID, Name) VALUES
    (1, 'CommentDictionary'), (2, 'DeptDictionary'), (3, 'IndicationDictionary'), (4, 'UserDictionary');
