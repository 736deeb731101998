-- Positioning (measuring) devices on sites, their GNSS positions, correction logs and diagnostics uploads
-- (SiteOperations, PositionSystemOperations.GetPositionSystemFromID, AdministratorOperations debug logs).
-- The company of a machine is the company of its kit (Kits, in 45-backups.sql).

DROP TABLE IF EXISTS MeasuringDevices;
CREATE TABLE MeasuringDevices (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CurrentUnitName VARCHAR(255) NOT NULL DEFAULT '',
    CurrentUnitID BIGINT NOT NULL DEFAULT 0,
    LastUserID BIGINT NOT NULL DEFAULT 0,
    TypeOfPositionSystem SMALLINT NOT NULL DEFAULT 0,
    SoftwareSetup VARCHAR(50) NOT NULL DEFAULT '0.0',
    GnssType TINYINT UNSIGNED NOT NULL DEFAULT 0,
    CurrentSiteID BIGINT NULL,
    LastCommunicated DATETIME NULL,
    LastSyncedDocumentation DATETIME NULL,
    MovedSinceRestart TINYINT UNSIGNED NOT NULL DEFAULT 0,
    MovedThisDate TINYINT UNSIGNED NOT NULL DEFAULT 0,
    MovedLastSyncPeriod TINYINT UNSIGNED NOT NULL DEFAULT 0,
    MovedToday INT NOT NULL DEFAULT 0
);

-- Which devices have been on which site.
DROP TABLE IF EXISTS SiteMeasuringDevices;
CREATE TABLE SiteMeasuringDevices (
    SiteID BIGINT NOT NULL,
    MeasuringDeviceID BIGINT NOT NULL,
    PRIMARY KEY (SiteID, MeasuringDeviceID)
);

-- One row per device and day; the latest row is the device's position.
DROP TABLE IF EXISTS GNSSPositions;
CREATE TABLE GNSSPositions (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    MeasuringDeviceID BIGINT NOT NULL,
    TimeStored DATETIME NOT NULL,
    Longitude DOUBLE NOT NULL,
    Latitude DOUBLE NOT NULL,
    EllipsoidalHeight DOUBLE NOT NULL,
    FixType TINYINT UNSIGNED NOT NULL,
    KEY (MeasuringDeviceID)
);

DROP TABLE IF EXISTS CorrectionLogs;
CREATE TABLE CorrectionLogs (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CoordinatorID BIGINT NOT NULL,
    TimeTaken DATETIME NOT NULL,
    PhysicalFile LONGBLOB NOT NULL,
    KEY (CoordinatorID)
);

-- Diagnostics files: debug logs (AddDebugLog) and SBF files (UpLoadSBF), listed by GetDebugLogs.
DROP TABLE IF EXISTS DebugLogs;
CREATE TABLE DebugLogs (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    MachineID INT NOT NULL,
    FileName VARCHAR(255) NOT NULL,
    PhysicalFile LONGBLOB NOT NULL,
    TimeUpLoaded DATETIME NOT NULL,
    UserID BIGINT NULL,
    VersionNumber VARCHAR(50) NULL,
    SerialNumberRover VARCHAR(100) NULL
);

DROP TABLE IF EXISTS HarvesterDebugLogs;
CREATE TABLE HarvesterDebugLogs (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CoordinatorID BIGINT NOT NULL,
    Message TEXT NOT NULL,
    TimeUpLoaded DATETIME NOT NULL
);

-- When each site's documentation last changed: the latest upload of its plans and documentation files.
DROP VIEW IF EXISTS SiteDocumentationChanged;
CREATE VIEW SiteDocumentationChanged AS
    SELECT f.SiteID, MAX(f.TimeUploaded) AS LastChanged
    FROM (SELECT p.SiteID, p.TimeUploaded FROM Plans p UNION ALL SELECT d.SiteID, d.TimeUploaded FROM Documentations d) f
    GROUP BY f.SiteID;

DELIMITER //

-- ---------------------------------------------------------------- positioning devices

