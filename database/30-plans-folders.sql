-- Plans and their files, comments on plans, documentation files, folder structures and
-- their folders. Called from SiteOperations.cs.

DROP TABLE IF EXISTS Plans;
CREATE TABLE Plans (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    SiteID BIGINT NOT NULL,
    Name VARCHAR(255) NOT NULL,
    FileExtension VARCHAR(50) NOT NULL,
    PhysicalFile LONGBLOB NOT NULL,
    FileSize INT NOT NULL,
    UserID BIGINT NOT NULL,
    -- Set on upload and again on every replacement of the file.
    TimeUploaded DATETIME(3) NOT NULL,
    -- NULL: the plan is outside any folder structure.
    FolderStructureID BIGINT NULL,
    FolderID BIGINT NOT NULL DEFAULT 0,
    KEY (SiteID)
);

DROP TABLE IF EXISTS PlanComments;
CREATE TABLE PlanComments (
    PlanID BIGINT PRIMARY KEY,
    Subject TEXT NOT NULL,
    Body TEXT NOT NULL
);

DROP TABLE IF EXISTS Documentations;
CREATE TABLE Documentations (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    SiteID BIGINT NOT NULL,
    -- The file name with its extension.
    Name VARCHAR(255) NOT NULL,
    FileExtension VARCHAR(50) NOT NULL,
    PhysicalFile LONGBLOB NOT NULL,
    UserID BIGINT NOT NULL,
    TimeUploaded DATETIME(3) NOT NULL,
    KEY (SiteID)
);

DROP TABLE IF EXISTS FolderStructures;
CREATE TABLE FolderStructures (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    CompanyID BIGINT NOT NULL,
    Name VARCHAR(255) NOT NULL,
    UserIDChanged BIGINT NOT NULL,
    LastChanged DATETIME(3) NOT NULL,
    KEY (CompanyID)
);

-- Folder IDs come from the office program and are unique within their structure. A top
-- folder has ParentID 0.
DROP TABLE IF EXISTS Folders;
CREATE TABLE Folders (
    FolderStructureID BIGINT NOT NULL,
    ID BIGINT NOT NULL,
    Name VARCHAR(255) NOT NULL,
    ParentID BIGINT NOT NULL,
    PRIMARY KEY (FolderStructureID, ID)
);

DELIMITER //

-- Plans

DROP PROCEDURE IF EXISTS InsertPlanFromTransfer //
CREATE PROCEDURE InsertPlanFromTransfer(IN name VARCHAR(255), IN siteID BIGINT, IN fileExtension VARCHAR(50),
    IN physicalFile LONGBLOB, IN userID BIGINT, IN folderStructureID BIGINT, IN folderID BIGINT)
BEGIN
    INSERT INTO Plans (SiteID, Name, FileExtension, PhysicalFile, FileSize, UserID, TimeUploaded, FolderStructureID, FolderID)
    VALUES (siteID, name, fileExtension, physicalFile, LENGTH(physicalFile), userID, UTC_TIMESTAMP(3),
        NULLIF(folderStructureID, 0), IFNULL(folderID, 0));
END //

DROP PROCEDURE IF EXISTS UpdadeAndInsertTransferPlan //
CREATE PROCEDURE UpdadeAndInsertTransferPlan(IN planID BIGINT, IN name VARCHAR(255), IN fileExtension VARCHAR(50),
    IN physicalFile LONGBLOB, IN userID BIGINT)
BEGIN
    UPDATE Plans p
    SET p.Name = name, p.FileExtension = fileExtension, p.PhysicalFile = physicalFile,
        p.FileSize = LENGTH(physicalFile), p.UserID = userID, p.TimeUploaded = UTC_TIMESTAMP(3)
    WHERE p.ID = planID;
END //

-- planIDs: comma-separated IDs, for example '4,9,12'.
DROP PROCEDURE IF EXISTS DeletePlan //
CREATE PROCEDURE DeletePlan(IN planIDs VARCHAR(8000))
BEGIN
    DELETE c FROM PlanComments c WHERE FIND_IN_SET(c.PlanID, planIDs) > 0;
    DELETE p FROM Plans p WHERE FIND_IN_SET(p.ID, planIDs) > 0;
