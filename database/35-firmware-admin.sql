-- Firmware and its files, firmware upgrade records, the administrator statistics and the
-- machine-installer download of AdministratorOperations. Called from AdministratorOperations.cs.

DROP TABLE IF EXISTS Firmwares;
CREATE TABLE Firmwares (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    HardwareModel SMALLINT NOT NULL,
    VersionNumber VARCHAR(100) NOT NULL,
    TimeUploaded DATETIME(3) NOT NULL,
    Importance SMALLINT NOT NULL,
    KEY (HardwareModel)
);

DROP TABLE IF EXISTS FirmwareFiles;
CREATE TABLE FirmwareFiles (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    FirmwareID BIGINT NOT NULL,
    FileName VARCHAR(255) NOT NULL,
    PlaceInSequence SMALLINT NOT NULL,
    File LONGBLOB NOT NULL,
    KEY (FirmwareID)
);

-- One row per upgrade of a rover, and one list row per component with the version it now runs.
DROP TABLE IF EXISTS FirmwareUpgrades;
CREATE TABLE FirmwareUpgrades (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    RoverSerialNumber VARCHAR(100) NOT NULL,
    TimeUpgraded DATETIME(3) NOT NULL
);

DROP TABLE IF EXISTS FirmwareUpgradeList;
CREATE TABLE FirmwareUpgradeList (
    FirmwareUpgradeID BIGINT NOT NULL,
    FirmwareVersionNumber VARCHAR(100) NOT NULL,
    HardwareModel SMALLINT NOT NULL,
    KEY (FirmwareUpgradeID)
);

-- Values that GetDataBaseAndServerInfo shows when rows are present; no job of the library fills them.
DROP TABLE IF EXISTS FareClassCalculations;
CREATE TABLE FareClassCalculations (
    Name VARCHAR(255) NOT NULL,
    Code VARCHAR(50) NOT NULL,
    SpeedFactor VARCHAR(50) NOT NULL,
    BusStops INT NOT NULL
);

DROP TABLE IF EXISTS MiscDataBaseInfo;
CREATE TABLE MiscDataBaseInfo (
    SpeedFactor INT NOT NULL,
    AverageSpeedFactorWeight INT NOT NULL,
    SpeedFactorDecrease INT NOT NULL,
    ForegroundCountDownDecrease INT NOT NULL,
    BackgroundCountDownDecrease INT NOT NULL,
    LoggingTimeFactorChange INT NOT NULL,
    TransmitInterval INT NOT NULL
);

DELIMITER //

-- Firmware

DROP PROCEDURE IF EXISTS FirmwareInsert //
CREATE PROCEDURE FirmwareInsert(IN HardwareModel SMALLINT, IN FirmwareVersionNumber VARCHAR(100),
    IN Importance SMALLINT, OUT FirmwareID BIGINT)
BEGIN
    INSERT INTO Firmwares (HardwareModel, VersionNumber, TimeUploaded, Importance)
    VALUES (HardwareModel, FirmwareVersionNumber, UTC_TIMESTAMP(3), Importance);
    SET FirmwareID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS FirmwareFilesInsert //
CREATE PROCEDURE FirmwareFilesInsert(IN FirmwareID BIGINT, IN FileName VARCHAR(255), IN PlaceInSequence SMALLINT,
    IN File LONGBLOB)
BEGIN
    INSERT INTO FirmwareFiles (FirmwareID, FileName, PlaceInSequence, File)
    VALUES (FirmwareID, FileName, PlaceInSequence, File);
END //

DROP PROCEDURE IF EXISTS SelectAllFirmwares //
CREATE PROCEDURE SelectAllFirmwares()
BEGIN
    SELECT f.ID, f.HardwareModel, f.VersionNumber, f.TimeUploaded, f.Importance FROM Firmwares f ORDER BY f.ID;
END //

DROP PROCEDURE IF EXISTS SelectAllFirmwaresForModel //
CREATE PROCEDURE SelectAllFirmwaresForModel(IN HardwareModel SMALLINT)
BEGIN
    SELECT f.ID, f.VersionNumber, f.TimeUploaded, f.Importance
    FROM Firmwares f WHERE f.HardwareModel = HardwareModel ORDER BY f.ID;
END //

DROP PROCEDURE IF EXISTS SelectFirmwareFilesForID //
CREATE PROCEDURE SelectFirmwareFilesForID(IN FirmwareID BIGINT)
BEGIN
    SELECT f.FileName, f.PlaceInSequence, f.File
    FROM FirmwareFiles f WHERE f.FirmwareID = FirmwareID ORDER BY f.PlaceInSequence, f.ID;
END //

DROP PROCEDURE IF EXISTS FirmwareUpgradedInsert //
CREATE PROCEDURE FirmwareUpgradedInsert(IN RoverSerialNumber VARCHAR(100), OUT FirmwareUpgradeID BIGINT)
BEGIN
    INSERT INTO FirmwareUpgrades (RoverSerialNumber, TimeUpgraded) VALUES (RoverSerialNumber, UTC_TIMESTAMP(3));
    SET FirmwareUpgradeID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS FirmwareUpgradedListInsert //
CREATE PROCEDURE FirmwareUpgradedListInsert(IN FirmwareUpgradeID BIGINT, IN FirmwareVersionNumber VARCHAR(100),
    IN HardwareModel SMALLINT)
BEGIN
    INSERT INTO FirmwareUpgradeList (FirmwareUpgradeID, FirmwareVersionNumber, HardwareModel)
    VALUES (FirmwareUpgradeID, FirmwareVersionNumber, HardwareModel);
