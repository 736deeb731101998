-- Sites, the users who work on them and the companies' code lists: the tables and the
-- stored procedures of SiteOperations (sites, site users) and DocumentationOperations (code lists).
-- A site's folder structure is FolderStructureID in its row (NULL: none; a 0 sent is stored as NULL).
-- A site's code list is CodeListID in its row; a site has a code list when that ID names a row of CodeLists.

DROP TABLE IF EXISTS Sites;
CREATE TABLE Sites (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyID BIGINT NOT NULL,
    Name VARCHAR(255) NOT NULL,
    TimeCreated DATETIME NOT NULL,
    LastChanged DATETIME NOT NULL,
    SiteStatus SMALLINT NOT NULL DEFAULT 0,
    CodeListID BIGINT NULL,
    HowOftenToCheckBenchmarks TINYINT UNSIGNED NULL,
    HowOftenToAutoSyncDocumentation TINYINT UNSIGNED NULL,
    FolderStructureID BIGINT NULL,
    NorthIsX BOOLEAN NULL,
    DocumentationFormatToExport TINYINT UNSIGNED NULL,
    KEY (CompanyID),
    KEY (Name)
);

DROP TABLE IF EXISTS WorksOnSite;
CREATE TABLE WorksOnSite (
    SiteID BIGINT NOT NULL,
    UserID BIGINT NOT NULL,
    PRIMARY KEY (SiteID, UserID),
    KEY (UserID)
);

DROP TABLE IF EXISTS CodeLists;
CREATE TABLE CodeLists (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyID BIGINT NOT NULL,
    Name VARCHAR(255) NOT NULL,
    LastChanged DATETIME(3) NOT NULL,
    KEY (CompanyID)
);

DROP TABLE IF EXISTS CodeListContents;
CREATE TABLE CodeListContents (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CodeListID BIGINT NOT NULL,
    Category VARCHAR(255) NOT NULL DEFAULT '',
    Description VARCHAR(1000) NOT NULL DEFAULT '',
    Code VARCHAR(255) NOT NULL DEFAULT '',
    TypeOfDoc SMALLINT NOT NULL DEFAULT 0,
    UserComments VARCHAR(1000) NOT NULL DEFAULT '',
    KEY (CodeListID)
);

DELIMITER //

-- ---------------------------------------------------------------- sites

DROP PROCEDURE IF EXISTS InsertSiteWithCode //
CREATE PROCEDURE InsertSiteWithCode(IN siteName VARCHAR(255), IN companyID BIGINT, IN siteStatus SMALLINT,
    IN codeListID BIGINT, IN howOftenToCheckBenchmarks TINYINT UNSIGNED,
    IN howOftenToAutoSyncDocumentaiton TINYINT UNSIGNED, IN folderStructureID BIGINT,
    IN documentationFormatToExport TINYINT UNSIGNED)
BEGIN
    INSERT INTO Sites (CompanyID, Name, TimeCreated, LastChanged, SiteStatus, CodeListID, HowOftenToCheckBenchmarks,
        HowOftenToAutoSyncDocumentation, FolderStructureID, DocumentationFormatToExport)
    VALUES (companyID, siteName, UTC_TIMESTAMP(), UTC_TIMESTAMP(), IFNULL(siteStatus, 0), codeListID,
        howOftenToCheckBenchmarks, howOftenToAutoSyncDocumentaiton, NULLIF(folderStructureID, 0),
        documentationFormatToExport);
END //

DROP PROCEDURE IF EXISTS InsertSiteWithTime //
CREATE PROCEDURE InsertSiteWithTime(IN siteName VARCHAR(255), IN companyID BIGINT, IN siteStatus SMALLINT,
    IN howOftenToCheckBenchmarks TINYINT UNSIGNED, IN howOftenToAutoSyncDocumentaiton TINYINT UNSIGNED,
    IN folderStructureID BIGINT, IN northIsX BOOLEAN, IN documentationFormatToExport TINYINT UNSIGNED)
BEGIN
    INSERT INTO Sites (CompanyID, Name, TimeCreated, LastChanged, SiteStatus, HowOftenToCheckBenchmarks,
        HowOftenToAutoSyncDocumentation, FolderStructureID, NorthIsX, DocumentationFormatToExport)
    VALUES (companyID, siteName, UTC_TIMESTAMP(), UTC_TIMESTAMP(), IFNULL(siteStatus, 0), howOftenToCheckBenchmarks,
        howOftenToAutoSyncDocumentaiton, NULLIF(folderStructureID, 0), northIsX, documentationFormatToExport);
END //