END //

DROP PROCEDURE IF EXISTS SelectPlansOnSite //
CREATE PROCEDURE SelectPlansOnSite(IN siteID BIGINT)
BEGIN
    SELECT p.ID, p.Name, p.TimeUploaded, p.SiteID, p.FileExtension, p.UserID, IFNULL(u.UserName, '') AS UserName,
        p.FolderStructureID, p.FolderID, p.FileSize
    FROM Plans p LEFT JOIN Users u ON u.ID = p.UserID
    WHERE p.SiteID = siteID;
END //

-- For a site without a folder structure: all its plans, in one list.
DROP PROCEDURE IF EXISTS SelectPlansOnSiteRoot //
CREATE PROCEDURE SelectPlansOnSiteRoot(IN siteID BIGINT)
BEGIN
    SELECT p.ID, p.Name, p.TimeUploaded, p.SiteID, p.FileExtension, p.UserID, IFNULL(u.UserName, '') AS UserName,
        p.FileSize
    FROM Plans p LEFT JOIN Users u ON u.ID = p.UserID
    WHERE p.SiteID = siteID;
END //

DROP PROCEDURE IF EXISTS SelectFilePlanAndCorrectionLog //
CREATE PROCEDURE SelectFilePlanAndCorrectionLog(IN planID BIGINT)
BEGIN
    SELECT p.PhysicalFile FROM Plans p WHERE p.ID = planID;
END //

-- Rows come in the order of the IDs given, so row i belongs to the i-th ID.
DROP PROCEDURE IF EXISTS SelectPlansFile //
CREATE PROCEDURE SelectPlansFile(IN planIDs VARCHAR(8000))
BEGIN
    SELECT p.PhysicalFile, p.Name, p.FileExtension
    FROM Plans p
    WHERE FIND_IN_SET(p.ID, planIDs) > 0
    ORDER BY FIND_IN_SET(p.ID, planIDs);
END //

DROP PROCEDURE IF EXISTS SelectTimePlanChanged //
CREATE PROCEDURE SelectTimePlanChanged(IN planID BIGINT)
BEGIN
    SELECT p.TimeUploaded, p.SiteID FROM Plans p WHERE p.ID = planID;
END //

