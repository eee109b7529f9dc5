-- Stand-in for the customer's GPSService and registration databases: the tables that the app's SQL
-- and field lists name, the stand-in's own users, permission sets and customers, and a small seed.

CREATE TABLE template_1004 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, AREASDESCRIPTION TEXT);
CREATE TABLE template_1006 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, CARERSSurname TEXT, CARERSFirstName TEXT,
    CARERSPOVA TEXT, CARERSFormerResident INTEGER DEFAULT 0);
CREATE TABLE template_20021 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, LocationDescription TEXT);
CREATE TABLE template_60029 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, AlarmsEmailSettingType TEXT,
    AlarmsEmailSettingAlarm TEXT, AlarmsEmailSettingArea TEXT, AlarmsEmailSettingTo TEXT);
CREATE TABLE template_60119 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, EmailQueueDate TEXT, EmailQueueTo TEXT,
    EmailQueueSubject TEXT, EmailQueueBody TEXT, EmailQueueStatus TEXT);
CREATE TABLE template_60132 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, SpMaintenanceDate TEXT,
    SpMaintenanceDescription TEXT, SpMaintenanceReportingStaff TEXT, SpMaintenanceLocation TEXT,
    SpMaintenanceNameOfService TEXT, SpMaintenancePriority TEXT);
CREATE TABLE template_60133 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, SpAuthorisationDate TEXT,
    SpAuthorisationStaffName TEXT, SpAuthorisationRole TEXT, SpAuthorisationComments TEXT, SpAuthorisationRefId INTEGER);
CREATE TABLE template_60134 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, SpRoleDescription TEXT);
CREATE TABLE template_60135 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, SpPriorityDescription TEXT);
CREATE TABLE template_60136 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, SpJobSheetDate TEXT, SpJobSheetStart TEXT,
    SpJobSheetFinish TEXT, SpJobSheetStaffName TEXT, SpJobSheetWorkCompleted TEXT, SpJobSheetActionStillRequired TEXT,
    SpJobSheetAdditionalConcerns TEXT, SpJobSheetComplete INTEGER DEFAULT 0, SpJobSheetArchived INTEGER DEFAULT 0,
    SpJobSheetRefId INTEGER);
CREATE TABLE template_60137 (DOC_ID INTEGER PRIMARY KEY AUTOINCREMENT, SpSigningDate TEXT, SpSigningStaffName TEXT,
    SpSigningRole TEXT, SpSigningArchived INTEGER DEFAULT 0, SpSigningRefId INTEGER);

-- Users of W8NFCUsersByName: DID is the user's staff DOC_ID, SETID the permission sets, comma-separated.
CREATE TABLE users (ID INTEGER PRIMARY KEY, NAME TEXT, PASSWORD TEXT, DID INTEGER, SETID TEXT, ONLINE TEXT);
-- One row a permission of a set; SECTION is AREA, JOBFUNCTION or PDA.
CREATE TABLE permissions (SETID INTEGER, SECTION TEXT, NAME TEXT, VALUE TEXT, ID INTEGER);
-- Registered customers of GetTabletSetupEx.
CREATE TABLE customers (ID TEXT PRIMARY KEY, IPADDRESS TEXT, PROJECT TEXT, TIMEOUT TEXT, METHOD TEXT, NAME TEXT,
    COLOUR TEXT, IMAGE TEXT);

INSERT INTO template_1004 (AREASDESCRIPTION) VALUES ('Oak House'), ('Willow Lodge'), ('Elm Court'), ('Kitchen');
INSERT INTO template_1006 (CARERSSurname, CARERSFirstName, CARERSPOVA, CARERSFormerResident) VALUES
    ('Smith', 'John', '1', 0), ('Khan', 'Aisha', '1', 0), ('Brown', 'Peter', '0', 1), ('Jones', 'Mary', '1', 0);
INSERT INTO template_20021 (LocationDescription) VALUES ('Boiler Room'), ('Lounge'), ('Bedroom 4'), ('Garden');
INSERT INTO template_60134 (SpRoleDescription) VALUES ('Manager'), ('Maintenance Officer'), ('Senior Carer');
INSERT INTO template_60135 (SpPriorityDescription) VALUES ('High'), ('Medium'), ('Low');
INSERT INTO template_60029 (AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo) VALUES
    ('', 'Maintenance Request', '', ''),
    ('5', '', 'Oak House', 'estates@example.com'),
    ('5', '', 'Oak House', 'manager@example.com');

-- jsmith: the checksum form of "pass1"; akhan: "Maintenance1", encrypted as App.Encrypt does.
INSERT INTO users (ID, NAME, PASSWORD, DID, SETID, ONLINE) VALUES
    (1, 'jsmith', '1356', 1, '1', '1'),
    (2, 'akhan', 'E756BF358AE6114EC5459EC996F7E07223C5E0DE278BA680E0FE12A67075B263', 2, '1,2', '1');
INSERT INTO permissions (SETID, SECTION, NAME, VALUE, ID) VALUES
    (1, 'AREA', 'Oak House', 'true', 1), (1, 'AREA', 'Willow Lodge', 'true', 2),
    (1, 'JOBFUNCTION', 'Maintenance', '1', 1), (1, 'PDA', 'Messages', '1', 1),
    (2, 'AREA', 'Elm Court', 'true', 3), (2, 'PDA', 'Rota', '1', 2);

INSERT INTO customers (ID, IPADDRESS, PROJECT, TIMEOUT, METHOD, NAME, COLOUR, IMAGE) VALUES
    ('RIVER01', '127.0.0.1:5080', '2', '600', '1', 'Riverside Care', '#1F5F8B', 'riverside.png');
