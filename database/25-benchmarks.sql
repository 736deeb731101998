-- Benchmarks of the sites, the companies' accuracy standards, the standard linked to a measuring
-- device on a site, accuracy tests and who gets accuracy reports: the tables and the stored
-- procedures of DocumentationOperations and SiteOperations.
-- The measuring devices themselves are in 40-devices.sql; the link here holds only the device's ID.

DROP TABLE IF EXISTS Benchmarks;
CREATE TABLE Benchmarks (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SiteID BIGINT NOT NULL,
    Northing DOUBLE NOT NULL,
    Easting DOUBLE NOT NULL,
    Height DOUBLE NOT NULL,
    CreatedByUserID BIGINT NOT NULL DEFAULT 0,
    Official BOOLEAN NOT NULL DEFAULT FALSE,
    Name VARCHAR(255) NOT NULL DEFAULT '',
    Active BOOLEAN NULL,
    KEY (SiteID)
);

DROP TABLE IF EXISTS BenchmarkAccuracy;
CREATE TABLE BenchmarkAccuracy (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CompanyID BIGINT NOT NULL,
    Name VARCHAR(255) NOT NULL DEFAULT '',
    ApprovedHorisontal DOUBLE NOT NULL,
    ApprovedVertical DOUBLE NOT NULL,
    QuestionableHorisontal DOUBLE NOT NULL,
    QuestionableVertical DOUBLE NOT NULL,
    KEY (CompanyID)
);

-- One standard per measuring device and site; a new link replaces the old one (and gets a new ID,
-- so the highest ID is the newest link of a device).
DROP TABLE IF EXISTS MeasuringDeviceBenchmarkAccuracy;
CREATE TABLE MeasuringDeviceBenchmarkAccuracy (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    MeasuringDeviceID BIGINT NOT NULL,
    SiteID BIGINT NOT NULL,
    MachineName VARCHAR(255) NOT NULL DEFAULT '',
    BenchmarkAccuracyID BIGINT NOT NULL,
    UNIQUE KEY (MeasuringDeviceID, SiteID)
);

DROP TABLE IF EXISTS BenchmarkTests;
CREATE TABLE BenchmarkTests (
    ID BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    BenchmarkID BIGINT NOT NULL,
    LocationSystemID BIGINT NOT NULL,
    UserID BIGINT NOT NULL,
    OffsetVerticalInMeters DOUBLE NOT NULL,
    OffsetHorizontalInMeters DOUBLE NOT NULL,
    TimeTaken DATETIME NOT NULL,
    BenchmarkAccuracyID BIGINT NOT NULL DEFAULT 0,
    MachineControlMachineName VARCHAR(255) NULL,
    MachineControlBucketName VARCHAR(255) NULL,
    LastUnitID BIGINT NULL,
    KEY (BenchmarkID)
);

DROP TABLE IF EXISTS AccuracyReportRules;
CREATE TABLE AccuracyReportRules (
    SiteID BIGINT NOT NULL,
    UserID BIGINT NOT NULL,
    SendByEmail BOOLEAN NOT NULL DEFAULT FALSE,
    SendByZalriViaOffice BOOLEAN NOT NULL DEFAULT FALSE,
    WhenToSendReport TINYINT UNSIGNED NOT NULL DEFAULT 0,
    WarnIfFailed BOOLEAN NULL,
    KEY (SiteID)
);

DELIMITER //

-- ---------------------------------------------------------------- benchmarks

-- insertBenchmark and insertBenchMark.
DROP PROCEDURE IF EXISTS insertBenchmark //
CREATE PROCEDURE insertBenchmark(IN SiteID BIGINT, IN Northing DOUBLE, IN Easting DOUBLE, IN Height DOUBLE,
    IN CreatedByUserID BIGINT, IN Official BOOLEAN, IN Name VARCHAR(255), IN Active BOOLEAN)
