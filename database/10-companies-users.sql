-- Companies, users and access rights: the core tables and the stored procedures of
-- AccessOperations, CompanyOperations and UserOperations (MariaDB).
-- A user's seven rights in the own company are kept in the Users row; the user's
-- AccessRightID is the user's own ID.

DROP TABLE IF EXISTS Companies;
CREATE TABLE Companies (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Name VARCHAR(255) NOT NULL DEFAULT '',
    Country VARCHAR(100) NOT NULL DEFAULT '',
    AddressLineOne VARCHAR(255) NOT NULL DEFAULT '',
    AddressLineTwo VARCHAR(255) NOT NULL DEFAULT '',
    AddressLineThree VARCHAR(255) NOT NULL DEFAULT '',
    EMailAddress VARCHAR(255) NOT NULL DEFAULT '',
    PhoneNumber VARCHAR(100) NOT NULL DEFAULT '',
    HomePage VARCHAR(255) NOT NULL DEFAULT '',
    Deleted BOOLEAN NOT NULL DEFAULT FALSE,
    TimeCreated DATETIME NOT NULL,
    CreatedByCompanyID BIGINT NOT NULL DEFAULT 0,
    CompanyType SMALLINT NOT NULL DEFAULT 0,
    KEY (Name),
    KEY (CreatedByCompanyID)
);

DROP TABLE IF EXISTS Users;
CREATE TABLE Users (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyID BIGINT NOT NULL,
    UserName VARCHAR(255) NOT NULL,
    Password VARCHAR(255) COLLATE utf8mb4_bin NOT NULL DEFAULT '',
    FirstName VARCHAR(255) NOT NULL DEFAULT '',
    FamilyName VARCHAR(255) NOT NULL DEFAULT '',
    Country VARCHAR(100) NOT NULL DEFAULT '',
    AddressLineOne VARCHAR(255) NOT NULL DEFAULT '',
    AddressLineTwo VARCHAR(255) NOT NULL DEFAULT '',
    AddressLineThree VARCHAR(255) NOT NULL DEFAULT '',
    EMailAdress VARCHAR(255) NOT NULL DEFAULT '',
    OfficePhoneNumber VARCHAR(100) NOT NULL DEFAULT '',
    CellPhoneNumber VARCHAR(100) NOT NULL DEFAULT '',
    UserType SMALLINT NOT NULL DEFAULT 0,
    AdministrativeContactPerson BOOLEAN NOT NULL DEFAULT FALSE,
    TechnicalContactPerson BOOLEAN NOT NULL DEFAULT FALSE,
    Deleted BOOLEAN NOT NULL DEFAULT FALSE,
    TimeCreated DATETIME NOT NULL,
    LastLoggedIn DATETIME NOT NULL DEFAULT '1753-01-01 00:00:00',
    NumberOfTimesLoggedIn BIGINT NOT NULL DEFAULT 0,
    LastTimeMessagesRead DATETIME NOT NULL DEFAULT '1753-01-01 00:00:00',
    SiteAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpLoadPlanFiles BOOLEAN NOT NULL DEFAULT FALSE,
    UserAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    CompanyAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpdatesAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpLoadDocumentation BOOLEAN NOT NULL DEFAULT FALSE,
    ReadFiles BOOLEAN NOT NULL DEFAULT FALSE,
    KEY (UserName),
    KEY (CompanyID)
);

DROP TABLE IF EXISTS AccessRightsUser;
CREATE TABLE AccessRightsUser (
    CompanyIDGivingAccess BIGINT NOT NULL,
    UserIDGettingAccess BIGINT NOT NULL,
    SiteAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpLoadPlanFiles BOOLEAN NOT NULL DEFAULT FALSE,
    UserAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    CompanyAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpdatesAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpLoadDocumentation BOOLEAN NOT NULL DEFAULT FALSE,
    ReadFiles BOOLEAN NOT NULL DEFAULT FALSE,
    KEY (CompanyIDGivingAccess),
    KEY (UserIDGettingAccess)
);

