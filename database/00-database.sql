-- First file of the ZalriViaOfficeDatabase schema for MariaDB (the database itself is made by stubs/start-database.sh).
-- SYSUTCDATETIME(): SQL Server's UTC clock, so that the code's "SELECT SYSUTCDATETIME()" runs as sent.
DROP FUNCTION IF EXISTS SYSUTCDATETIME;
CREATE FUNCTION SYSUTCDATETIME() RETURNS DATETIME(3) NOT DETERMINISTIC RETURN UTC_TIMESTAMP(3);
