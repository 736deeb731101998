-- Backups, backed-up files, kits, machines named in backups and machine error logs (BackupOperations,
-- AdministratorOperations.GetAllErrorLogs), and the backed-up file history of a machine (PositionSystemOperations).
-- TakeBackup stores each file under the ID BackupInsertBackUpRecord gives back as KitID: that is the backup's own
-- ID, so GetBackup, GetXMLFromBackUp and the file history find the files by the backup ID the lists show.
-- A kit is known by its coordinator serial, and its company is the company of that machine.

DROP TABLE IF EXISTS Backups;
CREATE TABLE Backups (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyID BIGINT NOT NULL,
    CoordinatorSerial BIGINT NOT NULL,
    GUID VARCHAR(100) NOT NULL DEFAULT '',
    TimeTaken DATETIME NOT NULL,
    KitID BIGINT NOT NULL DEFAULT 0,
    NumberOfFiles INT NOT NULL DEFAULT 0,
    Official BOOLEAN NULL,
    UserID BIGINT NOT NULL DEFAULT 0,
    KEY (CompanyID),
    KEY (CoordinatorSerial)
);

DROP TABLE IF EXISTS BackupFiles;
CREATE TABLE BackupFiles (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BackUpID BIGINT NOT NULL,
    FileName VARCHAR(1000) NOT NULL,
    FileData LONGBLOB NOT NULL,
    KEY (BackUpID)
);

DROP TABLE IF EXISTS Kits;
CREATE TABLE Kits (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyID BIGINT NOT NULL,
    CoordinatorSerial BIGINT NOT NULL,
    Comments VARCHAR(1000) NOT NULL DEFAULT '',
    TimeCreated DATETIME NOT NULL,
    KEY (CompanyID),
    KEY (CoordinatorSerial)
);

-- The machines named in a backup's configuration XML.
DROP TABLE IF EXISTS Machines;
CREATE TABLE Machines (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BackUpID BIGINT NOT NULL,
    MachineName VARCHAR(255) NOT NULL,
    MachineType VARCHAR(255) NOT NULL,
    KEY (BackUpID),
    KEY (MachineName)
);

-- The backups whose configuration has been read for machines.
DROP TABLE IF EXISTS MachineConfigs;
CREATE TABLE MachineConfigs (
    BackUpID BIGINT NOT NULL PRIMARY KEY,
    MachineName VARCHAR(255) NOT NULL,
    TimeChecked DATETIME NOT NULL
);

DROP TABLE IF EXISTS ErrorLogs;
CREATE TABLE ErrorLogs (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CoordinatorSerial INT NOT NULL,
    Version VARCHAR(50) NOT NULL,
    Message TEXT NOT NULL,
    StackTrace TEXT NOT NULL,
    TimeUpLoaded DATETIME NOT NULL,
    Type VARCHAR(255) NULL,
    InnerExceptionMessage TEXT NULL,
    InnerExceptionStackTrace TEXT NULL,
    InnerExceptionType VARCHAR(255) NULL
);

-- The ten columns of every backup list.
DROP VIEW IF EXISTS BackupList;
CREATE VIEW BackupList AS
    SELECT b.ID, b.CoordinatorSerial, b.CompanyID, b.KitID, b.TimeTaken, b.NumberOfFiles,
        COALESCE(c.Name, '') AS CompanyName, b.Official, b.UserID, COALESCE(u.UserName, '') AS UserName
    FROM Backups b LEFT JOIN Companies c ON c.ID = b.CompanyID LEFT JOIN Users u ON u.ID = b.UserID;

DELIMITER //

-- ---------------------------------------------------------------- taking and fetching backups

DROP PROCEDURE IF EXISTS SaveBackupGetBackup //
CREATE PROCEDURE SaveBackupGetBackup(IN CompanyID BIGINT, IN CoordinatorSerial BIGINT, OUT BackUpID BIGINT,
    IN GUID VARCHAR(100))
BEGIN
    INSERT INTO Backups (CompanyID, CoordinatorSerial, GUID, TimeTaken)
    VALUES (CompanyID, CoordinatorSerial, COALESCE(GUID, ''), UTC_TIMESTAMP());
    SET BackUpID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS BackupInsertBackUpRecord //
CREATE PROCEDURE BackupInsertBackUpRecord(IN BackUpID BIGINT, IN UserID BIGINT, IN CompanyOfficialBackup BOOLEAN,
    OUT KitID BIGINT)
BEGIN
    UPDATE Backups b SET b.UserID = UserID, b.Official = CompanyOfficialBackup WHERE b.ID = BackUpID;
    SET KitID = BackUpID;
END //