-- ID 0 makes a new device; a known ID is updated, an unknown one is stored under that ID.
DROP PROCEDURE IF EXISTS InsertOrUpdateMeasuringDevice //
CREATE PROCEDURE InsertOrUpdateMeasuringDevice(INOUT measuringDeviceID BIGINT, IN currentUnitName VARCHAR(255),
    IN currentUnitID BIGINT, IN lastUserID BIGINT, IN typeOfPositionSystem SMALLINT, IN softwareSetup VARCHAR(50),
    IN gnssType TINYINT UNSIGNED)
BEGIN
    IF EXISTS (SELECT 1 FROM MeasuringDevices d WHERE d.ID = measuringDeviceID) THEN
        UPDATE MeasuringDevices d SET d.CurrentUnitName = currentUnitName, d.CurrentUnitID = currentUnitID,
            d.LastUserID = lastUserID, d.TypeOfPositionSystem = typeOfPositionSystem,
            d.SoftwareSetup = softwareSetup, d.GnssType = gnssType, d.LastCommunicated = UTC_TIMESTAMP()
        WHERE d.ID = measuringDeviceID;
    ELSE
        INSERT INTO MeasuringDevices (ID, CurrentUnitName, CurrentUnitID, LastUserID, TypeOfPositionSystem,
            SoftwareSetup, GnssType, LastCommunicated)
        VALUES (NULLIF(measuringDeviceID, 0), currentUnitName, currentUnitID, lastUserID, typeOfPositionSystem,
            softwareSetup, gnssType, UTC_TIMESTAMP());
        SET measuringDeviceID = IF(IFNULL(measuringDeviceID, 0) = 0, LAST_INSERT_ID(), measuringDeviceID);
    END IF;
END //

DROP PROCEDURE IF EXISTS InsertMeasuringDeviceIDInDataBase //
CREATE PROCEDURE InsertMeasuringDeviceIDInDataBase(IN siteID BIGINT, IN measuringDeviceID BIGINT,
    IN currentUnitName VARCHAR(255))
BEGIN
    INSERT IGNORE INTO SiteMeasuringDevices (SiteID, MeasuringDeviceID) VALUES (siteID, measuringDeviceID);
    UPDATE MeasuringDevices d SET d.CurrentSiteID = siteID, d.CurrentUnitName = currentUnitName
    WHERE d.ID = measuringDeviceID;
END //

-- A new day starts a new position row; on the same day the latest row is updated.
DROP PROCEDURE IF EXISTS UpsertGNSSMeasuringDevice //
CREATE PROCEDURE UpsertGNSSMeasuringDevice(IN measuringDeviceID BIGINT, IN longitude DOUBLE, IN latitude DOUBLE,
    IN ellipsoidalHeight DOUBLE, IN fixType TINYINT UNSIGNED, IN movedSinceRestart TINYINT UNSIGNED,
    IN movedThisDate TINYINT UNSIGNED, IN movedLastSyncPeriod TINYINT UNSIGNED, IN movedToday TINYINT UNSIGNED,
    IN newDay BOOLEAN)
BEGIN
    DECLARE lastID BIGINT;
    SELECT MAX(g.ID) INTO lastID FROM GNSSPositions g WHERE g.MeasuringDeviceID = measuringDeviceID;
    IF newDay OR lastID IS NULL THEN
        INSERT INTO GNSSPositions (MeasuringDeviceID, TimeStored, Longitude, Latitude, EllipsoidalHeight, FixType)
        VALUES (measuringDeviceID, UTC_TIMESTAMP(), longitude, latitude, ellipsoidalHeight, fixType);
    ELSE
        UPDATE GNSSPositions g SET g.TimeStored = UTC_TIMESTAMP(), g.Longitude = longitude, g.Latitude = latitude,
            g.EllipsoidalHeight = ellipsoidalHeight, g.FixType = fixType
        WHERE g.ID = lastID;
    END IF;
    UPDATE MeasuringDevices d SET d.MovedSinceRestart = movedSinceRestart, d.MovedThisDate = movedThisDate,
        d.MovedLastSyncPeriod = movedLastSyncPeriod, d.MovedToday = movedToday, d.LastCommunicated = UTC_TIMESTAMP()
    WHERE d.ID = measuringDeviceID;
END //

