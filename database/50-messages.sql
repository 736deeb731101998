-- Messages (to users, sites, machines and program updates), read marks, dealer news,
-- feature requests with attachments, and manuals.
-- A message reaches a user when it is sent to all users (program update), to the user, to a
-- site the user works on (WorksOnSite), or, where a machine is named, to that machine.

DROP TABLE IF EXISTS Messages;
CREATE TABLE Messages (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    Subject VARCHAR(500) NOT NULL,
    Body LONGBLOB NOT NULL,
    MessageType SMALLINT NOT NULL,
    UserIDUploadeder BIGINT NOT NULL,
    TimeSent DATETIME NOT NULL,
    SiteID BIGINT NULL,
    ToAllUsers BOOLEAN NOT NULL DEFAULT FALSE
);

DROP TABLE IF EXISTS MessagesToUsers;
CREATE TABLE MessagesToUsers (
    MessageID BIGINT NOT NULL,
    UserID BIGINT NOT NULL,
    PRIMARY KEY (MessageID, UserID)
);

DROP TABLE IF EXISTS MessagesToMachines;
CREATE TABLE MessagesToMachines (
    MessageID BIGINT NOT NULL,
    MachineID BIGINT NOT NULL,
    PRIMARY KEY (MessageID, MachineID)
);

DROP TABLE IF EXISTS MessagesRead;
CREATE TABLE MessagesRead (
    MessageID BIGINT NOT NULL,
    UserID BIGINT NOT NULL,
    TimeRead DATETIME NOT NULL,
    PRIMARY KEY (MessageID, UserID)
);