-- siteID comes as text (NVarChar) from the code.
DROP PROCEDURE IF EXISTS UpdateSiteWithCode //
CREATE PROCEDURE UpdateSiteWithCode(IN siteID BIGINT, IN siteName VARCHAR(255), IN companyID BIGINT,
    IN siteStatus SMALLINT, IN codeListID BIGINT, IN howOftenToCheckBenchmarks TINYINT UNSIGNED,
    IN howOftenToAutoSyncDocumentaiton TINYINT UNSIGNED, IN folderStructureID BIGINT, IN northIsX BOOLEAN,
    IN documentationFormatToExport TINYINT UNSIGNED)
BEGIN
    UPDATE Sites s SET s.Name = siteName, s.CompanyID = companyID, s.SiteStatus = IFNULL(siteStatus, 0),
        s.CodeListID = codeListID, s.HowOftenToCheckBenchmarks = howOftenToCheckBenchmarks,
        s.HowOftenToAutoSyncDocumentation = howOftenToAutoSyncDocumentaiton,
        s.FolderStructureID = NULLIF(folderStructureID, 0), s.NorthIsX = northIsX,
        s.DocumentationFormatToExport = documentationFormatToExport, s.LastChanged = UTC_TIMESTAMP()
    WHERE s.ID = siteID;
END //

DROP PROCEDURE IF EXISTS DeleteSiteFolderStructure //
CREATE PROCEDURE DeleteSiteFolderStructure(IN siteID BIGINT)
BEGIN
    UPDATE Sites s SET s.FolderStructureID = NULL WHERE s.ID = siteID;
END //