DROP PROCEDURE IF EXISTS BackupInsertFile //
CREATE PROCEDURE BackupInsertFile(IN BackUpID BIGINT, IN Filename VARCHAR(1000), IN FileData LONGBLOB)
BEGIN
    INSERT INTO BackupFiles (BackUpID, FileName, FileData) VALUES (BackUpID, Filename, FileData);
    UPDATE Backups b SET b.NumberOfFiles = b.NumberOfFiles + 1 WHERE b.ID = BackUpID;
END //

-- Adds the coordinator's kit if it has none and gives the kit's ID to the coordinator's backups.
DROP PROCEDURE IF EXISTS BackupInsertKitRecord //
CREATE PROCEDURE BackupInsertKitRecord(IN CoordinatorSerial BIGINT, IN CompanyID BIGINT, IN UserID BIGINT)
BEGIN
    CALL CheckIfKitExistAndAddIfNoKit(CompanyID, CoordinatorSerial, 0, '');
    UPDATE Backups b SET b.KitID = (SELECT MIN(k.ID) FROM Kits k WHERE k.CoordinatorSerial = CoordinatorSerial)
    WHERE b.CoordinatorSerial = CoordinatorSerial AND b.KitID = 0;
END //

DROP PROCEDURE IF EXISTS BackupGetBackUpData //
CREATE PROCEDURE BackupGetBackUpData(IN BackUpID BIGINT)
BEGIN
    SELECT f.FileName, f.FileData FROM BackupFiles f WHERE f.BackUpID = BackUpID ORDER BY f.ID;
END //

DROP PROCEDURE IF EXISTS GetXML //
CREATE PROCEDURE GetXML(IN BackUpID BIGINT)
BEGIN
    SELECT f.FileData FROM BackupFiles f WHERE f.BackUpID = BackUpID AND f.FileName LIKE '%.xml' ORDER BY f.ID;
END //

-- ---------------------------------------------------------------- backup lists

DROP PROCEDURE IF EXISTS BackupsForCompany //
CREATE PROCEDURE BackupsForCompany(IN CompanyID BIGINT)
BEGIN
    SELECT l.* FROM BackupList l WHERE l.CompanyID = CompanyID ORDER BY l.ID;
END //

DROP PROCEDURE IF EXISTS SaveBackupGetAllBackUpForCompany //
CREATE PROCEDURE SaveBackupGetAllBackUpForCompany(IN CompanyID BIGINT)
BEGIN
    CALL FillCompaniesWithAccess(CompanyID);
    SELECT l.* FROM BackupList l JOIN CompaniesWithAccess a ON a.ID = l.CompanyID ORDER BY l.ID;
END //

DROP PROCEDURE IF EXISTS BackupSearchOnMachineName //
CREATE PROCEDURE BackupSearchOnMachineName(IN MachineName VARCHAR(255))
BEGIN
    SELECT l.* FROM BackupList l
    WHERE l.ID IN (SELECT m.BackUpID FROM Machines m WHERE m.MachineName = MachineName) ORDER BY l.ID;
END //

-- The backed-up file history of a machine: the coordinator's backups that hold the file, by backup ID.
DROP PROCEDURE IF EXISTS sp_GetFileHistoryMachineCloud //
CREATE PROCEDURE sp_GetFileHistoryMachineCloud(IN PositioningSystemID BIGINT, IN FileName VARCHAR(1000))
BEGIN
    SELECT b.ID, b.TimeTaken, b.UserID FROM Backups b JOIN BackupFiles f ON f.BackUpID = b.ID
    WHERE b.CoordinatorSerial = PositioningSystemID AND f.FileName = FileName ORDER BY b.ID;
END //

DROP PROCEDURE IF EXISTS sp_GetFileUploadMachineCloud //
CREATE PROCEDURE sp_GetFileUploadMachineCloud(IN HistoryID BIGINT, IN FileName VARCHAR(1000))
BEGIN
    SELECT f.FileData FROM BackupFiles f WHERE f.BackUpID = HistoryID AND f.FileName = FileName;
END //

-- ---------------------------------------------------------------- kits

DROP PROCEDURE IF EXISTS CheckIfKitExistAndAddIfNoKit //
CREATE PROCEDURE CheckIfKitExistAndAddIfNoKit(IN CompanyID BIGINT, IN CoordinatorSerial BIGINT, IN KitID BIGINT,
    IN KitComment VARCHAR(1000))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM Kits k WHERE k.CoordinatorSerial = CoordinatorSerial OR k.ID = KitID) THEN
        INSERT INTO Kits (CompanyID, CoordinatorSerial, Comments, TimeCreated)
        VALUES (CompanyID, CoordinatorSerial, COALESCE(KitComment, ''), UTC_TIMESTAMP());
    END IF;
END //

DROP PROCEDURE IF EXISTS KitsForCompany //
CREATE PROCEDURE KitsForCompany(IN CompanyID BIGINT)
BEGIN
    SELECT k.ID, k.CoordinatorSerial, k.CompanyID, k.Comments, c.Name
    FROM Kits k JOIN Companies c ON c.ID = k.CompanyID WHERE k.CompanyID = CompanyID ORDER BY k.ID;
