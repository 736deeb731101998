-- Software updates: the office program's update files, the machine-control update files,
-- installation files by type (the MSI installer among them) and the machine installers
-- delivered through the office program.

-- Update files of the office program (MachineControl = 0) and of the machine control
-- (MachineControl = 1). Path is the file's local path with file name.
DROP TABLE IF EXISTS SoftwareUpdateFiles;
CREATE TABLE SoftwareUpdateFiles (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    MachineControl BOOLEAN NOT NULL,
    Name VARCHAR(260) NOT NULL,
    Path VARCHAR(1000) NOT NULL,
    MainFile BOOLEAN NOT NULL,
    VersionNumber VARCHAR(43) NOT NULL,
    VersionNumberMainFile VARCHAR(43) NOT NULL,
    Bytes LONGBLOB NOT NULL,
    TimeUploaded DATETIME NOT NULL
);

-- One installation file per type. VersionNumber is set for the MSI installer only.
DROP TABLE IF EXISTS InstallationFiles;
CREATE TABLE InstallationFiles (
    InstallationFileType SMALLINT NOT NULL PRIMARY KEY,
    Name VARCHAR(260) NOT NULL,
    InstallationFile LONGBLOB NOT NULL,
    VersionNumber VARCHAR(43) NULL,
    TimeUploaded DATETIME NOT NULL
);

-- Machine installers delivered through the office program; WindowsCE = 1 for the
-- Windows CE (reuse PC) installers.
DROP TABLE IF EXISTS ZalriViaOfficeFilesVersions;
CREATE TABLE ZalriViaOfficeFilesVersions (
    ID BIGINT AUTO_INCREMENT PRIMARY KEY,
    WindowsCE BOOLEAN NOT NULL,
    VersionNumber VARCHAR(43) NOT NULL,
    InstallationFile LONGBLOB NOT NULL,
    TimeUploaded DATETIME NOT NULL
);

DELIMITER //

-- Shared by the office and machine-control procedures below. mainFile comes as the text
-- "True" or "False".
DROP PROCEDURE IF EXISTS SoftwareUpdateFileInsert //
CREATE PROCEDURE SoftwareUpdateFileInsert(IN machineControl BOOLEAN, IN name VARCHAR(260), IN path VARCHAR(1000),
    IN mainFile VARCHAR(10), IN versionNumber VARCHAR(43), IN bytes LONGBLOB, IN versionNumberMainFile VARCHAR(43))
BEGIN
    INSERT INTO SoftwareUpdateFiles (MachineControl, Name, Path, MainFile, VersionNumber, VersionNumberMainFile, Bytes, TimeUploaded)
    VALUES (machineControl, name, path, mainFile = 'True', versionNumber, versionNumberMainFile, bytes, UTC_TIMESTAMP());
END //

-- The version numbers are changed only when updateVersionNumber is set.
DROP PROCEDURE IF EXISTS SoftwareUpdateFileUpdate //
CREATE PROCEDURE SoftwareUpdateFileUpdate(IN machineControl BOOLEAN, IN updateVersionNumber BOOLEAN, IN versionNumberMainFile VARCHAR(43),
    IN mainFile VARCHAR(10), IN name VARCHAR(260), IN path VARCHAR(1000), IN versionNumber VARCHAR(43), IN bytes LONGBLOB)
BEGIN
    UPDATE SoftwareUpdateFiles f
    SET f.Bytes = bytes, f.MainFile = (mainFile = 'True'), f.TimeUploaded = UTC_TIMESTAMP(),
        f.VersionNumber = IF(updateVersionNumber, versionNumber, f.VersionNumber),
        f.VersionNumberMainFile = IF(updateVersionNumber, versionNumberMainFile, f.VersionNumberMainFile)
    WHERE f.MachineControl = machineControl AND f.Name = name AND f.Path = path;
END //

