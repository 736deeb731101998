-- Hardware setups, hardware (field computers), sensors with their final control, NMEA
-- statistics and the licences of positioning computers.

DROP TABLE IF EXISTS HardwareSetups;
CREATE TABLE HardwareSetups (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    HardwareSetupType SMALLINT NOT NULL,
    CompanyOwnerID BIGINT NOT NULL,
    CreatedByUserID BIGINT NOT NULL,
    TimeCreated DATETIME NOT NULL
);
-- The fixed setups the code gives field computers by computer type (14 to 18).
INSERT INTO HardwareSetups (ID, HardwareSetupType, CompanyOwnerID, CreatedByUserID, TimeCreated) VALUES
    (14, 0, 0, 0, UTC_TIMESTAMP()), (15, 0, 0, 0, UTC_TIMESTAMP()), (16, 0, 0, 0, UTC_TIMESTAMP()),
    (17, 0, 0, 0, UTC_TIMESTAMP()), (18, 0, 0, 0, UTC_TIMESTAMP());

DROP TABLE IF EXISTS HardwareSetupLanguages;
CREATE TABLE HardwareSetupLanguages (
    HardwareSetupID BIGINT NOT NULL,
    NameCulture VARCHAR(20) NOT NULL,
    DisplayName VARCHAR(255) NOT NULL,
    PRIMARY KEY (HardwareSetupID, NameCulture)
);

DROP TABLE IF EXISTS HardwareSetupSubUnits;
CREATE TABLE HardwareSetupSubUnits (
    HardwareSetupID BIGINT NOT NULL,
    SubUnitID BIGINT NOT NULL
);

DROP TABLE IF EXISTS HardwareSetupContactPersons;
CREATE TABLE HardwareSetupContactPersons (
    HardwareSetupID BIGINT NOT NULL,
    UserID BIGINT NOT NULL
);

DROP TABLE IF EXISTS HardwareSetupPartNumbers;
CREATE TABLE HardwareSetupPartNumbers (
    HardwareSetupID BIGINT NOT NULL,
    PartNumberKey BIGINT NOT NULL,
    PartNumber VARCHAR(255) NOT NULL,
    PRIMARY KEY (HardwareSetupID, PartNumberKey)
);

DROP TABLE IF EXISTS HardwareSetupDocuments;
CREATE TABLE HardwareSetupDocuments (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    HardwareSetupID BIGINT NOT NULL,
    FileName VARCHAR(260) NOT NULL,
    SupportingDocument LONGBLOB NOT NULL
);

-- One row per field computer, found by its MAC address (UniqueID). A NULL LicenseLevel is
-- unlicensed.
DROP TABLE IF EXISTS Hardware;
CREATE TABLE Hardware (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    UniqueID VARCHAR(100) NOT NULL UNIQUE,
    HardwareSetupID BIGINT NOT NULL,
    SerialNumber VARCHAR(100) NOT NULL,
    Status SMALLINT NOT NULL,
    CompanyOwnerID BIGINT NOT NULL,
    CreatedByUserID BIGINT NOT NULL,
    TimeCreated DATETIME NOT NULL,
    LastCoordinator BIGINT NULL,
    LicenseLevel TINYINT UNSIGNED NULL,
    RentalKit BOOLEAN NULL,
    CompanyRenterID BIGINT NULL
);

-- Computers left out of the licence list.
DROP TABLE IF EXISTS LicenseExcludedHardware;
CREATE TABLE LicenseExcludedHardware (
    HardwareID INT NOT NULL
);

DROP TABLE IF EXISTS LicensePayHistory;
CREATE TABLE LicensePayHistory (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    HardwareID BIGINT NOT NULL,
    CompanyPaidToID BIGINT NOT NULL,
    LevelPaidFor INT NOT NULL,
    Year INT NOT NULL,
    TimeChanged DATETIME NOT NULL,
    ChangedByUserID BIGINT NOT NULL
);

DROP TABLE IF EXISTS HardwareOwnerChanges;
CREATE TABLE HardwareOwnerChanges (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    HardwareID BIGINT NOT NULL,
    CompanyOwnerID BIGINT NOT NULL,
    ChangedByUserID BIGINT NOT NULL,
    TimeChanged DATETIME NOT NULL,
    Password VARCHAR(255) NOT NULL,
    MasterPassword VARCHAR(255) NOT NULL,
    Nocode VARCHAR(255) NOT NULL,
    Noname VARCHAR(255) NOT NULL
);