DROP PROCEDURE IF EXISTS CountPlanIDInSite //
CREATE PROCEDURE CountPlanIDInSite(IN planID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Plans p WHERE p.ID = planID;
    SELECT n AS NumberOfPlans;
END //

DROP PROCEDURE IF EXISTS SelectFolderIDFromPlanID //
CREATE PROCEDURE SelectFolderIDFromPlanID(IN planID BIGINT)
BEGIN
    SELECT p.FolderID FROM Plans p WHERE p.ID = planID AND p.FolderStructureID IS NOT NULL;
END //

-- Comments on plan files

DROP PROCEDURE IF EXISTS SetCommentToFile //
CREATE PROCEDURE SetCommentToFile(IN planID BIGINT, IN subject TEXT, IN body TEXT)
BEGIN
    DELETE c FROM PlanComments c WHERE c.PlanID = planID;
    INSERT INTO PlanComments (PlanID, Subject, Body) VALUES (planID, IFNULL(subject, ''), IFNULL(body, ''));
END //

DROP PROCEDURE IF EXISTS SelectCommentToFile //
CREATE PROCEDURE SelectCommentToFile(IN planID BIGINT)
BEGIN
    SELECT c.Subject, c.Body FROM PlanComments c WHERE c.PlanID = planID;
END //

-- Documentation files

DROP PROCEDURE IF EXISTS InsertDocumentationFromTransfer //
CREATE PROCEDURE InsertDocumentationFromTransfer(IN documentationName VARCHAR(255), IN siteID BIGINT, IN userID BIGINT,
    IN fileExtension VARCHAR(50), IN physicalFile LONGBLOB)
BEGIN
    INSERT INTO Documentations (SiteID, Name, FileExtension, PhysicalFile, UserID, TimeUploaded)
    VALUES (siteID, documentationName, fileExtension, physicalFile, userID, UTC_TIMESTAMP(3));
END //

DROP PROCEDURE IF EXISTS SelectDocumentationOnSite //
CREATE PROCEDURE SelectDocumentationOnSite(IN siteID BIGINT)
BEGIN
    SELECT d.ID, d.Name, d.TimeUploaded, d.SiteID, d.UserID, d.FileExtension, IFNULL(u.UserName, '') AS UserName
    FROM Documentations d LEFT JOIN Users u ON u.ID = d.UserID
    WHERE d.SiteID = siteID;
END //

-- documentationIDs: comma-separated IDs.
DROP PROCEDURE IF EXISTS DeleteDocumentation //
CREATE PROCEDURE DeleteDocumentation(IN documentationIDs VARCHAR(8000))
BEGIN
    DELETE d FROM Documentations d WHERE FIND_IN_SET(d.ID, documentationIDs) > 0;
END //

DROP PROCEDURE IF EXISTS SelectDocumentationsFile //
CREATE PROCEDURE SelectDocumentationsFile(IN documentationIDs VARCHAR(8000))
BEGIN
    SELECT d.PhysicalFile, d.Name
    FROM Documentations d
    WHERE FIND_IN_SET(d.ID, documentationIDs) > 0
    ORDER BY FIND_IN_SET(d.ID, documentationIDs);
END //

-- Folder structures

DROP PROCEDURE IF EXISTS InsertFolderStructure //
CREATE PROCEDURE InsertFolderStructure(IN name VARCHAR(255), IN companyID BIGINT, IN userID BIGINT,
    OUT folderStructureID BIGINT)
BEGIN
    INSERT INTO FolderStructures (CompanyID, Name, UserIDChanged, LastChanged)
    VALUES (companyID, name, userID, UTC_TIMESTAMP(3));
    SET folderStructureID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS InsertFolder //
CREATE PROCEDURE InsertFolder(IN folderID BIGINT, IN folderStructureID BIGINT, IN name VARCHAR(255), IN parentID BIGINT)
BEGIN
    INSERT INTO Folders (FolderStructureID, ID, Name, ParentID) VALUES (folderStructureID, folderID, name, parentID);
END //

DROP PROCEDURE IF EXISTS SelectAllFolderStuructures //
CREATE PROCEDURE SelectAllFolderStuructures(IN companyID BIGINT)
BEGIN
    SELECT f.ID, f.Name FROM FolderStructures f WHERE f.CompanyID = companyID ORDER BY f.Name;
END //

DROP PROCEDURE IF EXISTS SelectFolderStructureFromID //
CREATE PROCEDURE SelectFolderStructureFromID(IN folderStructureID BIGINT)
BEGIN
    SELECT f.Name, f.CompanyID, f.UserIDChanged, f.LastChanged, IFNULL(u.UserName, '') AS UserName
    FROM FolderStructures f LEFT JOIN Users u ON u.ID = f.UserIDChanged
    WHERE f.ID = folderStructureID;
END //

DROP PROCEDURE IF EXISTS SelectFoldersFromFolderStructureID //
CREATE PROCEDURE SelectFoldersFromFolderStructureID(IN folderStructureID BIGINT)
BEGIN
    SELECT f.ID, f.Name, f.ParentID FROM Folders f WHERE f.FolderStructureID = folderStructureID ORDER BY f.ID;
END //

DROP PROCEDURE IF EXISTS DeleteFolder //
CREATE PROCEDURE DeleteFolder(IN folderID BIGINT, IN folderStructureID BIGINT)
BEGIN
    DELETE f FROM Folders f WHERE f.FolderStructureID = folderStructureID AND f.ID = folderID;
END //

-- The names of the sites that have plans in the folder, once per site.
DROP PROCEDURE IF EXISTS SelectSiteNamesWithFolderID //
CREATE PROCEDURE SelectSiteNamesWithFolderID(IN folderID BIGINT, IN folderStructureID BIGINT)
BEGIN
    SELECT DISTINCT s.Name
    FROM Plans p JOIN Sites s ON s.ID = p.SiteID
    WHERE p.FolderStructureID = folderStructureID AND p.FolderID = folderID;
END //

DELIMITER ;