DROP TABLE IF EXISTS DealerNews;
CREATE TABLE DealerNews (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    Subject VARCHAR(500) NOT NULL,
    Text MEDIUMTEXT NOT NULL,
    UserIDUploader BIGINT NOT NULL,
    TimeMade DATETIME NOT NULL,
    Attachments INT NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS DealerNewsAttachments;
CREATE TABLE DealerNewsAttachments (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    NewsID BIGINT NOT NULL,
    FileName VARCHAR(260) NOT NULL,
    Data LONGBLOB NOT NULL,
    KEY (NewsID)
);

DROP TABLE IF EXISTS DealerNewsRead;
CREATE TABLE DealerNewsRead (
    NewsID BIGINT NOT NULL,
    UserID BIGINT NOT NULL,
    PRIMARY KEY (NewsID, UserID)
);

DROP TABLE IF EXISTS Features;
CREATE TABLE Features (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    Subject VARCHAR(500) NOT NULL,
    Body MEDIUMTEXT NOT NULL,
    UserIDUploader BIGINT NOT NULL,
    TimeMade DATETIME NOT NULL,
    Attachments INT NOT NULL DEFAULT 0
);

DROP TABLE IF EXISTS FeatureAttachments;
CREATE TABLE FeatureAttachments (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    FeatureID BIGINT NOT NULL,
    AttachmentName VARCHAR(260) NOT NULL,
    AttachmentData LONGBLOB NOT NULL,
    KEY (FeatureID)
);

DROP TABLE IF EXISTS Manuals;
CREATE TABLE Manuals (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    FileName VARCHAR(260) NOT NULL,
    FileType VARCHAR(50) NOT NULL,
    CultureName VARCHAR(50) NOT NULL,
    ManualType SMALLINT NOT NULL,
    ZalriViaProductType SMALLINT NOT NULL,
    UserIDOfUploader BIGINT NOT NULL,
    TimeUpLoaded DATETIME NOT NULL,
    ManualFile LONGBLOB NOT NULL
);

DELIMITER //

-- Messages ---------------------------------------------------------------------------------

DROP FUNCTION IF EXISTS MessageReachesUser //
CREATE FUNCTION MessageReachesUser(pMessageID BIGINT, pUserID BIGINT, pMachineID BIGINT) RETURNS BOOLEAN
READS SQL DATA
BEGIN
    RETURN EXISTS (SELECT 1 FROM Messages m WHERE m.ID = pMessageID AND m.ToAllUsers)
        OR EXISTS (SELECT 1 FROM MessagesToUsers mu WHERE mu.MessageID = pMessageID AND mu.UserID = pUserID)
        OR EXISTS (SELECT 1 FROM Messages m JOIN WorksOnSite w ON w.SiteID = m.SiteID
                   WHERE m.ID = pMessageID AND w.UserID = pUserID)
        OR EXISTS (SELECT 1 FROM MessagesToMachines mm WHERE mm.MessageID = pMessageID AND mm.MachineID = pMachineID);
END //

-- The message list the list procedures share; pMachineID NULL means the user's messages only.
DROP PROCEDURE IF EXISTS MessagesListForUser //
CREATE PROCEDURE MessagesListForUser(IN pUserID BIGINT, IN pMachineID BIGINT, IN pOnlyUnread BOOLEAN)
BEGIN
    SELECT m.ID, m.Subject, m.MessageType, m.UserIDUploadeder, m.TimeSent, COALESCE(u.UserName, '') AS UserNameOfSender
    FROM Messages m LEFT JOIN Users u ON u.ID = m.UserIDUploadeder
    WHERE MessageReachesUser(m.ID, pUserID, pMachineID)
      AND (NOT pOnlyUnread OR NOT EXISTS (SELECT 1 FROM MessagesRead r WHERE r.MessageID = m.ID AND r.UserID = pUserID))
    ORDER BY m.TimeSent DESC, m.ID DESC;
END //

DROP PROCEDURE IF EXISTS MessagesSubjectsForUser //
CREATE PROCEDURE MessagesSubjectsForUser(IN pUserID BIGINT, IN pMachineID BIGINT)
BEGIN
    SELECT m.ID, m.Subject FROM Messages m
    WHERE MessageReachesUser(m.ID, pUserID, pMachineID)
    ORDER BY m.TimeSent DESC, m.ID DESC;
END //

DROP PROCEDURE IF EXISTS MessagesUnreadCount //
CREATE PROCEDURE MessagesUnreadCount(IN pUserID BIGINT, IN pMachineID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Messages m
    WHERE MessageReachesUser(m.ID, pUserID, pMachineID)
      AND NOT EXISTS (SELECT 1 FROM MessagesRead r WHERE r.MessageID = m.ID AND r.UserID = pUserID);
    SELECT n AS NumberOfUnReadMessages;
END //

DROP PROCEDURE IF EXISTS GetAllMessagesForUser //
CREATE PROCEDURE GetAllMessagesForUser(IN UserID BIGINT)
BEGIN
    CALL MessagesListForUser(UserID, NULL, FALSE);
END //

DROP PROCEDURE IF EXISTS GetNewMessagesForUser //
CREATE PROCEDURE GetNewMessagesForUser(IN UserID BIGINT)
BEGIN
    CALL MessagesListForUser(UserID, NULL, TRUE);
END //

DROP PROCEDURE IF EXISTS GetNewMessagesForUserAndMachine //
CREATE PROCEDURE GetNewMessagesForUserAndMachine(IN UserID BIGINT, IN MachineID BIGINT)
BEGIN
    CALL MessagesListForUser(UserID, MachineID, TRUE);
END //

DROP PROCEDURE IF EXISTS GetAllSubjectMessagesForUser //
CREATE PROCEDURE GetAllSubjectMessagesForUser(IN UserID BIGINT)
BEGIN
    CALL MessagesSubjectsForUser(UserID, NULL);
END //

DROP PROCEDURE IF EXISTS GetAllSubjectMessagesForUsersAndMachines //
CREATE PROCEDURE GetAllSubjectMessagesForUsersAndMachines(IN UserID BIGINT, IN MachineID BIGINT)
BEGIN
    CALL MessagesSubjectsForUser(UserID, MachineID);
END //

DROP PROCEDURE IF EXISTS UserGetNumberOfUnReadMessages //
CREATE PROCEDURE UserGetNumberOfUnReadMessages(IN UserID BIGINT)
BEGIN
    CALL MessagesUnreadCount(UserID, NULL);
END //

DROP PROCEDURE IF EXISTS UserAndMachineGetNumberOfUnReadMessages //
CREATE PROCEDURE UserAndMachineGetNumberOfUnReadMessages(IN UserID BIGINT, IN MachineID BIGINT)
BEGIN
    CALL MessagesUnreadCount(UserID, MachineID);
END //

-- Marks every message that reaches the user as read, and stamps the user's LastTimeMessagesRead.
DROP PROCEDURE IF EXISTS UserHasReadMessages //
CREATE PROCEDURE UserHasReadMessages(IN UserID BIGINT)
BEGIN
    INSERT IGNORE INTO MessagesRead (MessageID, UserID, TimeRead)
    SELECT m.ID, UserID, UTC_TIMESTAMP() FROM Messages m WHERE MessageReachesUser(m.ID, UserID, NULL);
    UPDATE Users u SET u.LastTimeMessagesRead = UTC_TIMESTAMP() WHERE u.ID = UserID;
END //

DROP PROCEDURE IF EXISTS GetMessageUserRead //
CREATE PROCEDURE GetMessageUserRead(IN UserID BIGINT)
BEGIN
    SELECT r.MessageID FROM MessagesRead r WHERE r.UserID = UserID;
END //

DROP PROCEDURE IF EXISTS InsertReadMessage //
CREATE PROCEDURE InsertReadMessage(IN MessageID BIGINT, IN UserID BIGINT)
BEGIN
    INSERT IGNORE INTO MessagesRead (MessageID, UserID, TimeRead) VALUES (MessageID, UserID, UTC_TIMESTAMP());
END //

DROP PROCEDURE IF EXISTS InsertProgramUpdateMessage //
CREATE PROCEDURE InsertProgramUpdateMessage(IN Subject VARCHAR(500), IN Body LONGBLOB, IN MessageType SMALLINT, IN UserIDUploadeder BIGINT)
BEGIN
    INSERT INTO Messages (Subject, Body, MessageType, UserIDUploadeder, TimeSent, ToAllUsers)
    VALUES (Subject, Body, MessageType, UserIDUploadeder, UTC_TIMESTAMP(), TRUE);
END //

DROP PROCEDURE IF EXISTS StoreNewMessageToSite //
CREATE PROCEDURE StoreNewMessageToSite(IN Subject VARCHAR(500), IN Body LONGBLOB, IN MessageType SMALLINT, IN UserIDUploadeder BIGINT, IN SiteID BIGINT)
BEGIN
    INSERT INTO Messages (Subject, Body, MessageType, UserIDUploadeder, TimeSent, SiteID)
    VALUES (Subject, Body, MessageType, UserIDUploadeder, UTC_TIMESTAMP(), SiteID);
END //

DROP PROCEDURE IF EXISTS StoreNewMessageMainMessage //
CREATE PROCEDURE StoreNewMessageMainMessage(IN Subject VARCHAR(500), IN Body LONGBLOB, IN MessageType SMALLINT, IN UserIDUploadeder BIGINT, OUT MessageID BIGINT)
BEGIN
    INSERT INTO Messages (Subject, Body, MessageType, UserIDUploadeder, TimeSent)
    VALUES (Subject, Body, MessageType, UserIDUploadeder, UTC_TIMESTAMP());
    SET MessageID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS InsertMessageToUser //
CREATE PROCEDURE InsertMessageToUser(IN MessageID BIGINT, IN UserID BIGINT)
BEGIN
    INSERT IGNORE INTO MessagesToUsers (MessageID, UserID) VALUES (MessageID, UserID);
END //

DROP PROCEDURE IF EXISTS InsertMessageToMachine //
CREATE PROCEDURE InsertMessageToMachine(IN MessageID BIGINT, IN MachineID BIGINT)
BEGIN
    INSERT IGNORE INTO MessagesToMachines (MessageID, MachineID) VALUES (MessageID, MachineID);
END //

DROP PROCEDURE IF EXISTS GetBodyOfMessage //
CREATE PROCEDURE GetBodyOfMessage(IN MessageID BIGINT)
BEGIN
    SELECT m.Body FROM Messages m WHERE m.ID = MessageID;
END //

DROP PROCEDURE IF EXISTS GetMessageFromID //
CREATE PROCEDURE GetMessageFromID(IN MessageID BIGINT)
BEGIN
    SELECT m.ID, m.Subject, m.Body, m.MessageType, m.UserIDUploadeder, m.TimeSent, COALESCE(u.UserName, '') AS NameOfUploader
    FROM Messages m LEFT JOIN Users u ON u.ID = m.UserIDUploadeder
    WHERE m.ID = MessageID;
END //

-- Dealer news: every user sees all news; reading the text marks it read for that user. -------

DROP PROCEDURE IF EXISTS sp_InsertDealerNewsCloud //
CREATE PROCEDURE sp_InsertDealerNewsCloud(OUT NewsID BIGINT, IN Subject VARCHAR(500), IN Text MEDIUMTEXT, IN UserIDUploader BIGINT)
BEGIN
    INSERT INTO DealerNews (Subject, Text, UserIDUploader, TimeMade)
    VALUES (Subject, Text, UserIDUploader, UTC_TIMESTAMP());
    SET NewsID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS sp_InsertDealerNewsAttachmentCloud //
CREATE PROCEDURE sp_InsertDealerNewsAttachmentCloud(IN NewsID BIGINT, IN FileName VARCHAR(260), IN Data LONGBLOB)
BEGIN
    INSERT INTO DealerNewsAttachments (NewsID, FileName, Data) VALUES (NewsID, FileName, Data);
    UPDATE DealerNews n SET n.Attachments = n.Attachments + 1 WHERE n.ID = NewsID;
END //

DROP PROCEDURE IF EXISTS sp_GetAllDealerNewsForUserCloud //
CREATE PROCEDURE sp_GetAllDealerNewsForUserCloud(IN UserID BIGINT)
BEGIN
    SELECT n.ID, n.Subject, n.UserIDUploader, n.TimeMade, COALESCE(u.UserName, '') AS UsernameOfUploader,
           n.Attachments, IF(r.NewsID IS NULL, 0, 1) AS NewsRead
    FROM DealerNews n
    LEFT JOIN Users u ON u.ID = n.UserIDUploader
    LEFT JOIN DealerNewsRead r ON r.NewsID = n.ID AND r.UserID = UserID
    ORDER BY n.TimeMade DESC, n.ID DESC;
END //

DROP PROCEDURE IF EXISTS sp_GetTextInDealerNewsForUserCloud //
CREATE PROCEDURE sp_GetTextInDealerNewsForUserCloud(IN NewsID BIGINT, IN UserID BIGINT)
BEGIN
    INSERT IGNORE INTO DealerNewsRead (NewsID, UserID) SELECT n.ID, UserID FROM DealerNews n WHERE n.ID = NewsID;
    SELECT n.Text FROM DealerNews n WHERE n.ID = NewsID;
END //

DROP PROCEDURE IF EXISTS sp_GetNumberOfNewDealerNewsForUserCloud //
CREATE PROCEDURE sp_GetNumberOfNewDealerNewsForUserCloud(IN UserID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM DealerNews d
    WHERE NOT EXISTS (SELECT 1 FROM DealerNewsRead r WHERE r.NewsID = d.ID AND r.UserID = UserID);
    SELECT n AS NumberOfNewNews;
END //

DROP PROCEDURE IF EXISTS sp_GetDealerNewsAttachmentNamesCloud //
CREATE PROCEDURE sp_GetDealerNewsAttachmentNamesCloud(IN NewsID BIGINT)
BEGIN
    SELECT a.FileName FROM DealerNewsAttachments a WHERE a.NewsID = NewsID ORDER BY a.ID;
END //

DROP PROCEDURE IF EXISTS sp_GetDealerNewsAttachmentCloud //
CREATE PROCEDURE sp_GetDealerNewsAttachmentCloud(IN NewsID BIGINT, IN FileName VARCHAR(260))
BEGIN
    SELECT a.Data FROM DealerNewsAttachments a WHERE a.NewsID = NewsID AND a.FileName = FileName ORDER BY a.ID;
END //

-- Feature requests: the administrator (user 1) sees all, a user those of the own company. ---

DROP PROCEDURE IF EXISTS ZalriViaInsertFeatures //
CREATE PROCEDURE ZalriViaInsertFeatures(OUT ID BIGINT, IN Subject VARCHAR(500), IN Body MEDIUMTEXT, IN UserID BIGINT)
BEGIN
    INSERT INTO Features (Subject, Body, UserIDUploader, TimeMade) VALUES (Subject, Body, UserID, UTC_TIMESTAMP());
    SET ID = LAST_INSERT_ID();
END //

DROP PROCEDURE IF EXISTS ZalriViaInsertAttachments //
CREATE PROCEDURE ZalriViaInsertAttachments(IN ID BIGINT, IN AttachmentName VARCHAR(260), IN AttachmentData LONGBLOB)
BEGIN
    INSERT INTO FeatureAttachments (FeatureID, AttachmentName, AttachmentData) VALUES (ID, AttachmentName, AttachmentData);
    UPDATE Features f SET f.Attachments = f.Attachments + 1 WHERE f.ID = ID;
END //

DROP PROCEDURE IF EXISTS ZalriViaGetFeaturesForDealer //
CREATE PROCEDURE ZalriViaGetFeaturesForDealer(IN UserID BIGINT)
BEGIN
    SELECT f.ID, f.Subject, f.UserIDUploader, f.TimeMade, COALESCE(u.UserName, '') AS UsernameOfUploader, f.Attachments
    FROM Features f LEFT JOIN Users u ON u.ID = f.UserIDUploader
    ORDER BY f.TimeMade DESC, f.ID DESC;
END //

DROP PROCEDURE IF EXISTS ZalriViaGetFeaturesForUser //
CREATE PROCEDURE ZalriViaGetFeaturesForUser(IN UserID BIGINT)
BEGIN
    SELECT f.ID, f.Subject, f.UserIDUploader, f.TimeMade, u.UserName AS UsernameOfUploader, f.Attachments
    FROM Features f
    JOIN Users u ON u.ID = f.UserIDUploader
    JOIN Users me ON me.ID = UserID AND me.CompanyID = u.CompanyID
    ORDER BY f.TimeMade DESC, f.ID DESC;
END //

DROP PROCEDURE IF EXISTS ZalriViaGetBodyForFeatures //
CREATE PROCEDURE ZalriViaGetBodyForFeatures(IN ID BIGINT, IN UserID BIGINT)
BEGIN
    SELECT f.Body FROM Features f WHERE f.ID = ID;
END //

DROP PROCEDURE IF EXISTS ZalriViaGetAttachmentNames //
CREATE PROCEDURE ZalriViaGetAttachmentNames(IN ID BIGINT)
BEGIN
    SELECT a.AttachmentName FROM FeatureAttachments a WHERE a.FeatureID = ID ORDER BY a.ID;
END //

DROP PROCEDURE IF EXISTS ZalriViaGetAttachmentData //
CREATE PROCEDURE ZalriViaGetAttachmentData(IN ID BIGINT, IN AttachmentName VARCHAR(260))
BEGIN
    SELECT a.AttachmentData FROM FeatureAttachments a WHERE a.FeatureID = ID AND a.AttachmentName = AttachmentName ORDER BY a.ID;
END //

-- Manuals ----------------------------------------------------------------------------------

DROP PROCEDURE IF EXISTS StoreNewManual //
CREATE PROCEDURE StoreNewManual(IN FileName VARCHAR(260), IN FileType VARCHAR(50), IN CultureName VARCHAR(50), IN ManualType SMALLINT,
    IN ZalriViaProductType SMALLINT, IN UserIDOfUploader BIGINT, IN ManualFile LONGBLOB)
BEGIN
    INSERT INTO Manuals (FileName, FileType, CultureName, ManualType, ZalriViaProductType, UserIDOfUploader, TimeUpLoaded, ManualFile)
    VALUES (FileName, FileType, CultureName, ManualType, ZalriViaProductType, UserIDOfUploader, UTC_TIMESTAMP(), ManualFile);
END //

DROP PROCEDURE IF EXISTS GetAllManuals //
CREATE PROCEDURE GetAllManuals()
BEGIN
    SELECT m.ID, m.FileName, m.FileType, m.CultureName, m.ManualType, m.ZalriViaProductType, m.UserIDOfUploader, m.TimeUpLoaded
    FROM Manuals m ORDER BY m.ID;
END //

DROP PROCEDURE IF EXISTS GetManualByID //
CREATE PROCEDURE GetManualByID(IN ManualID BIGINT)
BEGIN
    SELECT m.FileName, m.FileType, m.ManualFile FROM Manuals m WHERE m.ID = ManualID;
END //

DELIMITER ;