DROP TABLE IF EXISTS NoNMEAStatistics;
CREATE TABLE NoNMEAStatistics (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    MacAddress VARCHAR(100) NOT NULL,
    CoordinatorSerial BIGINT NOT NULL,
    Version VARCHAR(43) NOT NULL,
    RoverSerialNumber VARCHAR(100) NOT NULL,
    TimeSinceComputerOpened DOUBLE NOT NULL,
    TimeRegistered DATETIME NOT NULL
);

DROP TABLE IF EXISTS Sensors;
CREATE TABLE Sensors (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    SerialNumber INT NOT NULL UNIQUE,
    SensorType SMALLINT NOT NULL,
    Firmware VARCHAR(43) NOT NULL DEFAULT '',
    FirstRegistered DATETIME NOT NULL
);

DROP TABLE IF EXISTS FinalControls;
CREATE TABLE FinalControls (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    CaseNumber BIGINT NOT NULL,
    CoordinatorSerial BIGINT NOT NULL,
    BoomSerial BIGINT NOT NULL,
    ArmSerial BIGINT NOT NULL,
    BucketSerial BIGINT NOT NULL,
    PitchRollSerial BIGINT NOT NULL,
    ComputerSerial VARCHAR(100) NOT NULL,
    TimeDone DATETIME NOT NULL
);

DELIMITER //

-- Hardware setups.
DROP PROCEDURE IF EXISTS InsertNewHardwareSetup //
CREATE PROCEDURE InsertNewHardwareSetup(OUT HardwareSetupID BIGINT, IN HardwareSetupType SMALLINT, IN Eierkode BIGINT, IN CreatedByUserID BIGINT)
BEGIN
    INSERT INTO HardwareSetups (HardwareSetupType, CompanyOwnerID, CreatedByUserID, TimeCreated)
    VALUES (HardwareSetupType, Eierkode, CreatedByUserID, UTC_TIMESTAMP());
    SET HardwareSetupID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS UpdateHardwareSetup //
CREATE PROCEDURE UpdateHardwareSetup(IN HardwareSetupID BIGINT, IN HardwareSetupType SMALLINT, IN Eierkode BIGINT, IN CreatedByUserID BIGINT)
BEGIN
    UPDATE HardwareSetups hs SET hs.HardwareSetupType = HardwareSetupType, hs.CompanyOwnerID = Eierkode, hs.CreatedByUserID = CreatedByUserID
    WHERE hs.ID = HardwareSetupID;
END //

DROP PROCEDURE IF EXISTS InsertNewHardwareSetupLanguage //
CREATE PROCEDURE InsertNewHardwareSetupLanguage(IN HardwareSetupID BIGINT, IN NameCulture VARCHAR(20), IN DisplayName VARCHAR(255))
BEGIN
    INSERT INTO HardwareSetupLanguages (HardwareSetupID, NameCulture, DisplayName) VALUES (HardwareSetupID, NameCulture, DisplayName);
END //

DROP PROCEDURE IF EXISTS InsertNewHardwareSetupSubUnit //
CREATE PROCEDURE InsertNewHardwareSetupSubUnit(IN HardwareSetupID BIGINT, IN IDSubUnit BIGINT)
BEGIN
    INSERT INTO HardwareSetupSubUnits (HardwareSetupID, SubUnitID) VALUES (HardwareSetupID, IDSubUnit);
END //

DROP PROCEDURE IF EXISTS InsertNewHardwareSetupContactPerson //
CREATE PROCEDURE InsertNewHardwareSetupContactPerson(IN HardwareSetupID BIGINT, IN UserID BIGINT)
BEGIN
    INSERT INTO HardwareSetupContactPersons (HardwareSetupID, UserID) VALUES (HardwareSetupID, UserID);
END //

DROP PROCEDURE IF EXISTS InsertNewHardwareSetupPartNumber //
CREATE PROCEDURE InsertNewHardwareSetupPartNumber(IN HardwareSetupID BIGINT, IN Eierkode BIGINT, IN PartNumber VARCHAR(255))
BEGIN
    INSERT INTO HardwareSetupPartNumbers (HardwareSetupID, PartNumberKey, PartNumber) VALUES (HardwareSetupID, Eierkode, PartNumber);