END //

-- Machine installers stored by SoftwareUpdateOperationsZalriViaMachines.InsertOfficeUpdate
-- (table ZalriViaOfficeFilesVersions, database/70-updates.sql): the regular Windows one and the
-- Windows CE (reuse PC) one.

DROP PROCEDURE IF EXISTS SelectZalriViaSoftwareUpdateFiles //
CREATE PROCEDURE SelectZalriViaSoftwareUpdateFiles(IN SoftwareUpdateID BIGINT, IN MachineID INT)
BEGIN
    SELECT v.InstallationFile FROM ZalriViaOfficeFilesVersions v WHERE v.ID = SoftwareUpdateID AND v.WindowsCE = 0;
END //

DROP PROCEDURE IF EXISTS SelectZalriViaSoftwareUpdateFilesForReusePC //
CREATE PROCEDURE SelectZalriViaSoftwareUpdateFilesForReusePC(IN SoftwareUpdateID BIGINT, IN MachineID INT)
BEGIN
    SELECT v.InstallationFile FROM ZalriViaOfficeFilesVersions v WHERE v.ID = SoftwareUpdateID AND v.WindowsCE = 1;
END //

-- Administrator statistics

DROP PROCEDURE IF EXISTS SelectAllCultureCodesListedInCompanies //
CREATE PROCEDURE SelectAllCultureCodesListedInCompanies()
BEGIN
    SELECT DISTINCT c.Country FROM Companies c WHERE c.Deleted = FALSE AND c.Country <> '' ORDER BY c.Country;
END //

DROP PROCEDURE IF EXISTS SelectFareClassCalculation //
CREATE PROCEDURE SelectFareClassCalculation()
BEGIN
    SELECT f.Name, f.Code, f.SpeedFactor, f.BusStops FROM FareClassCalculations f ORDER BY f.Name;
END //

-- From MariaDB's own catalogue: columns 0-2 are not shown; 3 is the size of this database in
-- MB, 4 the server's host name, 5 the database name.
DROP PROCEDURE IF EXISTS SelectDataBaseServerInfo //
CREATE PROCEDURE SelectDataBaseServerInfo()
BEGIN
    SELECT VERSION() AS ServerVersion, @@character_set_database AS CharacterSet, @@collation_database AS Collation,
        CAST(IFNULL(SUM(t.DATA_LENGTH + t.INDEX_LENGTH), 0) / 1048576 AS DECIMAL(18, 2)) AS SizeMB,
        @@hostname AS ServerName, DATABASE() AS DataBaseName
    FROM information_schema.TABLES t WHERE t.TABLE_SCHEMA = DATABASE();
END //

DROP PROCEDURE IF EXISTS SelectMiscDataBaseInfo //
CREATE PROCEDURE SelectMiscDataBaseInfo()
BEGIN
    SELECT m.SpeedFactor, m.AverageSpeedFactorWeight, m.SpeedFactorDecrease, m.ForegroundCountDownDecrease,
        m.BackgroundCountDownDecrease, m.LoggingTimeFactorChange, m.TransmitInterval
    FROM MiscDataBaseInfo m;
END //

-- Counts of the companies of one country that are not deleted, and of their users, sites,
-- plans, documentations, backups and kits. Column 1 is the total age of those users' accounts
-- in seconds (the caller shows it divided by the number of users).
DROP PROCEDURE IF EXISTS SelectDataBaseQuantityMetricsForCountry //
CREATE PROCEDURE SelectDataBaseQuantityMetricsForCountry(IN CountryCode VARCHAR(100))
BEGIN
    DECLARE nUsers, nCompanies, nSites, nPlans, nDocumentations, nBackups, nKits INT;
    DECLARE nSeconds BIGINT;
    SELECT COUNT(*), IFNULL(SUM(TIMESTAMPDIFF(SECOND, u.TimeCreated, UTC_TIMESTAMP())), 0) INTO nUsers, nSeconds
    FROM Users u JOIN Companies c ON c.ID = u.CompanyID
    WHERE c.Country = CountryCode AND c.Deleted = FALSE AND u.Deleted = FALSE;
    SELECT COUNT(*) INTO nCompanies FROM Companies c WHERE c.Country = CountryCode AND c.Deleted = FALSE;
    SELECT COUNT(*) INTO nSites FROM Sites s JOIN Companies c ON c.ID = s.CompanyID
    WHERE c.Country = CountryCode AND c.Deleted = FALSE;
    SELECT COUNT(*) INTO nPlans FROM Plans p JOIN Sites s ON s.ID = p.SiteID JOIN Companies c ON c.ID = s.CompanyID
    WHERE c.Country = CountryCode AND c.Deleted = FALSE;
    SELECT COUNT(*) INTO nDocumentations FROM Documentations d JOIN Sites s ON s.ID = d.SiteID
    JOIN Companies c ON c.ID = s.CompanyID WHERE c.Country = CountryCode AND c.Deleted = FALSE;
    SELECT COUNT(*) INTO nBackups FROM Backups b JOIN Companies c ON c.ID = b.CompanyID
    WHERE c.Country = CountryCode AND c.Deleted = FALSE;
    SELECT COUNT(*) INTO nKits FROM Kits k JOIN Companies c ON c.ID = k.CompanyID
    WHERE c.Country = CountryCode AND c.Deleted = FALSE;
    SELECT nUsers AS Users, nSeconds AS Seconds, nCompanies AS Companies, nSites AS Sites, nPlans AS Plans,
        nDocumentations AS Documentations, nBackups AS Backups, nKits AS Kits;
END //

DELIMITER ;