DROP PROCEDURE IF EXISTS CheckIfSiteNameExist //
CREATE PROCEDURE CheckIfSiteNameExist(IN siteName VARCHAR(255), IN companyID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Sites s WHERE s.Name = siteName AND s.CompanyID = companyID;
    SELECT n AS NumberOfSites;
END //

-- The sites a user may open: those of the user's company and its sub-companies (at any depth), and
-- those of companies that gave the user's company or the user access.
DROP PROCEDURE IF EXISTS SelectAccessRightsSite //
CREATE PROCEDURE SelectAccessRightsSite(IN CompanyID BIGINT, IN UserID BIGINT)
BEGIN
    WITH RECURSIVE Tree (ID) AS (
        SELECT c.ID FROM Companies c WHERE c.ID = CompanyID
        UNION SELECT sub.ID FROM Companies sub JOIN Tree t ON sub.CreatedByCompanyID = t.ID)
    SELECT s.ID, s.CompanyID, s.Name, s.LastChanged, s.TimeCreated, c.Name AS CompanyName, s.SiteStatus,
        s.CompanyID, s.HowOftenToCheckBenchmarks, s.NorthIsX, s.HowOftenToAutoSyncDocumentation,
        s.DocumentationFormatToExport
    FROM Sites s JOIN Companies c ON c.ID = s.CompanyID
    WHERE s.CompanyID IN (SELECT t.ID FROM Tree t)
       OR s.CompanyID IN (SELECT a.CompanyIDGivingAccess FROM AccessRightsCompany a
                          WHERE a.CompanyIDGettingAccess = CompanyID)
       OR s.CompanyID IN (SELECT u.CompanyIDGivingAccess FROM AccessRightsUser u WHERE u.UserIDGettingAccess = UserID)
    ORDER BY s.Name;
END //

-- The same sites for machine control.
DROP PROCEDURE IF EXISTS SelectAccessRightsSiteInMachineControl //
CREATE PROCEDURE SelectAccessRightsSiteInMachineControl(IN CompanyID BIGINT, IN UserID BIGINT)
BEGIN
    CALL SelectAccessRightsSite(CompanyID, UserID);
END //

-- Note the order: TimeCreated before LastChanged here.
DROP PROCEDURE IF EXISTS SelectSite //
CREATE PROCEDURE SelectSite(IN siteID BIGINT)
BEGIN
    SELECT s.ID, s.CompanyID, s.Name, s.TimeCreated, s.LastChanged, s.SiteStatus, s.HowOftenToCheckBenchmarks,
        s.NorthIsX, s.HowOftenToAutoSyncDocumentation, s.DocumentationFormatToExport
    FROM Sites s WHERE s.ID = siteID;
END //

DROP PROCEDURE IF EXISTS SelectSiteFolderStructureID //
CREATE PROCEDURE SelectSiteFolderStructureID(IN siteID BIGINT)
BEGIN
    SELECT s.FolderStructureID FROM Sites s WHERE s.ID = siteID AND s.FolderStructureID IS NOT NULL;
END //

-- ---------------------------------------------------------------- who works on a site

DROP PROCEDURE IF EXISTS SelectUserAccessOnSite //
CREATE PROCEDURE SelectUserAccessOnSite(IN siteID BIGINT)
BEGIN
    SELECT u.ID, u.CompanyID, u.UserName, u.FirstName, u.FamilyName, c.Name, u.Country, u.LastLoggedIn, u.UserType
    FROM WorksOnSite w JOIN Users u ON u.ID = w.UserID JOIN Companies c ON c.ID = u.CompanyID
    WHERE w.SiteID = siteID;
END //

DROP PROCEDURE IF EXISTS InsertWorksOnSite //
CREATE PROCEDURE InsertWorksOnSite(IN siteID BIGINT, IN userID BIGINT)
BEGIN
    INSERT IGNORE INTO WorksOnSite (SiteID, UserID) VALUES (siteID, userID);
END //

DROP PROCEDURE IF EXISTS DeleteWorksOnSite //
CREATE PROCEDURE DeleteWorksOnSite(IN siteID BIGINT, IN userID BIGINT)
BEGIN
    DELETE w FROM WorksOnSite w WHERE w.SiteID = siteID AND w.UserID = userID;
END //

-- ---------------------------------------------------------------- code lists

DROP PROCEDURE IF EXISTS checkIfNameExists //
CREATE PROCEDURE checkIfNameExists(IN CompanyID BIGINT, IN Name VARCHAR(255))
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM CodeLists cl WHERE cl.CompanyID = CompanyID AND cl.Name = Name;
    SELECT n AS NumberOfCodeLists;
END //

DROP PROCEDURE IF EXISTS insertUpdateCLEmpty //
CREATE PROCEDURE insertUpdateCLEmpty(IN Name VARCHAR(255), IN CompanyID BIGINT, OUT ID BIGINT)
BEGIN
    INSERT INTO CodeLists (CompanyID, Name, LastChanged) VALUES (CompanyID, Name, UTC_TIMESTAMP(3));
    SET ID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS insertUpdateCLContent //
CREATE PROCEDURE insertUpdateCLContent(IN CodeListID BIGINT, IN Category VARCHAR(255), IN Description VARCHAR(1000),
    IN Code VARCHAR(255), IN TypeOfDoc SMALLINT, IN UserComments VARCHAR(1000))
BEGIN
    INSERT INTO CodeListContents (CodeListID, Category, Description, Code, TypeOfDoc, UserComments)
    VALUES (CodeListID, IFNULL(Category, ''), IFNULL(Description, ''), IFNULL(Code, ''), IFNULL(TypeOfDoc, 0),
        IFNULL(UserComments, ''));
    UPDATE CodeLists cl SET cl.LastChanged = UTC_TIMESTAMP(3) WHERE cl.ID = CodeListID;
END //

-- Empties the list before it is written again; the list itself (ID, name, company) stays.
DROP PROCEDURE IF EXISTS deleteCL //
CREATE PROCEDURE deleteCL(IN CodeListID BIGINT)
BEGIN
    DELETE c FROM CodeListContents c WHERE c.CodeListID = CodeListID;
    UPDATE CodeLists cl SET cl.LastChanged = UTC_TIMESTAMP(3) WHERE cl.ID = CodeListID;
END //

DROP PROCEDURE IF EXISTS getAllCodeLists //
CREATE PROCEDURE getAllCodeLists(IN CompanyID BIGINT)
BEGIN
    SELECT cl.ID, cl.Name, cl.CompanyID, cl.LastChanged FROM CodeLists cl WHERE cl.CompanyID = CompanyID
    ORDER BY cl.Name;
END //

DROP PROCEDURE IF EXISTS getInfoCLFromCLID //
CREATE PROCEDURE getInfoCLFromCLID(IN CodeListID BIGINT)
BEGIN
    SELECT cl.ID, cl.Name, cl.CompanyID, cl.LastChanged FROM CodeLists cl WHERE cl.ID = CodeListID;
    SELECT c.Category, c.Description, c.Code, c.TypeOfDoc, c.UserComments
    FROM CodeListContents c WHERE c.CodeListID = CodeListID ORDER BY c.ID;
END //

DROP PROCEDURE IF EXISTS useCodeList //
CREATE PROCEDURE useCodeList(IN SiteID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Sites s JOIN CodeLists cl ON cl.ID = s.CodeListID WHERE s.ID = SiteID;
    SELECT n AS UsesCodeList;
END //

DROP PROCEDURE IF EXISTS getCLIDFromSiteID //
CREATE PROCEDURE getCLIDFromSiteID(IN SiteID BIGINT)
BEGIN
    SELECT cl.ID FROM Sites s JOIN CodeLists cl ON cl.ID = s.CodeListID WHERE s.ID = SiteID;
END //

DROP PROCEDURE IF EXISTS getCLIDUpdated //
CREATE PROCEDURE getCLIDUpdated(IN SiteID BIGINT)
BEGIN
    SELECT cl.LastChanged FROM Sites s JOIN CodeLists cl ON cl.ID = s.CodeListID WHERE s.ID = SiteID;
END //

DELIMITER ;