BEGIN
    INSERT INTO Benchmarks (SiteID, Northing, Easting, Height, CreatedByUserID, Official, Name, Active)
    VALUES (SiteID, Northing, Easting, Height, IFNULL(CreatedByUserID, 0), IFNULL(Official, FALSE), IFNULL(Name, ''),
        Active);
END //

-- updateBenchmark (no SiteID: the site stays) and updateBenchMark (with SiteID).
DROP PROCEDURE IF EXISTS updateBenchmark //
CREATE PROCEDURE updateBenchmark(IN ID BIGINT, IN Northing DOUBLE, IN Easting DOUBLE, IN Height DOUBLE,
    IN CreatedByUserID BIGINT, IN Official BOOLEAN, IN Name VARCHAR(255), IN Active BOOLEAN, IN SiteID BIGINT)
BEGIN
    UPDATE Benchmarks b SET b.SiteID = IFNULL(SiteID, b.SiteID), b.Northing = Northing, b.Easting = Easting,
        b.Height = Height, b.CreatedByUserID = IFNULL(CreatedByUserID, 0), b.Official = IFNULL(Official, FALSE),
        b.Name = IFNULL(Name, ''), b.Active = Active
    WHERE b.ID = ID;
END //

DROP PROCEDURE IF EXISTS SelectBenchmarkOnSite //
CREATE PROCEDURE SelectBenchmarkOnSite(IN siteID BIGINT)
BEGIN
    SELECT b.ID, b.SiteID, b.Northing, b.Easting, b.Height, b.CreatedByUserID, b.Official, b.Name, b.Active
    FROM Benchmarks b WHERE b.SiteID = siteID ORDER BY b.ID;
END //

-- One benchmark of the site: the first one made.
DROP PROCEDURE IF EXISTS SelectOneBenchmarkOnsite //
CREATE PROCEDURE SelectOneBenchmarkOnsite(IN siteID BIGINT)
BEGIN
    SELECT b.ID, b.SiteID, b.Northing, b.Easting, b.Height, b.CreatedByUserID, b.Official, b.Name, b.Active
    FROM Benchmarks b WHERE b.SiteID = siteID ORDER BY b.ID LIMIT 1;
END //

DROP PROCEDURE IF EXISTS SelectNumberofBenchmarks //
CREATE PROCEDURE SelectNumberofBenchmarks(IN siteID BIGINT)
BEGIN
    DECLARE n INT;
    SELECT COUNT(*) INTO n FROM Benchmarks b WHERE b.SiteID = siteID;
    SELECT n AS NumberOfBenchmarks;
END //

DROP PROCEDURE IF EXISTS DeleteBenchmark //
CREATE PROCEDURE DeleteBenchmark(IN ID BIGINT)
BEGIN
    DELETE b FROM Benchmarks b WHERE b.ID = ID;
END //

-- ---------------------------------------------------------------- accuracy standards

DROP PROCEDURE IF EXISTS insertBenchmarkAccuracy //
CREATE PROCEDURE insertBenchmarkAccuracy(IN ApprovedHorisontal DOUBLE, IN ApprovedVertical DOUBLE,
    IN QuestionableVertical DOUBLE, IN QuestionableHorisontal DOUBLE, IN Name VARCHAR(255), IN CompanyID BIGINT,
    OUT New_ID BIGINT)
BEGIN
    INSERT INTO BenchmarkAccuracy (CompanyID, Name, ApprovedHorisontal, ApprovedVertical, QuestionableHorisontal,
        QuestionableVertical)
    VALUES (CompanyID, IFNULL(Name, ''), ApprovedHorisontal, ApprovedVertical, QuestionableHorisontal,
        QuestionableVertical);
    SET New_ID = LAST_INSERT_ID();
END //

-- The code sends ID as a float.
DROP PROCEDURE IF EXISTS updateBenchmarkAccuracy //
CREATE PROCEDURE updateBenchmarkAccuracy(IN ID DOUBLE, IN ApprovedHorisontal DOUBLE, IN ApprovedVertical DOUBLE,
    IN QuestionableVertical DOUBLE, IN QuestionableHorisontal DOUBLE, IN Name VARCHAR(255), IN CompanyID BIGINT)