DROP PROCEDURE IF EXISTS SoftwareUpdateFileSelectAll //
CREATE PROCEDURE SoftwareUpdateFileSelectAll(IN machineControl BOOLEAN)
BEGIN
    SELECT f.Name, f.Path, f.VersionNumber, f.TimeUploaded, f.MainFile, f.VersionNumberMainFile
    FROM SoftwareUpdateFiles f WHERE f.MachineControl = machineControl ORDER BY f.ID;
END //

DROP PROCEDURE IF EXISTS SoftwareUpdateFileDelete //
CREATE PROCEDURE SoftwareUpdateFileDelete(IN machineControl BOOLEAN, IN name VARCHAR(260), IN path VARCHAR(1000))
BEGIN
    DELETE f FROM SoftwareUpdateFiles f WHERE f.MachineControl = machineControl AND f.Name = name AND f.Path = path;
END //

DROP PROCEDURE IF EXISTS SoftwareUpdateFilePaths //
CREATE PROCEDURE SoftwareUpdateFilePaths(IN machineControl BOOLEAN)
BEGIN
    SELECT f.Path FROM SoftwareUpdateFiles f WHERE f.MachineControl = machineControl ORDER BY f.ID;
END //

-- The office program's update files.
DROP PROCEDURE IF EXISTS InsertSoftwareUpdateToZalriViaOfficeFiles //
CREATE PROCEDURE InsertSoftwareUpdateToZalriViaOfficeFiles(IN name VARCHAR(260), IN path VARCHAR(1000), IN mainFile VARCHAR(10),
    IN versionNumber VARCHAR(43), IN bytes LONGBLOB, IN versionNumberMainFile VARCHAR(43))
BEGIN
    CALL SoftwareUpdateFileInsert(0, name, path, mainFile, versionNumber, bytes, versionNumberMainFile);
END //

DROP PROCEDURE IF EXISTS UpdateSoftwareUpdateZalriViaOfficeFiles //
CREATE PROCEDURE UpdateSoftwareUpdateZalriViaOfficeFiles(IN updateVersionNumber BOOLEAN, IN versionNumberMainFile VARCHAR(43),
    IN mainFile VARCHAR(10), IN name VARCHAR(260), IN path VARCHAR(1000), IN versionNumber VARCHAR(43), IN bytes LONGBLOB)
BEGIN
    CALL SoftwareUpdateFileUpdate(0, updateVersionNumber, versionNumberMainFile, mainFile, name, path, versionNumber, bytes);
END //

DROP PROCEDURE IF EXISTS DeleteFileFromSoftwareUpdateZalriViaOffice //
CREATE PROCEDURE DeleteFileFromSoftwareUpdateZalriViaOffice(IN name VARCHAR(260), IN path VARCHAR(1000))
BEGIN
    CALL SoftwareUpdateFileDelete(0, name, path);
END //

DROP PROCEDURE IF EXISTS GetAllSoftwareUpdateZalriViaOfficeFiles //
CREATE PROCEDURE GetAllSoftwareUpdateZalriViaOfficeFiles()
BEGIN
    CALL SoftwareUpdateFileSelectAll(0);
END //

DROP PROCEDURE IF EXISTS GetAllSoftwareUpdateZalriViaOfficeFilesWithoutVersionNumber //
CREATE PROCEDURE GetAllSoftwareUpdateZalriViaOfficeFilesWithoutVersionNumber()
BEGIN
    CALL SoftwareUpdateFilePaths(0);
END //

-- Path and version of every office update file; UpdateProgram picks the newer ones.
DROP PROCEDURE IF EXISTS GetFileVersionNumbers //
CREATE PROCEDURE GetFileVersionNumbers()
BEGIN
    SELECT f.Path, f.VersionNumber FROM SoftwareUpdateFiles f WHERE f.MachineControl = 0 ORDER BY f.ID;
END //