END //

DROP PROCEDURE IF EXISTS SaveBackupGetAllKitsForUser //
CREATE PROCEDURE SaveBackupGetAllKitsForUser(IN CompanyID BIGINT)
BEGIN
    CALL FillCompaniesWithAccess(CompanyID);
    SELECT k.ID, k.CoordinatorSerial, k.CompanyID, k.Comments, c.Name
    FROM Kits k JOIN Companies c ON c.ID = k.CompanyID JOIN CompaniesWithAccess a ON a.ID = k.CompanyID ORDER BY k.ID;
END //

-- A new coordinator in a kit: the kit goes on under the new serial.
DROP PROCEDURE IF EXISTS CoordinatorChange //
CREATE PROCEDURE CoordinatorChange(IN OldCoordinaction INT, IN NewCoordinaction INT)
BEGIN
    UPDATE Kits k SET k.CoordinatorSerial = NewCoordinaction WHERE k.CoordinatorSerial = OldCoordinaction;
END //

-- ---------------------------------------------------------------- machines

DROP PROCEDURE IF EXISTS GetMachines //
CREATE PROCEDURE GetMachines()
BEGIN
    SELECT DISTINCT m.MachineName, m.MachineType FROM Machines m ORDER BY m.MachineName;
END //

-- Every backup with its machines; a backup not yet read for machines has one unnamed machine, whose name starts
-- with RemoteDatabaseStrings.StringUnnamedMachinePrefix ("Unnamed").
DROP PROCEDURE IF EXISTS UserMachinesGettAll //
CREATE PROCEDURE UserMachinesGettAll()
BEGIN
    SELECT m.BackUpID, m.MachineName FROM Machines m
    UNION ALL
    SELECT b.ID, CONCAT('UnnamedMachine', b.CoordinatorSerial) FROM Backups b
    WHERE NOT EXISTS (SELECT 1 FROM Machines m WHERE m.BackUpID = b.ID)
      AND NOT EXISTS (SELECT 1 FROM MachineConfigs c WHERE c.BackUpID = b.ID)
    ORDER BY 1;
END //

-- Notes the backup's configuration as read and gives back its XML files.
DROP PROCEDURE IF EXISTS CheckConfigAndAddIfNew //
CREATE PROCEDURE CheckConfigAndAddIfNew(IN BackUpID BIGINT, IN MachineName VARCHAR(255))
BEGIN
    INSERT IGNORE INTO MachineConfigs (BackUpID, MachineName, TimeChecked) VALUES (BackUpID, MachineName, UTC_TIMESTAMP());
    CALL GetXML(BackUpID);
END //

DROP PROCEDURE IF EXISTS CheckMachineExistAndAddIfNoMachine //
CREATE PROCEDURE CheckMachineExistAndAddIfNoMachine(IN BackUpID BIGINT, IN MachineName VARCHAR(255),
    IN MachineType VARCHAR(255))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM Machines m WHERE m.BackUpID = BackUpID AND m.MachineName = MachineName) THEN
        INSERT INTO Machines (BackUpID, MachineName, MachineType) VALUES (BackUpID, MachineName, MachineType);
    END IF;
END //

-- ---------------------------------------------------------------- machine error logs

DROP PROCEDURE IF EXISTS ErrorlogAddNew //
CREATE PROCEDURE ErrorlogAddNew(IN CoordinatorSerial BIGINT, IN Version VARCHAR(50), IN Message TEXT, IN StackTrace TEXT,
    IN ErrorType VARCHAR(255), IN InnerExceptionMessage TEXT, IN InnerExceptionStackTrace TEXT,
    IN InnerExceptionType VARCHAR(255))
BEGIN
    INSERT INTO ErrorLogs (CoordinatorSerial, Version, Message, StackTrace, TimeUpLoaded, Type, InnerExceptionMessage,
        InnerExceptionStackTrace, InnerExceptionType)
    VALUES (CoordinatorSerial, COALESCE(Version, ''), COALESCE(Message, ''), COALESCE(StackTrace, ''), UTC_TIMESTAMP(),
        ErrorType, InnerExceptionMessage, InnerExceptionStackTrace, InnerExceptionType);
END //

DROP PROCEDURE IF EXISTS SelectAllErrorLogs //
CREATE PROCEDURE SelectAllErrorLogs()
BEGIN
    SELECT e.CoordinatorSerial, e.Version, e.Message, e.StackTrace, e.TimeUpLoaded, e.Type, e.InnerExceptionMessage,
        e.InnerExceptionStackTrace, e.InnerExceptionType
    FROM ErrorLogs e ORDER BY e.ID;
END //

DELIMITER ;