DROP TABLE IF EXISTS AccessRightsCompany;
CREATE TABLE AccessRightsCompany (
    CompanyIDGivingAccess BIGINT NOT NULL,
    CompanyIDGettingAccess BIGINT NOT NULL,
    SiteAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpLoadPlanFiles BOOLEAN NOT NULL DEFAULT FALSE,
    UserAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    CompanyAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpdatesAdministration BOOLEAN NOT NULL DEFAULT FALSE,
    UpLoadDocumentation BOOLEAN NOT NULL DEFAULT FALSE,
    ReadFiles BOOLEAN NOT NULL DEFAULT FALSE,
    KEY (CompanyIDGivingAccess),
    KEY (CompanyIDGettingAccess)
);

DELIMITER //

-- ---------------------------------------------------------------- AccessOperations

DROP PROCEDURE IF EXISTS CreateAccessRightsUser //
CREATE PROCEDURE CreateAccessRightsUser(IN CompanyIDGivingAccess BIGINT, IN UserIDGettingAccess BIGINT,
    IN SiteAdministration BOOLEAN, IN UpLoadPlanFiles BOOLEAN, IN UserAdministration BOOLEAN,
    IN CompanyAdministration BOOLEAN, IN UpdatesAdministration BOOLEAN, IN UpLoadDocumentation BOOLEAN,
    IN ReadFiles BOOLEAN)
BEGIN
    INSERT INTO AccessRightsUser (CompanyIDGivingAccess, UserIDGettingAccess, SiteAdministration, UpLoadPlanFiles,
        UserAdministration, CompanyAdministration, UpdatesAdministration, UpLoadDocumentation, ReadFiles)
    VALUES (CompanyIDGivingAccess, UserIDGettingAccess, SiteAdministration, UpLoadPlanFiles,
        UserAdministration, CompanyAdministration, UpdatesAdministration, UpLoadDocumentation, ReadFiles);
END //

DROP PROCEDURE IF EXISTS CreateAccessRightsCompany //
CREATE PROCEDURE CreateAccessRightsCompany(IN CompanyIDGivingAccess BIGINT, IN CompanyIDGettingAccess BIGINT,
    IN SiteAdministration BOOLEAN, IN UpLoadPlanFiles BOOLEAN, IN UserAdministration BOOLEAN,
    IN CompanyAdministration BOOLEAN, IN UpdatesAdministration BOOLEAN, IN UpLoadDocumentation BOOLEAN,
    IN ReadFiles BOOLEAN)
BEGIN
    INSERT INTO AccessRightsCompany (CompanyIDGivingAccess, CompanyIDGettingAccess, SiteAdministration, UpLoadPlanFiles,
        UserAdministration, CompanyAdministration, UpdatesAdministration, UpLoadDocumentation, ReadFiles)
    VALUES (CompanyIDGivingAccess, CompanyIDGettingAccess, SiteAdministration, UpLoadPlanFiles,
        UserAdministration, CompanyAdministration, UpdatesAdministration, UpLoadDocumentation, ReadFiles);
END //

-- The grants a company has given: users first, then companies.
DROP PROCEDURE IF EXISTS GetAccessRightsCompany //
CREATE PROCEDURE GetAccessRightsCompany(IN CompanyID BIGINT)
BEGIN
    SELECT u.ID, u.FirstName, u.CompanyID, a.SiteAdministration, a.UpLoadPlanFiles, a.UserAdministration,
        a.CompanyAdministration, a.UpdatesAdministration, a.UpLoadDocumentation, a.ReadFiles
    FROM AccessRightsUser a JOIN Users u ON u.ID = a.UserIDGettingAccess
    WHERE a.CompanyIDGivingAccess = CompanyID;

    SELECT c.ID, c.Name, a.SiteAdministration, a.UpLoadPlanFiles, a.UserAdministration,
        a.CompanyAdministration, a.UpdatesAdministration, a.UpLoadDocumentation, a.ReadFiles
    FROM AccessRightsCompany a JOIN Companies c ON c.ID = a.CompanyIDGettingAccess
    WHERE a.CompanyIDGivingAccess = CompanyID;
END //

-- ---------------------------------------------------------------- CompanyOperations