END //

DROP PROCEDURE IF EXISTS InsertNewHardwareSetupDocument //
CREATE PROCEDURE InsertNewHardwareSetupDocument(IN HardwareSetupID BIGINT, IN FileName VARCHAR(260), IN SupportingDocument LONGBLOB)
BEGIN
    INSERT INTO HardwareSetupDocuments (HardwareSetupID, FileName, SupportingDocument) VALUES (HardwareSetupID, FileName, SupportingDocument);
END //

DROP PROCEDURE IF EXISTS SelectAllHardwareSetups //
CREATE PROCEDURE SelectAllHardwareSetups()
BEGIN
    SELECT hs.ID, hs.HardwareSetupType, hs.CompanyOwnerID, hs.CreatedByUserID, hs.TimeCreated, COALESCE(c.Name, '') AS CompanyName
    FROM HardwareSetups hs LEFT JOIN Companies c ON c.ID = hs.CompanyOwnerID ORDER BY hs.ID;
END //

-- Eierkode holds the setup ID as text.
DROP PROCEDURE IF EXISTS SelectOneHardwareSetup //
CREATE PROCEDURE SelectOneHardwareSetup(IN Eierkode VARCHAR(20))
BEGIN
    SELECT hs.HardwareSetupType, hs.CompanyOwnerID, hs.CreatedByUserID, hs.TimeCreated, COALESCE(c.Name, '') AS CompanyName
    FROM HardwareSetups hs LEFT JOIN Companies c ON c.ID = hs.CompanyOwnerID WHERE hs.ID = Eierkode;
END //

-- Setups owned by the company, by its sub-companies, or by companies that gave it access.
DROP PROCEDURE IF EXISTS GetAllHardwareSetupsWhereCompnayHaveAccessrights //
CREATE PROCEDURE GetAllHardwareSetupsWhereCompnayHaveAccessrights(IN CompanyID BIGINT)
BEGIN
    SELECT hs.ID FROM HardwareSetups hs
    WHERE hs.CompanyOwnerID = CompanyID
       OR hs.CompanyOwnerID IN (SELECT c.ID FROM Companies c WHERE c.CreatedByCompanyID = CompanyID)
       OR hs.CompanyOwnerID IN (SELECT a.CompanyIDGivingAccess FROM AccessRightsCompany a WHERE a.CompanyIDGettingAccess = CompanyID)
    ORDER BY hs.ID;
END //

DROP PROCEDURE IF EXISTS SelectTextFromHardwareSetupLanguage //
CREATE PROCEDURE SelectTextFromHardwareSetupLanguage(IN HardwareSetupID BIGINT)
BEGIN
    SELECT l.NameCulture, l.DisplayName FROM HardwareSetupLanguages l WHERE l.HardwareSetupID = HardwareSetupID;
END //

DROP PROCEDURE IF EXISTS SelectPartNumberFromHardwareSetupPartNumber //
CREATE PROCEDURE SelectPartNumberFromHardwareSetupPartNumber(IN HardwareSetupID BIGINT)
BEGIN
    SELECT p.PartNumberKey, p.PartNumber FROM HardwareSetupPartNumbers p WHERE p.HardwareSetupID = HardwareSetupID;
END //

-- Hardware, with its setup's name in the culture asked for (NULL when there is none).
DROP PROCEDURE IF EXISTS SelectAllHardware //
CREATE PROCEDURE SelectAllHardware(IN NameCulture VARCHAR(20))
BEGIN
    SELECT h.ID, h.UniqueID, h.HardwareSetupID, h.SerialNumber, h.Status, l.DisplayName, hs.HardwareSetupType
    FROM Hardware h
    JOIN HardwareSetups hs ON hs.ID = h.HardwareSetupID
    LEFT JOIN HardwareSetupLanguages l ON l.HardwareSetupID = h.HardwareSetupID AND l.NameCulture = NameCulture
    ORDER BY h.ID;
END //