BEGIN
    UPDATE BenchmarkAccuracy a SET a.ApprovedHorisontal = ApprovedHorisontal, a.ApprovedVertical = ApprovedVertical,
        a.QuestionableVertical = QuestionableVertical, a.QuestionableHorisontal = QuestionableHorisontal,
        a.Name = IFNULL(Name, ''), a.CompanyID = CompanyID
    WHERE a.ID = ID;
END //

-- The company's standards in order of name (the first one is the company's default).
DROP PROCEDURE IF EXISTS getAllAccuracyStandardInfo //
CREATE PROCEDURE getAllAccuracyStandardInfo(IN CompanyID BIGINT)
BEGIN
    SELECT a.ID, a.Name, a.ApprovedHorisontal, a.ApprovedVertical, a.QuestionableHorisontal, a.QuestionableVertical
    FROM BenchmarkAccuracy a WHERE a.CompanyID = CompanyID ORDER BY a.Name, a.ID;
END //

-- Questionable vertical before horizontal here.
DROP PROCEDURE IF EXISTS getBencharkAccuracyInfoFromBAid //
CREATE PROCEDURE getBencharkAccuracyInfoFromBAid(IN BenchmarkAccuracyID BIGINT)
BEGIN
    SELECT a.ApprovedHorisontal, a.ApprovedVertical, a.QuestionableVertical, a.QuestionableHorisontal, a.Name,
        a.CompanyID
    FROM BenchmarkAccuracy a WHERE a.ID = BenchmarkAccuracyID;
END //

-- ---------------------------------------------------------------- a measuring device's standard

DROP PROCEDURE IF EXISTS getBenchmarkAccuracyInfoFromMachineIDAndSiteID //
CREATE PROCEDURE getBenchmarkAccuracyInfoFromMachineIDAndSiteID(IN MachineName VARCHAR(255),
    IN MeasuringDeviceID BIGINT, IN SiteID BIGINT)
BEGIN
    SELECT a.ApprovedHorisontal, a.ApprovedVertical, a.QuestionableVertical, a.QuestionableHorisontal, a.Name,
        a.CompanyID, a.ID
    FROM MeasuringDeviceBenchmarkAccuracy l JOIN BenchmarkAccuracy a ON a.ID = l.BenchmarkAccuracyID
    WHERE l.MeasuringDeviceID = MeasuringDeviceID AND l.SiteID = SiteID;
END //

-- The device's links on any site, the newest last.
DROP PROCEDURE IF EXISTS getBenchmarkIDFromMachineID //
CREATE PROCEDURE getBenchmarkIDFromMachineID(IN MachineName VARCHAR(255), IN MeasuringDeviceID BIGINT)
BEGIN
    SELECT a.ApprovedHorisontal, a.ApprovedVertical, a.QuestionableVertical, a.QuestionableHorisontal, a.Name,
        a.CompanyID, a.ID
    FROM MeasuringDeviceBenchmarkAccuracy l JOIN BenchmarkAccuracy a ON a.ID = l.BenchmarkAccuracyID
    WHERE l.MeasuringDeviceID = MeasuringDeviceID ORDER BY l.ID;
END //

DROP PROCEDURE IF EXISTS insertLinkMeasuringDeviceBenchmarkAccuracy //
CREATE PROCEDURE insertLinkMeasuringDeviceBenchmarkAccuracy(IN MachineID BIGINT, IN BenchmarkAccuracyID BIGINT,
    IN MachineName VARCHAR(255), IN SiteID BIGINT)
BEGIN
    REPLACE INTO MeasuringDeviceBenchmarkAccuracy (MeasuringDeviceID, SiteID, MachineName, BenchmarkAccuracyID)
    VALUES (MachineID, SiteID, IFNULL(MachineName, ''), BenchmarkAccuracyID);