DROP PROCEDURE IF EXISTS ZalriViaCompanyNameFromCompanyIDGet //
CREATE PROCEDURE ZalriViaCompanyNameFromCompanyIDGet(IN CompanyID BIGINT)
BEGIN
    SELECT c.Name FROM Companies c WHERE c.ID = CompanyID;
END //

DROP PROCEDURE IF EXISTS ZalriViaCompanyTypeFromCompanyIDGet //
CREATE PROCEDURE ZalriViaCompanyTypeFromCompanyIDGet(IN CompanyID BIGINT)
BEGIN
    SELECT c.CompanyType FROM Companies c WHERE c.ID = CompanyID;
END //

DROP PROCEDURE IF EXISTS ZalriViaCompanyNameFromNameAndCountryGet //
CREATE PROCEDURE ZalriViaCompanyNameFromNameAndCountryGet(IN CompanyName VARCHAR(255), IN CompanyCountryID VARCHAR(100))
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Companies c WHERE c.Name = CompanyName AND c.Country = CompanyCountryID;
    SELECT n AS NumberOfCompanies;
END //

DROP PROCEDURE IF EXISTS ZalriViaCompanyAdd //
CREATE PROCEDURE ZalriViaCompanyAdd(IN CompanyName VARCHAR(255), IN CountryID VARCHAR(100),
    IN AddressLineOne VARCHAR(255), IN AddressLineTwo VARCHAR(255), IN AddressLineThree VARCHAR(255),
    IN EMailAddress VARCHAR(255), IN PhoneNumber VARCHAR(100), IN Deleted BOOLEAN, IN CreatedByCompanyID BIGINT,
    IN CompanyType SMALLINT, IN HomePage VARCHAR(255))
BEGIN
    INSERT INTO Companies (Name, Country, AddressLineOne, AddressLineTwo, AddressLineThree, EMailAddress,
        PhoneNumber, HomePage, Deleted, TimeCreated, CreatedByCompanyID, CompanyType)
    VALUES (IFNULL(CompanyName, ''), IFNULL(CountryID, ''), IFNULL(AddressLineOne, ''), IFNULL(AddressLineTwo, ''),
        IFNULL(AddressLineThree, ''), IFNULL(EMailAddress, ''), IFNULL(PhoneNumber, ''), IFNULL(HomePage, ''),
        Deleted, UTC_TIMESTAMP(), CreatedByCompanyID, CompanyType);
END //

DROP PROCEDURE IF EXISTS ZalriViaCompanyUpdate //
CREATE PROCEDURE ZalriViaCompanyUpdate(IN CompanyID BIGINT, IN CompanyName VARCHAR(255), IN CountryID VARCHAR(100),
    IN AddressLineOne VARCHAR(255), IN AddressLineTwo VARCHAR(255), IN AddressLineThree VARCHAR(255),
    IN EMailAddress VARCHAR(255), IN HomePage VARCHAR(255), IN PhoneNumber VARCHAR(100), IN Deleted BOOLEAN,
    IN CompanyType SMALLINT)
BEGIN
    UPDATE Companies c SET c.Name = IFNULL(CompanyName, ''), c.Country = IFNULL(CountryID, ''),
        c.AddressLineOne = IFNULL(AddressLineOne, ''), c.AddressLineTwo = IFNULL(AddressLineTwo, ''),
        c.AddressLineThree = IFNULL(AddressLineThree, ''), c.EMailAddress = IFNULL(EMailAddress, ''),
        c.HomePage = IFNULL(HomePage, ''), c.PhoneNumber = IFNULL(PhoneNumber, ''),
        c.Deleted = Deleted, c.CompanyType = CompanyType
    WHERE c.ID = CompanyID;
END //

DROP PROCEDURE IF EXISTS ZalriViaCompaniesNameFromNameGet //
CREATE PROCEDURE ZalriViaCompaniesNameFromNameGet(IN CompanyName VARCHAR(255))
BEGIN
    SELECT c.ID, c.Name, c.Country, c.CompanyType FROM Companies c WHERE c.Name = CompanyName;
END //