-- Field computers. A computer first seen is stored without a licence; the level is
-- returned only when one has been set.
DROP PROCEDURE IF EXISTS UpsertIncomingMachineGetsLicense //
CREATE PROCEDURE UpsertIncomingMachineGetsLicense(IN IDHardwareSetup BIGINT, IN MacAddress VARCHAR(100), IN SerialNumer VARCHAR(100),
    IN HardwareStatus SMALLINT, IN UserID BIGINT, IN CompanyID BIGINT, IN CoordinatorSerial BIGINT)
BEGIN
    INSERT INTO Hardware (UniqueID, HardwareSetupID, SerialNumber, Status, CompanyOwnerID, CreatedByUserID, TimeCreated, LastCoordinator)
    VALUES (MacAddress, IDHardwareSetup, SerialNumer, HardwareStatus, CompanyID, UserID, UTC_TIMESTAMP(), CoordinatorSerial)
    ON DUPLICATE KEY UPDATE LastCoordinator = VALUES(LastCoordinator);
    SELECT h.LicenseLevel FROM Hardware h WHERE h.UniqueID = MacAddress AND h.LicenseLevel IS NOT NULL;
END //

DROP PROCEDURE IF EXISTS UpsertSetFieldComputerFromNoNMEADataGrabber //
CREATE PROCEDURE UpsertSetFieldComputerFromNoNMEADataGrabber(IN MacAddress VARCHAR(100), IN CoordinatorSerial BIGINT, IN Version VARCHAR(43),
    IN SerialNumer VARCHAR(100), IN TimeSinceComputerOpenened DOUBLE)
BEGIN
    INSERT INTO NoNMEAStatistics (MacAddress, CoordinatorSerial, Version, RoverSerialNumber, TimeSinceComputerOpened, TimeRegistered)
    VALUES (MacAddress, CoordinatorSerial, Version, SerialNumer, TimeSinceComputerOpenened, UTC_TIMESTAMP());
    UPDATE Hardware h SET h.LastCoordinator = CoordinatorSerial WHERE h.UniqueID = MacAddress;
END //

DROP PROCEDURE IF EXISTS UpdateComputerSerial //
CREATE PROCEDURE UpdateComputerSerial(IN MacAddress VARCHAR(100), IN SerialNumer VARCHAR(100))
BEGIN
    UPDATE Hardware h SET h.SerialNumber = SerialNumer WHERE h.UniqueID = MacAddress;
END //

-- Licences of positioning computers.
DROP PROCEDURE IF EXISTS SelectExcludeLicensePositioningComputer //
CREATE PROCEDURE SelectExcludeLicensePositioningComputer()
BEGIN
    SELECT e.HardwareID FROM LicenseExcludedHardware e;
END //

-- Computers owned by the company or its sub-companies, or rented to it; the dealer is the
-- company that created the owner.
DROP PROCEDURE IF EXISTS SelectPositioningComputerLicenses //
CREATE PROCEDURE SelectPositioningComputerLicenses(IN CompanyID BIGINT)
BEGIN
    SELECT h.ID, h.UniqueID, h.CompanyOwnerID, COALESCE(c.Name, '') AS CompanyOwnerName, h.TimeCreated,
           h.LicenseLevel, h.LastCoordinator, h.RentalKit, h.CompanyRenterID, COALESCE(d.Name, '') AS DealerCompany
    FROM Hardware h
    LEFT JOIN Companies c ON c.ID = h.CompanyOwnerID
    LEFT JOIN Companies d ON d.ID = c.CreatedByCompanyID
    WHERE h.CompanyOwnerID = CompanyID OR c.CreatedByCompanyID = CompanyID OR h.CompanyRenterID = CompanyID
    ORDER BY h.UniqueID, h.ID;
END //

DROP PROCEDURE IF EXISTS SelectLicensePayHistory //
CREATE PROCEDURE SelectLicensePayHistory(IN Hardwareid BIGINT)
BEGIN
    SELECT p.CompanyPaidToID, p.LevelPaidFor, p.Year, p.TimeChanged, p.ChangedByUserID,
           COALESCE(c.Name, '') AS CompanyNamePaidTo, COALESCE(u.UserName, '') AS UserNameChanged
    FROM LicensePayHistory p
    LEFT JOIN Companies c ON c.ID = p.CompanyPaidToID
    LEFT JOIN Users u ON u.ID = p.ChangedByUserID
    WHERE p.HardwareID = Hardwareid ORDER BY p.ID;
END //