END //

-- ---------------------------------------------------------------- accuracy tests

-- The test is stamped now, with the standard linked to the device on the benchmark's site (0: none) and the
-- device's current unit.
DROP PROCEDURE IF EXISTS InsertBenchmarkTest //
CREATE PROCEDURE InsertBenchmarkTest(IN benchmarkID BIGINT, IN locationSystemID BIGINT, IN userID BIGINT,
    IN offsetVerticalInMeters DOUBLE, IN offsetHorizontalInMeters DOUBLE, IN machineControlMachineName VARCHAR(255),
    IN machineControlBucketName VARCHAR(255))
BEGIN
    INSERT INTO BenchmarkTests (BenchmarkID, LocationSystemID, UserID, OffsetVerticalInMeters,
        OffsetHorizontalInMeters, TimeTaken, BenchmarkAccuracyID, MachineControlMachineName, MachineControlBucketName,
        LastUnitID)
    VALUES (benchmarkID, locationSystemID, userID, offsetVerticalInMeters, offsetHorizontalInMeters, UTC_TIMESTAMP(),
        IFNULL((SELECT l.BenchmarkAccuracyID FROM MeasuringDeviceBenchmarkAccuracy l JOIN Benchmarks b
                ON b.SiteID = l.SiteID WHERE b.ID = benchmarkID AND l.MeasuringDeviceID = locationSystemID), 0),
        machineControlMachineName, machineControlBucketName,
        (SELECT d.CurrentUnitID FROM MeasuringDevices d WHERE d.ID = locationSystemID));
END //

DROP PROCEDURE IF EXISTS SelectBenchmarkTest //
CREATE PROCEDURE SelectBenchmarkTest(IN siteID BIGINT)
BEGIN
    SELECT t.BenchmarkID, t.LocationSystemID, t.UserID, t.OffsetVerticalInMeters, t.OffsetHorizontalInMeters,
        t.TimeTaken, t.BenchmarkAccuracyID, t.MachineControlMachineName, t.MachineControlBucketName, t.LastUnitID
    FROM BenchmarkTests t JOIN Benchmarks b ON b.ID = t.BenchmarkID
    WHERE b.SiteID = siteID ORDER BY t.ID;
END //

-- ---------------------------------------------------------------- accuracy report rules

DROP PROCEDURE IF EXISTS SelectAccuracyReportRules //
CREATE PROCEDURE SelectAccuracyReportRules(IN siteID BIGINT)
BEGIN
    SELECT r.SendByZalriViaOffice, r.SendByEmail, r.UserID, IFNULL(u.UserName, '') AS UserName, r.WhenToSendReport,
        r.WarnIfFailed
    FROM AccuracyReportRules r LEFT JOIN Users u ON u.ID = r.UserID
    WHERE r.SiteID = siteID;
END //

DROP PROCEDURE IF EXISTS DeleteAccuracyReportRule //
CREATE PROCEDURE DeleteAccuracyReportRule(IN siteID BIGINT)
BEGIN
    DELETE r FROM AccuracyReportRules r WHERE r.SiteID = siteID;
END //

DROP PROCEDURE IF EXISTS InsertAccuracyReportRules //
CREATE PROCEDURE InsertAccuracyReportRules(IN siteID BIGINT, IN userID BIGINT, IN sendByEmail BOOLEAN,
    IN sendByZalriViaOffice BOOLEAN, IN whenToSendReport TINYINT UNSIGNED, IN warnIfFailed BOOLEAN)
BEGIN
    INSERT INTO AccuracyReportRules (SiteID, UserID, SendByEmail, SendByZalriViaOffice, WhenToSendReport, WarnIfFailed)
    VALUES (siteID, userID, IFNULL(sendByEmail, FALSE), IFNULL(sendByZalriViaOffice, FALSE),
        IFNULL(whenToSendReport, 0), warnIfFailed);
END //

DELIMITER ;