-- The company, its sub-companies (at any depth) and the companies that gave it access; with
-- OnlyDealers only the dealers among them (CompanyType 1, CompanyType.Dealer).
DROP PROCEDURE IF EXISTS CompaniesThatCompanyIDCanSee //
CREATE PROCEDURE CompaniesThatCompanyIDCanSee(IN CompanyID BIGINT, IN OnlyDealers BOOLEAN)
BEGIN
    WITH RECURSIVE Tree (ID) AS (
        SELECT c.ID FROM Companies c WHERE c.ID = CompanyID
        UNION SELECT s.ID FROM Companies s JOIN Tree t ON s.CreatedByCompanyID = t.ID)
    SELECT c.ID, c.Name, c.Country, c.CompanyType FROM Companies c
    WHERE (c.CompanyType = 1 OR NOT OnlyDealers)
      AND (c.ID IN (SELECT t.ID FROM Tree t)
       OR c.ID IN (SELECT a.CompanyIDGivingAccess FROM AccessRightsCompany a WHERE a.CompanyIDGettingAccess = CompanyID));
END //

DROP PROCEDURE IF EXISTS ZalriViaCompaniesAllThatCompanyIDCanSeeGet //
CREATE PROCEDURE ZalriViaCompaniesAllThatCompanyIDCanSeeGet(IN CompanyID BIGINT)
BEGIN
    CALL CompaniesThatCompanyIDCanSee(CompanyID, FALSE);
END //

DROP PROCEDURE IF EXISTS ZalriViaCompaniesAllDealersThatCompanyIDCanSeeGet //
CREATE PROCEDURE ZalriViaCompaniesAllDealersThatCompanyIDCanSeeGet(IN CompanyID BIGINT)
BEGIN
    CALL CompaniesThatCompanyIDCanSee(CompanyID, TRUE);
END //

-- The company itself and its sub-companies at any depth.
DROP PROCEDURE IF EXISTS ZalriViaCompanyAndSubCompaniesGet //
CREATE PROCEDURE ZalriViaCompanyAndSubCompaniesGet(IN CompanyID BIGINT)
BEGIN
    WITH RECURSIVE Tree (ID) AS (
        SELECT c.ID FROM Companies c WHERE c.ID = CompanyID
        UNION SELECT s.ID FROM Companies s JOIN Tree t ON s.CreatedByCompanyID = t.ID)
    SELECT c.ID, c.Name, c.Country, c.CompanyType FROM Companies c JOIN Tree t ON t.ID = c.ID;
END //

-- Called only for a user with company administration: the user's company and its sub-companies.
DROP PROCEDURE IF EXISTS ZalriViaCompaniesWhereUserCanGiveAccessrightsGet //
CREATE PROCEDURE ZalriViaCompaniesWhereUserCanGiveAccessrightsGet(IN CompanyID BIGINT)
BEGIN
    CALL ZalriViaCompanyAndSubCompaniesGet(CompanyID);
END //

-- The companies that gave the user a grant.
DROP PROCEDURE IF EXISTS ZalriViaCompaniesWhereUserHaveAccessrightsGet //
CREATE PROCEDURE ZalriViaCompaniesWhereUserHaveAccessrightsGet(IN UserID BIGINT)
BEGIN
    SELECT c.ID, c.Name, c.Country, c.CompanyType FROM Companies c
    WHERE c.ID IN (SELECT a.CompanyIDGivingAccess FROM AccessRightsUser a WHERE a.UserIDGettingAccess = UserID);
END //

DROP PROCEDURE IF EXISTS ZalriViaCompanyFromCompanyIDGet //
CREATE PROCEDURE ZalriViaCompanyFromCompanyIDGet(IN CompanyID BIGINT)
BEGIN
    SELECT c.Name, c.AddressLineOne, c.AddressLineTwo, c.AddressLineThree, c.Country, c.EMailAddress,
        c.PhoneNumber, c.HomePage, c.Deleted, c.TimeCreated, c.CreatedByCompanyID, c.CompanyType
    FROM Companies c WHERE c.ID = CompanyID;
END //