DROP PROCEDURE IF EXISTS UpdateMeasuringDeviceDocumentationSynced //
CREATE PROCEDURE UpdateMeasuringDeviceDocumentationSynced(IN measuringDeviceID BIGINT)
BEGIN
    UPDATE MeasuringDevices d SET d.LastSyncedDocumentation = UTC_TIMESTAMP() WHERE d.ID = measuringDeviceID;
END //

-- Column 6 (documentation changed) is NULL when the site has no plans or documentation files.
DROP PROCEDURE IF EXISTS SelectMeasuringDevices //
CREATE PROCEDURE SelectMeasuringDevices(IN siteID BIGINT)
BEGIN
    SELECT d.ID, d.CurrentUnitName, d.CurrentUnitID, d.LastUserID, d.TypeOfPositionSystem, d.LastCommunicated,
        dc.LastChanged, d.LastSyncedDocumentation, g.Longitude, g.Latitude, g.EllipsoidalHeight, d.SoftwareSetup,
        d.GnssType, g.FixType, d.MovedSinceRestart, d.MovedThisDate, d.MovedLastSyncPeriod, d.MovedToday,
        u.UserName
    FROM SiteMeasuringDevices l
    JOIN MeasuringDevices d ON d.ID = l.MeasuringDeviceID
    LEFT JOIN SiteDocumentationChanged dc ON dc.SiteID = l.SiteID
    LEFT JOIN GNSSPositions g ON g.ID = (SELECT MAX(g2.ID) FROM GNSSPositions g2 WHERE g2.MeasuringDeviceID = d.ID)
    LEFT JOIN Users u ON u.ID = d.LastUserID
    WHERE l.SiteID = siteID
    ORDER BY d.ID;
END //

DROP PROCEDURE IF EXISTS sp_GetPositionSystemFromIDCloud //
CREATE PROCEDURE sp_GetPositionSystemFromIDCloud(IN PositioningSystemID BIGINT)
BEGIN
    SELECT d.CurrentUnitName, d.CurrentUnitID, d.LastUserID, d.TypeOfPositionSystem, COALESCE(u.UserName, ''),
        d.LastSyncedDocumentation, dc.LastChanged, d.LastCommunicated, g.Longitude, g.Latitude, g.EllipsoidalHeight,
        g.FixType, d.SoftwareSetup, d.GnssType, d.MovedSinceRestart, d.MovedThisDate, d.MovedLastSyncPeriod,
        d.MovedToday
    FROM MeasuringDevices d
    LEFT JOIN SiteDocumentationChanged dc ON dc.SiteID = d.CurrentSiteID
    LEFT JOIN GNSSPositions g ON g.ID = (SELECT MAX(g2.ID) FROM GNSSPositions g2 WHERE g2.MeasuringDeviceID = d.ID)
    LEFT JOIN Users u ON u.ID = d.LastUserID
    WHERE d.ID = PositioningSystemID;
END //

-- ---------------------------------------------------------------- correction logs

DROP PROCEDURE IF EXISTS InsertCorrectionLog //
CREATE PROCEDURE InsertCorrectionLog(IN physicalFile LONGBLOB, IN coordinatorID BIGINT)
BEGIN
    INSERT INTO CorrectionLogs (CoordinatorID, TimeTaken, PhysicalFile) VALUES (coordinatorID, UTC_TIMESTAMP(), physicalFile);
END //

DROP PROCEDURE IF EXISTS SelectCorrectionLogsTime //
CREATE PROCEDURE SelectCorrectionLogsTime(IN machineID BIGINT)
BEGIN
    SELECT c.TimeTaken FROM CorrectionLogs c WHERE c.CoordinatorID = machineID ORDER BY c.TimeTaken;
END //

DROP PROCEDURE IF EXISTS SelectCompanyFromMachineName //
CREATE PROCEDURE SelectCompanyFromMachineName(IN machineSerialNumber BIGINT)
BEGIN
    SELECT k.CompanyID, c.Name FROM Kits k JOIN Companies c ON c.ID = k.CompanyID
    WHERE k.CoordinatorSerial = machineSerialNumber;
END //

