/*
 * Supplies the database connection string and the fixed names of stored procedures and their
 * parameters as get-only static properties. The private databaseMode field drives both
 * ServerWebAddress and ConnectionStringZalriViaOfficeDatabase. The connection string embeds
 * ServerWebAddress and ZalriViaOfficeDataBaseName, so changing the mode moves every SqlConnection
 * built from this class to the other server and login settings at once. Each read re-evaluates its
 * getter, and nothing is cached.
 */
using System.Text;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Class containing static variables needed for remote access, if in debug mode the strings will point at a test database 
    /// </summary>
    public static class RemoteDatabaseStrings
    {
        #region Instance variables
        /// <summary>
        /// Numbering starts at 1, so local is 1, alwaysRelease is 2 and AlwaysDebug is 3; the
        /// default value 0 is not a named member.
        /// </summary>
        private enum DatabaseMode {local = 1 ,alwaysRelease, AlwaysDebug }
        /// <summary>
        /// The field is private and assigned only here, so the mode is fixed at build time;
        /// pointing at another database means editing this initializer.
        /// </summary>
        private static DatabaseMode databaseMode = DatabaseMode.local;
        #endregion
        /// <summary>
        /// Initial Catalog in every branch of the connection string comes from this property.
        /// </summary>
        public static string ZalriViaOfficeDataBaseName { get { return "ZalriViaOfficeDatabase"; } }
        public static string ServerWebAddress
        {
            get
            {
                // Only AlwaysDebug selects the first host, while local and alwaysRelease both get
                // the second. As a result, local differs from AlwaysDebug only by server, and from
                // alwaysRelease only by login and timeout settings.
                if (databaseMode == DatabaseMode.AlwaysDebug)
                {
                    return "test-server.example";
                }
                else
                {
                    return "database-server.example";
                }
            }
        }
     
        /// <summary>
        /// The main Database connections string
        /// </summary>
        public static string ConnectionStringZalriViaOfficeDatabase
        {
            // Rebuilt from the current mode on every read. For local, the result is Data Source=
            // followed by the ServerWebAddress value, then ;Initial
            // Catalog=ZalriViaOfficeDatabase;Integrated Security =True;Connect Timeout=8. That
            // means Windows authentication and an eight-second connect timeout, since SqlClient
            // counts this setting in seconds.
            get
            {
                StringBuilder sb = new StringBuilder();
                switch (databaseMode)
                {
                    case DatabaseMode.local:
                        sb.Append("");
                        sb.Append(@"Data Source=" + ServerWebAddress + @";Initial Catalog=" + ZalriViaOfficeDataBaseName + @";");
                        sb.Append("Integrated Security =True");
                        sb.Append(";Connect Timeout=8");
                        sb.Append("");
                        break;
                    // Writes only the server and catalog, so authentication and the connect
                    // timeout are left to SqlClient's defaults.
                    case DatabaseMode.alwaysRelease:
                        sb.Append("");
                        sb.Append(@"Data Source=" + ServerWebAddress + @";Initial Catalog=" + ZalriViaOfficeDataBaseName + @";");
                        sb.Append("");
                        sb.Append("");
                        break;
                    // Same settings as local; only the host returned by ServerWebAddress differs.
                    case DatabaseMode.AlwaysDebug:
                        sb.Append("");
                        sb.Append(@"Data Source=" + ServerWebAddress + @";Initial Catalog=" + ZalriViaOfficeDataBaseName + @";");
                        sb.Append("Integrated Security =True");
                        sb.Append(";Connect Timeout=8");
                        sb.Append("");
                        break;
                }


                return sb.ToString();
            }
        }

        /// <summary>
        /// Names of the stored procedures the backup and software update operations call
        /// </summary>
        public static string StoredProcedureDeleteFileFromSoftwareUpdateMachineControl { get { return "DeleteFileFromSoftwareUpdateMachineControl"; } }
        /// <summary>
        /// Unlike the literal procedure names in NewsOperations and PositionSystemOperations, these
        /// carry no sp_ prefix. Each value must match the database's procedure name exactly,
        /// because a mismatch only shows up when the command runs.
        /// </summary>
        public static string StoredProcedureDeleteFileFromSoftwareUpdateZalriViaOffice { get { return "DeleteFileFromSoftwareUpdateZalriViaOffice"; } }
        public static string StoredProcedureDoesFilesExistZalriViaMachineControl { get { return "DoesFilesExistZalriViaMachineControl"; } }
        public static string StoredProcedureGetAllSoftwareUpdateZalriViaMachineControlFiles { get { return "GetAllSoftwareUpdateZalriViaMachineControlFiles"; } }
        public static string StoredProcedureGetAllSoftwareUpdateZalriViaOfficeFiles { get { return "GetAllSoftwareUpdateZalriViaOfficeFiles"; } }
        public static string StoredProcedureGetAllSoftwareUpdateZalriViaOfficeFilesWithoutVersionNumber { get { return "GetAllSoftwareUpdateZalriViaOfficeFilesWithoutVersionNumber"; } }
        public static string StoredProcedureGetFileVersionNumbers { get { return "GetFileVersionNumbers"; } }
        public static string StoredProcedureGetInstallationFile { get { return "GetInstallationFile"; } }
        public static string StoredProcedureGetMachineControlUpdate { get { return "GetMachineControlUpdate"; } }
        public static string StoredProcedureGetMultipleFiles { get { return "GetMultipleFiles"; } }
        public static string StoredProcedureGetNewestVersionNumberForUpdateThroughDPOffice { get { return "GetNewestVersionNumberForUpdateThroughDPOffice"; } }
        public static string StoredProcedureGetNewestVersionNumberForUpdateThroughDPOfficeWindowsCE { get { return "GetNewestVersionNumberForUpdateThroughDPOfficeWindowsCE"; } }
        public static string StoredProcedureGetVersionNumberForUsbUpdate { get { return "GetVersionNumberForUsbUpdate"; } }
        public static string StoredProcedureGetZalriViaOfficeSoftwareUpdateVersionNumberForMSI { get { return "GetZalriViaOfficeSoftwareUpdateVersionNumberForMSI"; } }
        public static string StoredProcedureInsertNewVersionOfZalriViaOfficeMSIInstaller { get { return "InsertNewVersionOfZalriViaOfficeMSIInstaller"; } }
        public static string StoredProcedureInsertNewZalriViaOfficeFilesVersion { get { return "InsertNewZalriViaOfficeFilesVersion"; } }
        public static string StoredProcedureInsertNewZalriViaOfficeFilesVersionWindowsCE { get { return "InsertNewZalriViaOfficeFilesVersionWindowsCE"; } }
        public static string StoredProcedureInsertSoftwareUpdateMachineControlFile { get { return "InsertSoftwareUpdateMachineControlFile"; } }
        public static string StoredProcedureInsertSoftwareUpdateToZalriViaOfficeFiles { get { return "InsertSoftwareUpdateToZalriViaOfficeFiles"; } }
        public static string StoredProcedureInstallationFileInsert { get { return "InstallationFileInsert"; } }
        public static string StoredProcedureInstallationFileUpdate { get { return "InstallationFileUpdate"; } }
        public static string StoredProcedureUpdateSoftwareUpdateZalriViaMachineControlFiles { get { return "UpdateSoftwareUpdateZalriViaMachineControlFiles"; } }
        public static string StoredProcedureUpdateSoftwareUpdateZalriViaOfficeFiles { get { return "UpdateSoftwareUpdateZalriViaOfficeFiles"; } }
        /// <summary>
        /// The String-prefixed properties continue the same list of procedure names, and the same
        /// exact-match rule applies.
        /// </summary>
        public static string StringBackupGetBackUpData { get { return "BackupGetBackUpData"; } }
        public static string StringBackupInsertBackUpRecord { get { return "BackupInsertBackUpRecord"; } }
        public static string StringBackupInsertFile { get { return "BackupInsertFile"; } }
        public static string StringBackupInsertKitRecord { get { return "BackupInsertKitRecord"; } }
        public static string StringBackupSearchOnMachineName { get { return "BackupSearchOnMachineName"; } }
        public static string StringBackupsForCompany { get { return "BackupsForCompany"; } }
        public static string StringCheckConfigAndAddIfNew { get { return "CheckConfigAndAddIfNew"; } }
        public static string StringCheckIfKitExistAndAddIfNoKit { get { return "CheckIfKitExistAndAddIfNoKit"; } }
        public static string StringCheckMachineExistAndAddIfNoMachine { get { return "CheckMachineExistAndAddIfNoMachine"; } }
        public static string StringCoordinatorChange { get { return "CoordinatorChange"; } }
        public static string StringErrorlogAddNew { get { return "ErrorlogAddNew"; } }
        public static string StringGetMachines { get { return "GetMachines"; } }
        public static string StringGetXML { get { return "GetXML"; } }
        public static string StringKitsForCompany { get { return "KitsForCompany"; } }
        public static string StringSaveBackupGetAllBackUpForCompany { get { return "SaveBackupGetAllBackUpForCompany"; } }
        public static string StringSaveBackupGetAllKitsForUser { get { return "SaveBackupGetAllKitsForUser"; } }
        public static string StringSaveBackupGetBackup { get { return "SaveBackupGetBackup"; } }
        public static string StringUserMachinesGettAll { get { return "UserMachinesGettAll"; } }

        /// <summary>
        /// Names of the parameters of the backup procedures
        /// </summary>
        public static string StringBackUpID { get { return "@BackUpID"; } }
        /// <summary>
        /// Each parameter name already includes the leading @ used for stored procedure parameters,
        /// so it can be passed to Parameters.Add as it stands.
        /// </summary>
        public static string StringCompanyID { get { return "@CompanyID"; } }
        public static string StringCompanyOfficialBackup { get { return "@CompanyOfficialBackup"; } }
        public static string StringCoordinatorSerial { get { return "@CoordinatorSerial"; } }
        public static string StringErrorType { get { return "@ErrorType"; } }
        public static string StringFileData { get { return "@FileData"; } }
        public static string StringFilename { get { return "@Filename"; } }
        public static string StringGUID { get { return "@GUID"; } }
        public static string StringInnerExceptionMessage { get { return "@InnerExceptionMessage"; } }
        public static string StringInnerExceptionStackTrace { get { return "@InnerExceptionStackTrace"; } }
        public static string StringInnerExceptionType { get { return "@InnerExceptionType"; } }
        public static string StringKitComment { get { return "@KitComment"; } }
        public static string StringKitID { get { return "@KitID"; } }
        public static string StringMachineName { get { return "@MachineName"; } }
        public static string StringMachineType { get { return "@MachineType"; } }
        public static string StringMessage { get { return "@Message"; } }
        /// <summary>
        /// The Coordinaction spelling is part of these parameter names and must stay as written to
        /// match the procedure.
        /// </summary>
        public static string StringNewCoordinaction { get { return "@NewCoordinaction"; } }
        public static string StringOldCoordinaction { get { return "@OldCoordinaction"; } }
        public static string StringStackTrace { get { return "@StackTrace"; } }
        public static string StringUserID { get { return "@UserID"; } }
        public static string StringVersion { get { return "@Version"; } }

        /// <summary>
        /// Machine names given to machines the user has not named yet start with this prefix
        /// </summary>
        public static string StringUnnamedMachinePrefix { get { return "Unnamed"; } }
        /// <summary>
        /// Name of a machine slot that is not in use (lower case, as it is compared with lower-cased names)
        /// </summary>
        public static string StringUnUsedMachineID { get { return "unused"; } }
    }
}