-- One row per path of the comma-separated list, in the order given (the newest upload of
-- that path); none for an empty list.
DROP PROCEDURE IF EXISTS GetMultipleFiles //
CREATE PROCEDURE GetMultipleFiles(IN concatedFilePaths VARCHAR(8000))
BEGIN
    WITH RECURSIVE parts (n, p, rest) AS (
        SELECT 1, SUBSTRING_INDEX(concatedFilePaths, ',', 1),
               IF(LOCATE(',', concatedFilePaths) > 0, SUBSTRING(concatedFilePaths, LOCATE(',', concatedFilePaths) + 1), NULL)
        UNION ALL
        SELECT parts.n + 1, SUBSTRING_INDEX(parts.rest, ',', 1),
               IF(LOCATE(',', parts.rest) > 0, SUBSTRING(parts.rest, LOCATE(',', parts.rest) + 1), NULL)
        FROM parts WHERE parts.rest IS NOT NULL
    )
    SELECT (SELECT f.Bytes FROM SoftwareUpdateFiles f WHERE f.MachineControl = 0 AND f.Path = parts.p ORDER BY f.ID DESC LIMIT 1) AS Bytes
    FROM parts WHERE parts.p <> '' ORDER BY parts.n;
END //

-- The machine-control update files.
DROP PROCEDURE IF EXISTS InsertSoftwareUpdateMachineControlFile //
CREATE PROCEDURE InsertSoftwareUpdateMachineControlFile(IN name VARCHAR(260), IN path VARCHAR(1000), IN mainFile VARCHAR(10),
    IN versionNumber VARCHAR(43), IN bytes LONGBLOB, IN versionNumberMainFile VARCHAR(43))
BEGIN
    CALL SoftwareUpdateFileInsert(1, name, path, mainFile, versionNumber, bytes, versionNumberMainFile);
END //

DROP PROCEDURE IF EXISTS UpdateSoftwareUpdateZalriViaMachineControlFiles //
CREATE PROCEDURE UpdateSoftwareUpdateZalriViaMachineControlFiles(IN updateVersionNumber BOOLEAN, IN versionNumberMainFile VARCHAR(43),
    IN mainFile VARCHAR(10), IN name VARCHAR(260), IN path VARCHAR(1000), IN versionNumber VARCHAR(43), IN bytes LONGBLOB)
BEGIN
    CALL SoftwareUpdateFileUpdate(1, updateVersionNumber, versionNumberMainFile, mainFile, name, path, versionNumber, bytes);
END //

DROP PROCEDURE IF EXISTS DeleteFileFromSoftwareUpdateMachineControl //
CREATE PROCEDURE DeleteFileFromSoftwareUpdateMachineControl(IN name VARCHAR(260), IN path VARCHAR(1000))
BEGIN
    CALL SoftwareUpdateFileDelete(1, name, path);
END //

DROP PROCEDURE IF EXISTS GetAllSoftwareUpdateZalriViaMachineControlFiles //
CREATE PROCEDURE GetAllSoftwareUpdateZalriViaMachineControlFiles()
BEGIN
    CALL SoftwareUpdateFileSelectAll(1);
END //

DROP PROCEDURE IF EXISTS DoesFilesExistZalriViaMachineControl //
CREATE PROCEDURE DoesFilesExistZalriViaMachineControl()
BEGIN
    CALL SoftwareUpdateFilePaths(1);
END //

DROP PROCEDURE IF EXISTS GetMachineControlUpdate //
CREATE PROCEDURE GetMachineControlUpdate()
BEGIN
    SELECT f.Name, f.Bytes FROM SoftwareUpdateFiles f WHERE f.MachineControl = 1 ORDER BY f.ID;
END //

-- The main-file version of every upload, oldest first, so the caller's last row is the newest.
DROP PROCEDURE IF EXISTS GetVersionNumberForUsbUpdate //
CREATE PROCEDURE GetVersionNumberForUsbUpdate()
BEGIN
    SELECT f.VersionNumberMainFile FROM SoftwareUpdateFiles f WHERE f.MachineControl = 1 ORDER BY f.ID;
END //

-- Installation files, one per type.
DROP PROCEDURE IF EXISTS GetInstallationFile //
CREATE PROCEDURE GetInstallationFile(IN installationFileType SMALLINT)
BEGIN
    SELECT i.Name, i.InstallationFile FROM InstallationFiles i WHERE i.InstallationFileType = installationFileType;