-- Fills the temporary table CompaniesWithAccess: the company, its sub-companies at any depth and the companies
-- that granted it access (also used by the kit and backup lists in 45-backups.sql).
DROP PROCEDURE IF EXISTS FillCompaniesWithAccess //
CREATE PROCEDURE FillCompaniesWithAccess(IN companyID BIGINT)
BEGIN
    DROP TEMPORARY TABLE IF EXISTS CompaniesWithAccess;
    CREATE TEMPORARY TABLE CompaniesWithAccess (ID BIGINT NOT NULL PRIMARY KEY) AS
        WITH RECURSIVE Tree (ID) AS (
            SELECT c.ID FROM Companies c WHERE c.ID = companyID
            UNION SELECT s.ID FROM Companies s JOIN Tree t ON s.CreatedByCompanyID = t.ID)
        SELECT t.ID FROM Tree t
        UNION SELECT a.CompanyIDGivingAccess FROM AccessRightsCompany a WHERE a.CompanyIDGettingAccess = companyID;
END //

-- The logs of the machines whose kit belongs to a company the company has access to.
DROP PROCEDURE IF EXISTS SelectCorrectionLogsWithCompanyAccess //
CREATE PROCEDURE SelectCorrectionLogsWithCompanyAccess(IN companyID BIGINT)
BEGIN
    CALL FillCompaniesWithAccess(companyID);
    SELECT l.CoordinatorID, l.PhysicalFile, l.TimeTaken
    FROM CorrectionLogs l JOIN Kits k ON k.CoordinatorSerial = l.CoordinatorID
    JOIN CompaniesWithAccess a ON a.ID = k.CompanyID
    ORDER BY l.TimeTaken;
END //

DROP PROCEDURE IF EXISTS SelectFileCorrectionLog //
CREATE PROCEDURE SelectFileCorrectionLog(IN machineID BIGINT, IN timeLogTaken DATETIME)
BEGIN
    SELECT c.PhysicalFile FROM CorrectionLogs c WHERE c.CoordinatorID = machineID AND c.TimeTaken = timeLogTaken;
END //

-- ---------------------------------------------------------------- diagnostics

DROP PROCEDURE IF EXISTS InsertSBF //
CREATE PROCEDURE InsertSBF(IN fileName VARCHAR(255), IN VersionNumber VARCHAR(50), IN serialNumberRover VARCHAR(100),
    IN machineID BIGINT, IN userID BIGINT, IN physicalFile LONGBLOB)
BEGIN
    INSERT INTO DebugLogs (MachineID, FileName, PhysicalFile, TimeUpLoaded, UserID, VersionNumber, SerialNumberRover)
    VALUES (machineID, fileName, physicalFile, UTC_TIMESTAMP(), userID, VersionNumber, serialNumberRover);
END //

DROP PROCEDURE IF EXISTS AddDebugLog //
CREATE PROCEDURE AddDebugLog(IN MachineID INT, IN FileName VARCHAR(255), IN File LONGBLOB)
BEGIN
    INSERT INTO DebugLogs (MachineID, FileName, PhysicalFile, TimeUpLoaded) VALUES (MachineID, FileName, File, UTC_TIMESTAMP());
END //

DROP PROCEDURE IF EXISTS SelectAllDebugLogs //
CREATE PROCEDURE SelectAllDebugLogs()
BEGIN
    SELECT d.MachineID, d.TimeUpLoaded, d.FileName, d.PhysicalFile FROM DebugLogs d ORDER BY d.ID;
END //

DROP PROCEDURE IF EXISTS InsertDebugLogsCoordinator //
CREATE PROCEDURE InsertDebugLogsCoordinator(IN coordinatorID BIGINT, IN toLog TEXT, OUT ID BIGINT)
BEGIN
    INSERT INTO HarvesterDebugLogs (CoordinatorID, Message, TimeUpLoaded) VALUES (coordinatorID, toLog, UTC_TIMESTAMP());
    SET ID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS SelectAllHarvesterDebugLogs //
CREATE PROCEDURE SelectAllHarvesterDebugLogs()
BEGIN
    SELECT h.ID, h.CoordinatorID, h.Message, h.TimeUpLoaded FROM HarvesterDebugLogs h ORDER BY h.ID;
END //

DELIMITER ;