DROP PROCEDURE IF EXISTS ZalriViaCompanyFromCompanyIDCheck //
CREATE PROCEDURE ZalriViaCompanyFromCompanyIDCheck(IN CompanyID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Companies c WHERE c.ID = CompanyID;
    SELECT n AS NumberOfCompanies;
END //

-- Counts over the tables of the later files (sites, plans, documentation, kits, backups, devices).
DROP PROCEDURE IF EXISTS ZalriViaCompanyStatsGet //
CREATE PROCEDURE ZalriViaCompanyStatsGet(IN CompanyID BIGINT)
BEGIN
    DECLARE sites, planFiles, documentations, kits, backups, measuringDevices, users INT;
    SELECT COUNT(*) INTO sites FROM Sites s WHERE s.CompanyID = CompanyID;
    SELECT COUNT(*) INTO planFiles FROM Plans p JOIN Sites s ON s.ID = p.SiteID WHERE s.CompanyID = CompanyID;
    SELECT COUNT(*) INTO documentations FROM Documentations d JOIN Sites s ON s.ID = d.SiteID
        WHERE s.CompanyID = CompanyID;
    SELECT COUNT(*) INTO kits FROM Kits k WHERE k.CompanyID = CompanyID;
    SELECT COUNT(*) INTO backups FROM Backups b WHERE b.CompanyID = CompanyID;
    SELECT COUNT(DISTINCT m.MeasuringDeviceID) INTO measuringDevices FROM SiteMeasuringDevices m
        JOIN Sites s ON s.ID = m.SiteID WHERE s.CompanyID = CompanyID;
    SELECT COUNT(*) INTO users FROM Users u WHERE u.CompanyID = CompanyID AND u.Deleted = FALSE;
    SELECT sites, planFiles, documentations, kits, backups, measuringDevices, users;
END //

DROP PROCEDURE IF EXISTS ZalriViaUsersFromCompanyIDGet //
CREATE PROCEDURE ZalriViaUsersFromCompanyIDGet(IN CompanyID BIGINT)
BEGIN
    SELECT u.ID, u.CompanyID, u.UserName, u.FirstName, u.FamilyName, c.Name, u.Country, u.LastLoggedIn,
        u.UserType, u.Deleted
    FROM Users u JOIN Companies c ON c.ID = u.CompanyID
    WHERE u.CompanyID = CompanyID;
END //

-- ---------------------------------------------------------------- UserOperations

DROP PROCEDURE IF EXISTS GetUser //
CREATE PROCEDURE GetUser(IN UserID BIGINT)
BEGIN
    SELECT u.ID, u.FirstName, u.FamilyName, u.AddressLineOne, u.AddressLineTwo, u.AddressLineThree, u.Country,
        u.EMailAdress, u.OfficePhoneNumber, u.CellPhoneNumber, u.UserName, u.Password, u.TimeCreated,
        u.CompanyID, u.UserType, u.TechnicalContactPerson, u.AdministrativeContactPerson, u.LastLoggedIn,
        u.NumberOfTimesLoggedIn, u.Deleted, u.ID AS AccessRightID, u.LastTimeMessagesRead
    FROM Users u WHERE u.ID = UserID;
END //

DROP PROCEDURE IF EXISTS GetAccessRights //
CREATE PROCEDURE GetAccessRights(IN AccessRightID BIGINT)
BEGIN
    SELECT u.ID AS AccessRightID, u.SiteAdministration, u.UpLoadPlanFiles, u.UserAdministration, u.CompanyAdministration,
        u.UpdatesAdministration, u.UpLoadDocumentation, u.ReadFiles
    FROM Users u WHERE u.ID = AccessRightID;
END //

-- The users the user may administer: those of the user's company and its sub-companies, and
-- those of companies that gave the user user administration.
DROP PROCEDURE IF EXISTS GetAllUsersInCompany //
CREATE PROCEDURE GetAllUsersInCompany(IN CompanyID BIGINT, IN UserID BIGINT)
BEGIN
    WITH RECURSIVE Tree (ID) AS (
        SELECT c.ID FROM Companies c WHERE c.ID = CompanyID
        UNION SELECT s.ID FROM Companies s JOIN Tree t ON s.CreatedByCompanyID = t.ID)
    SELECT u.ID, u.CompanyID, u.UserName, u.FirstName, u.FamilyName, c.Name, u.Country, u.LastLoggedIn,
        u.UserType, u.Deleted
    FROM Users u JOIN Companies c ON c.ID = u.CompanyID
    WHERE u.CompanyID IN (SELECT t.ID FROM Tree t)
       OR u.CompanyID IN (SELECT a.CompanyIDGivingAccess FROM AccessRightsUser a
                          WHERE a.UserIDGettingAccess = UserID AND a.UserAdministration = TRUE);
END //

DROP PROCEDURE IF EXISTS IsUsernameAndPasswordOK //
CREATE PROCEDURE IsUsernameAndPasswordOK(IN Username VARCHAR(255), IN Password VARCHAR(255))
BEGIN
    UPDATE Users u SET u.LastLoggedIn = UTC_TIMESTAMP()
    WHERE u.UserName = Username AND u.Password = Password AND u.Deleted = FALSE;
    SELECT u.ID FROM Users u WHERE u.UserName = Username AND u.Password = Password AND u.Deleted = FALSE;
END //

DROP PROCEDURE IF EXISTS IsUserNamePresent //
CREATE PROCEDURE IsUserNamePresent(IN Username VARCHAR(255))
BEGIN
    SELECT u.ID FROM Users u WHERE u.UserName = Username;
END //

DROP PROCEDURE IF EXISTS IsUserIDInDatabase //
CREATE PROCEDURE IsUserIDInDatabase(IN UserID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Users u WHERE u.ID = UserID;
    SELECT n AS NumberOfUsers;
END //

DROP PROCEDURE IF EXISTS CreateNewUser //
CREATE PROCEDURE CreateNewUser(IN FirstName VARCHAR(255), IN FamilyName VARCHAR(255), IN Country VARCHAR(100),
    IN AddressLineOne VARCHAR(255), IN AddressLineTwo VARCHAR(255), IN AddressLineThree VARCHAR(255),
    IN EMailAdress VARCHAR(255), IN OfficePhoneNumber VARCHAR(100), IN CellPhoneNumber VARCHAR(100),
    IN Username VARCHAR(255), IN Password VARCHAR(255), IN CompanyID BIGINT, IN UserType SMALLINT,
    IN AdministrativeContactPerson BOOLEAN, IN TechnicalContactPerson BOOLEAN, IN Deleted BOOLEAN,
    IN SiteAdministration BOOLEAN, IN UpLoadPlanFiles BOOLEAN, IN UserAdministration BOOLEAN,
    IN CompanyAdministration BOOLEAN, IN ProgramUpdateAdministration BOOLEAN, IN UpLoadDocumentation BOOLEAN,
    IN ReadFiles BOOLEAN)
BEGIN
    INSERT INTO Users (FirstName, FamilyName, Country, AddressLineOne, AddressLineTwo, AddressLineThree,
        EMailAdress, OfficePhoneNumber, CellPhoneNumber, UserName, Password, CompanyID, UserType,
        AdministrativeContactPerson, TechnicalContactPerson, Deleted, TimeCreated, SiteAdministration,
        UpLoadPlanFiles, UserAdministration, CompanyAdministration, UpdatesAdministration, UpLoadDocumentation,
        ReadFiles)
    VALUES (IFNULL(FirstName, ''), IFNULL(FamilyName, ''), IFNULL(Country, ''), IFNULL(AddressLineOne, ''),
        IFNULL(AddressLineTwo, ''), IFNULL(AddressLineThree, ''), IFNULL(EMailAdress, ''),
        IFNULL(OfficePhoneNumber, ''), IFNULL(CellPhoneNumber, ''), Username, IFNULL(Password, ''), CompanyID,
        UserType, AdministrativeContactPerson, TechnicalContactPerson,
        Deleted, UTC_TIMESTAMP(), SiteAdministration, UpLoadPlanFiles,
        UserAdministration, CompanyAdministration,
        ProgramUpdateAdministration, UpLoadDocumentation, ReadFiles);
END //

DROP PROCEDURE IF EXISTS DeleteUser //
CREATE PROCEDURE DeleteUser(IN UserID BIGINT, IN Deleted BOOLEAN)
BEGIN
    UPDATE Users u SET u.Deleted = Deleted WHERE u.ID = UserID;
END //

-- AccessRightID is the user's own ID (the rights are kept in the Users row).
DROP PROCEDURE IF EXISTS UpdateUser //
CREATE PROCEDURE UpdateUser(IN UserID BIGINT, IN FirstName VARCHAR(255), IN FamilyName VARCHAR(255),
    IN Country VARCHAR(100), IN AddressLineOne VARCHAR(255), IN AddressLineTwo VARCHAR(255),
    IN AddressLineThree VARCHAR(255), IN EMailAdress VARCHAR(255), IN CellPhoneNumber VARCHAR(100),
    IN OfficePhoneNumber VARCHAR(100), IN Username VARCHAR(255), IN Password VARCHAR(255), IN CompanyID BIGINT,
    IN UserType SMALLINT, IN AdministrativeContactPerson BOOLEAN, IN TechnicalContactPerson BOOLEAN,
    IN Deleted BOOLEAN, IN SiteAdministration BOOLEAN, IN UpLoadPlanFiles BOOLEAN, IN UpLoadDocumentation BOOLEAN,
    IN UserAdministration BOOLEAN, IN CompanyAdministration BOOLEAN, IN ProgramUpdateAdministration BOOLEAN,
    IN ReadFiles BOOLEAN, IN AccessRightID BIGINT, IN NumberOfTimesLoggedIn BIGINT)
BEGIN
    UPDATE Users u SET u.FirstName = IFNULL(FirstName, ''), u.FamilyName = IFNULL(FamilyName, ''),
        u.Country = IFNULL(Country, ''), u.AddressLineOne = IFNULL(AddressLineOne, ''),
        u.AddressLineTwo = IFNULL(AddressLineTwo, ''), u.AddressLineThree = IFNULL(AddressLineThree, ''),
        u.EMailAdress = IFNULL(EMailAdress, ''), u.CellPhoneNumber = IFNULL(CellPhoneNumber, ''),
        u.OfficePhoneNumber = IFNULL(OfficePhoneNumber, ''), u.UserName = Username,
        u.Password = IFNULL(Password, ''), u.CompanyID = CompanyID, u.UserType = UserType,
        u.AdministrativeContactPerson = AdministrativeContactPerson,
        u.TechnicalContactPerson = TechnicalContactPerson, u.Deleted = Deleted,
        u.SiteAdministration = SiteAdministration, u.UpLoadPlanFiles = UpLoadPlanFiles,
        u.UpLoadDocumentation = UpLoadDocumentation,
        u.UserAdministration = UserAdministration,
        u.CompanyAdministration = CompanyAdministration,
        u.UpdatesAdministration = ProgramUpdateAdministration, u.ReadFiles = ReadFiles,
        u.NumberOfTimesLoggedIn = NumberOfTimesLoggedIn
    WHERE u.ID = UserID;
END //

DROP PROCEDURE IF EXISTS GetUserNameFromID //
CREATE PROCEDURE GetUserNameFromID(IN UserID BIGINT)
BEGIN
    SELECT u.UserName FROM Users u WHERE u.ID = UserID;
END //

-- The mailing lists hold the addresses of the users not deleted.
DROP PROCEDURE IF EXISTS GetEMailAddresses //
CREATE PROCEDURE GetEMailAddresses()
BEGIN
    SELECT u.EMailAdress FROM Users u WHERE u.Deleted = FALSE;
END //

DROP PROCEDURE IF EXISTS GetEMailAddressesFromCountry //
CREATE PROCEDURE GetEMailAddressesFromCountry(IN Country VARCHAR(100))
BEGIN
    SELECT u.EMailAdress FROM Users u WHERE u.Deleted = FALSE AND u.Country = Country;
END //

DROP PROCEDURE IF EXISTS GetEMailAddressesForCompany //
CREATE PROCEDURE GetEMailAddressesForCompany(IN CompanyID BIGINT)
BEGIN
    SELECT u.EMailAdress FROM Users u WHERE u.Deleted = FALSE AND u.CompanyID = CompanyID;
END //

DELIMITER ;