END //

DROP PROCEDURE IF EXISTS InstallationFileInsert //
CREATE PROCEDURE InstallationFileInsert(IN installationFileType SMALLINT, IN name VARCHAR(260), IN installationFile LONGBLOB)
BEGIN
    INSERT INTO InstallationFiles (InstallationFileType, Name, InstallationFile, VersionNumber, TimeUploaded)
    VALUES (installationFileType, name, installationFile, NULL, UTC_TIMESTAMP());
END //

DROP PROCEDURE IF EXISTS InstallationFileUpdate //
CREATE PROCEDURE InstallationFileUpdate(IN installationFileType SMALLINT, IN name VARCHAR(260), IN installationFile LONGBLOB)
BEGIN
    UPDATE InstallationFiles i SET i.Name = name, i.InstallationFile = installationFile, i.TimeUploaded = UTC_TIMESTAMP()
    WHERE i.InstallationFileType = installationFileType;
END //

-- The MSI installer is the installation file of type MSI (InstallationFileType.MSI = 0),
-- stored with its version.
DROP PROCEDURE IF EXISTS InsertNewVersionOfZalriViaOfficeMSIInstaller //
CREATE PROCEDURE InsertNewVersionOfZalriViaOfficeMSIInstaller(IN DPDatabaseOfficeVersion VARCHAR(43), IN name VARCHAR(260), IN bytes LONGBLOB)
BEGIN
    REPLACE INTO InstallationFiles (InstallationFileType, Name, InstallationFile, VersionNumber, TimeUploaded)
    VALUES (0, name, bytes, DPDatabaseOfficeVersion, UTC_TIMESTAMP());
END //

DROP PROCEDURE IF EXISTS GetZalriViaOfficeSoftwareUpdateVersionNumberForMSI //
CREATE PROCEDURE GetZalriViaOfficeSoftwareUpdateVersionNumberForMSI()
BEGIN
    SELECT i.VersionNumber FROM InstallationFiles i WHERE i.InstallationFileType = 0 AND i.VersionNumber IS NOT NULL;
END //

-- Machine installers delivered through the office program.
DROP PROCEDURE IF EXISTS InsertNewZalriViaOfficeFilesVersion //
CREATE PROCEDURE InsertNewZalriViaOfficeFilesVersion(IN versionNumber VARCHAR(43), IN installationFile LONGBLOB)
BEGIN
    INSERT INTO ZalriViaOfficeFilesVersions (WindowsCE, VersionNumber, InstallationFile, TimeUploaded)
    VALUES (0, versionNumber, installationFile, UTC_TIMESTAMP());
END //

DROP PROCEDURE IF EXISTS InsertNewZalriViaOfficeFilesVersionWindowsCE //
CREATE PROCEDURE InsertNewZalriViaOfficeFilesVersionWindowsCE(IN versionNumber VARCHAR(43), IN installationFile LONGBLOB)
BEGIN
    INSERT INTO ZalriViaOfficeFilesVersions (WindowsCE, VersionNumber, InstallationFile, TimeUploaded)
    VALUES (1, versionNumber, installationFile, UTC_TIMESTAMP());
END //

DROP PROCEDURE IF EXISTS GetNewestVersionNumberForUpdateThroughDPOffice //
CREATE PROCEDURE GetNewestVersionNumberForUpdateThroughDPOffice()
BEGIN
    SELECT v.ID, v.VersionNumber FROM ZalriViaOfficeFilesVersions v WHERE v.WindowsCE = 0 ORDER BY v.ID;
END //

DROP PROCEDURE IF EXISTS GetNewestVersionNumberForUpdateThroughDPOfficeWindowsCE //
CREATE PROCEDURE GetNewestVersionNumberForUpdateThroughDPOfficeWindowsCE()
BEGIN
    SELECT v.ID, v.VersionNumber FROM ZalriViaOfficeFilesVersions v WHERE v.WindowsCE = 1 ORDER BY v.ID;
END //

DELIMITER ;