-- Sets the licence and records it in the pay history, paid to the changing user's company, for a computer that exists.
DROP PROCEDURE IF EXISTS ChangeLicensePositioningComputer //
CREATE PROCEDURE ChangeLicensePositioningComputer(IN Hardwareid BIGINT, IN UserID BIGINT, IN ZalriViaLicenseLevel TINYINT UNSIGNED,
    IN RentalKit BOOLEAN, IN CompanyRenter BIGINT)
BEGIN
    UPDATE Hardware h SET h.LicenseLevel = ZalriViaLicenseLevel, h.RentalKit = RentalKit, h.CompanyRenterID = CompanyRenter
    WHERE h.ID = Hardwareid;
    INSERT INTO LicensePayHistory (HardwareID, CompanyPaidToID, LevelPaidFor, Year, TimeChanged, ChangedByUserID)
    SELECT Hardwareid, COALESCE((SELECT u.CompanyID FROM Users u WHERE u.ID = UserID), 0), ZalriViaLicenseLevel,
           YEAR(UTC_TIMESTAMP()), UTC_TIMESTAMP(), UserID FROM Hardware h WHERE h.ID = Hardwareid;
END //

DROP PROCEDURE IF EXISTS UpdateOwnerPositioningComputer //
CREATE PROCEDURE UpdateOwnerPositioningComputer(IN Hardwareid BIGINT, IN Eierkode BIGINT, IN UserID BIGINT, IN Password VARCHAR(255),
    IN MasterPassword VARCHAR(255), IN Nocode VARCHAR(255), IN Noname VARCHAR(255), IN ZalriViaNewUserStatus SMALLINT)
BEGIN
    UPDATE Hardware h SET h.CompanyOwnerID = Eierkode, h.Status = ZalriViaNewUserStatus WHERE h.ID = Hardwareid;
    INSERT INTO HardwareOwnerChanges (HardwareID, CompanyOwnerID, ChangedByUserID, TimeChanged, Password, MasterPassword, Nocode, Noname)
    VALUES (Hardwareid, Eierkode, UserID, UTC_TIMESTAMP(), Password, MasterPassword, Nocode, Noname);
END //

-- Sensors and their final control.
DROP PROCEDURE IF EXISTS InsertOrUpdateHardwareSensor //
CREATE PROCEDURE InsertOrUpdateHardwareSensor(IN SensorSerial BIGINT, IN TimeRegistered DATETIME, IN SensorType SMALLINT)
BEGIN
    INSERT INTO Sensors (SerialNumber, SensorType, FirstRegistered) VALUES (SensorSerial, SensorType, TimeRegistered)
    ON DUPLICATE KEY UPDATE SensorType = VALUES(SensorType);
END //

DROP PROCEDURE IF EXISTS InsertZalriViaFinalControl //
CREATE PROCEDURE InsertZalriViaFinalControl(IN FinalControlCaseNumber BIGINT, IN CoordinatorSerial BIGINT, IN BoomSerial BIGINT,
    IN ArmSerial BIGINT, IN BucketSerial BIGINT, IN PitchRollSerial BIGINT, IN ComputerSerial VARCHAR(100))
BEGIN
    INSERT INTO FinalControls (CaseNumber, CoordinatorSerial, BoomSerial, ArmSerial, BucketSerial, PitchRollSerial, ComputerSerial, TimeDone)
    VALUES (FinalControlCaseNumber, CoordinatorSerial, BoomSerial, ArmSerial, BucketSerial, PitchRollSerial, ComputerSerial, UTC_TIMESTAMP());
END //

-- Each sensor with its latest final control, if any.
DROP PROCEDURE IF EXISTS SelectAllSensors //
CREATE PROCEDURE SelectAllSensors()
BEGIN
    SELECT s.ID, s.SerialNumber, s.SensorType, s.Firmware, s.FirstRegistered, fc.ID, fc.CaseNumber, fc.TimeDone
    FROM Sensors s
    LEFT JOIN FinalControls fc ON fc.ID = (SELECT MAX(f.ID) FROM FinalControls f
        WHERE s.SerialNumber IN (f.CoordinatorSerial, f.BoomSerial, f.ArmSerial, f.BucketSerial, f.PitchRollSerial))
    ORDER BY s.ID;
END //

DELIMITER ;
