/*
 * Wraps stored procedures on the office SQL Server database for administrative work: firmware
 * packages (listing, adding, downloading their files and recording what a rover reports), error
 * and debug logs, software update downloads and a table of database statistics. Every method is
 * static and shares no state. Most open and close their own connection from
 * RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase, while GetDebugLogs,
 * GetDebugLogsHarvester, GetAllCountryCodesListedInCompanies and GetDataBaseAndServerInfo run on a
 * connection the caller has already opened and leave it open. Inserts follow a header-then-details
 * pattern: one procedure returns a new ID through an output parameter, and the same command is
 * reused with cleared parameters for each detail row. Binary columns go through
 * SQLHelperMethods.ReadImageSQL with a running row count for progress, and downloaded files are
 * written to disk and returned as FileStruct paths.
 */
namespace ZalriVia.DatabaseOperationsZalriViaCloud {
    using ZalriViaIOMethods;
    using ZalriVia.GnssPositioning;
    using ZalriViaLanguage.Properties;
    using ClassDefinitions;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    
    /// <summary>
    /// Has no fields, so nothing carries over between calls apart from the connection string each
    /// method reads.
    /// </summary>
    public class AdministratorOperations {
        
        public AdministratorOperations() {
        }
        
        /// <summary>
        /// Maps each row of SelectAllFirmwares by column position: 0 is the bigint ID, 1 the
        /// smallint hardware model, 2 the version, 3 the upload time and 4 the smallint importance.
        /// The procedure's column order and types must match, because GetInt16 and GetInt64 throw
        /// InvalidCastException on other SQL types and GetString throws on NULL. No rows gives an
        /// empty array.
        /// </summary>
        public static ClassDefinitions.FirmwareClass[] GetAllFirmwares() {
            SqlDataReader lsdr;
            ClassDefinitions.FirmwareClass lfc;
            List<ClassDefinitions.FirmwareClass> lfcl = new List<ClassDefinitions.FirmwareClass>();
            using (SqlConnection sd = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (SqlCommand cmd = new SqlCommand("SelectAllFirmwares", sd)) {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    sd.Open();
                    lsdr = cmd.ExecuteReader();
                    while (lsdr.Read()) {
                        lfc = new ClassDefinitions.FirmwareClass();
                        lfc.ID = lsdr.GetInt64(0);
                        // Casting a short to the enum does not check it, so a model number with no
                        // named member is kept as a bare number.
                        lfc.HardwareModel = (GnssRoverComponentId)lsdr.GetInt16(1);
                        lfc.VersionNumber = lsdr.GetString(2);
                        lfc.TimeUpLoaded = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(lsdr.GetDateTime(3));
                        lfc.Importance = (ClassDefinitions.FirmwareClass.ImportanceEnum)lsdr.GetInt16(4);
                        lfcl.Add(lfc);
                    }
                }
            }
            return lfcl.ToArray();
        }

        /// <summary>
        /// Inserts one firmware header and then one row per file, reading each file's bytes from
        /// disk at its FullPath. The calls are not in a transaction, so if reading or inserting a
        /// later file throws, the header and the files already sent stay in the database. An empty
        /// files array stores only the header.
        /// </summary>
        public static void AddNewFirmwareUpgrade(GnssRoverComponentId hardwareModel, string versionNumber,
            FileStruct[] files, FirmwareClass.ImportanceEnum importance) {
            using (var lSQLConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (var lSQLComm = new SqlCommand("FirmwareInsert", lSQLConnection)) {
                    lSQLComm.CommandType = CommandType.StoredProcedure;
                    lSQLComm.Parameters.Add("@HardwareModel", SqlDbType.SmallInt).Value = hardwareModel;
                    lSQLComm.Parameters.Add("@FirmwareVersionNumber", SqlDbType.NVarChar).Value = versionNumber;
                    lSQLComm.Parameters.Add("@Importance", SqlDbType.SmallInt).Value = importance;
                    // FirmwareInsert hands back the new firmware's ID here, and every file row
                    // below is linked to it.
                    var lFirmwareParameter = new SqlParameter("@FirmwareID", SqlDbType.BigInt);
                    lFirmwareParameter.Direction = ParameterDirection.Output;
                    lSQLComm.Parameters.Add(lFirmwareParameter);
                    lSQLConnection.Open();
                    lSQLComm.ExecuteNonQuery();
                    // The value is only there after ExecuteNonQuery returns; if the procedure
                    // leaves it NULL, the cast to long throws InvalidCastException.
                    long lFirmwareID = (long)lFirmwareParameter.Value;
                    for (int i = 0; i < files.Length; i++) {
                        // The command object is reused, and CommandType stays StoredProcedure.
                        // Clearing first stops the header's parameters, including the output one,
                        // from being sent to FirmwareFilesInsert along with the new ones.
                        lSQLComm.Parameters.Clear();
                        lSQLComm.CommandText = "FirmwareFilesInsert";
                        lSQLComm.Parameters.Add("@FirmwareID", SqlDbType.BigInt).Value = lFirmwareID;
                        lSQLComm.Parameters.Add("@FileName", SqlDbType.NVarChar).Value = files[i].Name;
                        lSQLComm.Parameters.Add("@PlaceInSequence", SqlDbType.SmallInt).Value = files[i].NumberInSequence;
                        // Reads the whole file into memory and sends it in one image parameter, so
                        // memory use grows with file size.
                        lSQLComm.Parameters.Add("@File", SqlDbType.Image).Value = FileMethods.ReadAllBytes(files[i].FullPath);
                        lSQLComm.ExecuteNonQuery();
                    }
                }
            }
        }
        
        /// <summary>
        /// Stores one upgrade record for the rover's serial number, then one list row per
        /// dictionary entry with that entry's firmware version. The hardware model comes from the
        /// value's ComponentId, not from the dictionary key. Rows follow the dictionary's
        /// enumeration order, and an empty dictionary stores only the header.
        /// </summary>
        public static void FirmwareUpgraded(string roverSerialNumber, Dictionary<GnssRoverComponent, GnssRoverComponentInformation> gnssRoverInformation) {
            long firmwareUpgradeID = 0;
            using (SqlConnection lSQLConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (SqlCommand lSQLComm = new SqlCommand("FirmwareUpgradedInsert", lSQLConnection)) {
                    lSQLComm.CommandType = System.Data.CommandType.StoredProcedure;
                    lSQLComm.Parameters.Add("@RoverSerialNumber", SqlDbType.NVarChar).Value = roverSerialNumber;
                    SqlParameter lFirmwareUpgradeParameter = new SqlParameter("@FirmwareUpgradeID", SqlDbType.BigInt);
                    lFirmwareUpgradeParameter.Direction = ParameterDirection.Output;
                    lSQLComm.Parameters.Add(lFirmwareUpgradeParameter);
                    lSQLConnection.Open();
                    lSQLComm.ExecuteNonQuery();
                    // The ID that FirmwareUpgradedInsert returns links every list row written in
                    // the loop below.
                    firmwareUpgradeID = (long)lFirmwareUpgradeParameter.Value;
                    foreach (GnssRoverComponent componentId in gnssRoverInformation.Keys) {
                        lSQLComm.Parameters.Clear();
                        lSQLComm.CommandText = "FirmwareUpgradedListInsert";
                        lSQLComm.Parameters.Add("@FirmwareUpgradeID", SqlDbType.BigInt).Value = firmwareUpgradeID;
                        lSQLComm.Parameters.Add("@FirmwareVersionNumber", SqlDbType.NVarChar).Value = gnssRoverInformation[componentId].CurrentFirmwareVersion;
                        // Narrowed to short to fit the smallint parameter.
                        lSQLComm.Parameters.Add("@HardwareModel", SqlDbType.SmallInt).Value = (short)gnssRoverInformation[componentId].ComponentId;
                        lSQLComm.ExecuteNonQuery();
                    }
                }
            }
        }
        
        /// <summary>
        /// CommandType is left at its default, Text, so the bare procedure name is sent as a batch,
        /// and SQL Server runs a procedure name that opens a batch as a call. Columns 0 to 4 must
        /// not be NULL. Columns 5 to 8 are optional.
        /// </summary>
        public static ClassDefinitions.ErrorLogClass[] GetAllErrorLogs() {
            SqlDataReader lsdr;
            ClassDefinitions.ErrorLogClass lele;
            List<ClassDefinitions.ErrorLogClass> lelcl = new List<ClassDefinitions.ErrorLogClass>();
            using (SqlConnection sd = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (SqlCommand cmd = new SqlCommand("SelectAllErrorLogs", sd)) {
                    sd.Open();
                    lsdr = cmd.ExecuteReader();
                    while (lsdr.Read()) {
                        lele = new ClassDefinitions.ErrorLogClass();
                        lele.CoordinatorSerial = lsdr.GetInt32(0);
                        lele.Version = lsdr.GetString(1);
                        lele.Message = lsdr.GetString(2);
                        lele.StackTrace = lsdr.GetString(3);
                        lele.TimeUpLoaded = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(lsdr.GetDateTime(4));
                        // Type and the three inner-exception fields are only set when the column
                        // is not NULL, so a NULL leaves whatever a new ErrorLogClass holds.
                        if ((lsdr.IsDBNull(5) == false)) {
                            lele.Type = lsdr.GetString(5);
                        }
                        if ((lsdr.IsDBNull(6) == false)) {
                            lele.InnerExceptionMessage = lsdr.GetString(6);
                        }
                        if ((lsdr.IsDBNull(7) == false)) {
                            lele.InnerExceptionStackTrace = lsdr.GetString(7);
                        }
                        if ((lsdr.IsDBNull(8) == false)) {
                            lele.InnerExceptionType = lsdr.GetString(8);
                        }
                        lelcl.Add(lele);
                    }
                }
            }
            return lelcl.ToArray();
        }

        
        /// <summary>
        /// The result of SelectAllFirmwaresForModel has no model column, so every position is one
        /// lower than in GetAllFirmwares, and HardwareModel is filled from the argument instead.
        /// </summary>
        public static ClassDefinitions.FirmwareClass[] GetAllFirmwaresForModel(GnssRoverComponentId hardwareModel) {
            SqlDataReader lsdr;
            ClassDefinitions.FirmwareClass lfc;
            List<ClassDefinitions.FirmwareClass> lfcl = new List<ClassDefinitions.FirmwareClass>();
            using (SqlConnection sd = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (SqlCommand cmd = new SqlCommand("SelectAllFirmwaresForModel", sd)) {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@HardwareModel", SqlDbType.SmallInt).Value = hardwareModel;
                    sd.Open();
                    lsdr = cmd.ExecuteReader();
                    while (lsdr.Read()) {
                        lfc = new ClassDefinitions.FirmwareClass();
                        lfc.ID = lsdr.GetInt64(0);
                        lfc.VersionNumber = lsdr.GetString(1);
                        lfc.TimeUpLoaded = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(lsdr.GetDateTime(2));
                        lfc.Importance = (ClassDefinitions.FirmwareClass.ImportanceEnum)lsdr.GetInt16(3);
                        lfc.HardwareModel = hardwareModel;
                        lfcl.Add(lfc);
                    }
                }
            }
            return lfcl.ToArray();
        }
        
        /// <summary>
        /// Downloads the file rows for firmware.ID and writes each one to a path built from the
        /// model's enum name and the file name. It returns each file's name, sequence number and
        /// written path. Because the bytes are written before the entry is added, every returned
        /// path refers to a file written during this call.
        /// </summary>
        public static FileStruct[] GetFirmwareFiles(FirmwareClass firmware, ProgressbarHelper.ProgressWatcher progressWatcher) {
            SqlDataReader lsdr;
            List<FileStruct> lfsl = new List<FileStruct>();
            using (SqlConnection sd = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (SqlCommand cmd = new SqlCommand("SelectFirmwareFilesForID", sd)) {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Uses the longer timeout for reads of large binary columns instead of the
                    // default.
                    cmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                    cmd.Parameters.Add("@FirmwareID", SqlDbType.BigInt).Value = firmware.ID;
                    sd.Open();
                    // With SequentialAccess the binary column is streamed rather than buffered,
                    // but columns must be read in increasing order. Name (0) and sequence (1)
                    // therefore come before the file bytes (2), and reading them after would
                    // throw.
                    lsdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                    // Counts rows starting at 1 and passes the count to ReadImageSQL so the
                    // progress watcher knows which file is being read.
                    int count = 0;
                    while (lsdr.Read()) {
                        count++;
                        FileStruct fs = new FileStruct();
                        fs.Name = lsdr.GetString(0);
                        fs.NumberInSequence = lsdr.GetInt16(1);
                        fs.FullPath = ForStartupAndZalriViaProgramUpdate.PathsZalriViaMachineControl.FirmwareUpdatePath(firmware.HardwareModel.ToString(), fs.Name);
                        FileMethods.WriteAllBytes(fs.FullPath, SQLHelperMethods.ReadImageSQL(lsdr, 2, progressWatcher, count));
                        lfsl.Add(fs);
                    }
                }
            }
            return lfsl.ToArray();
        }
        
        /// <summary>
        /// Uploads one debug log file for a machine in a single stored procedure call on its own
        /// connection.
        /// </summary>
        public static void AddDebugLog(int machineID, string fileName, byte[] physicalFile) {
            using (SqlConnection lSQLConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (SqlCommand lSQLComm = new SqlCommand("AddDebugLog", lSQLConnection)) {
                    lSQLComm.CommandType = System.Data.CommandType.StoredProcedure;
                    lSQLComm.Parameters.Add("@MachineID", SqlDbType.Int).Value = machineID;
                    lSQLComm.Parameters.Add("@FileName", SqlDbType.NVarChar).Value = fileName;
                    lSQLComm.Parameters.Add("@File", SqlDbType.Image).Value = physicalFile;
                    lSQLConnection.Open();
                    lSQLComm.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Runs on the caller's connection, which must already be open; this method neither opens
        /// nor closes it. The reader is disposed before returning so the connection can run further
        /// commands. Column 3 holds the log bytes and is decoded into Message.
        /// </summary>
        public static ClassDefinitions.CommonStructs.DebugLogStruct[] GetDebugLogs(ProgressbarHelper.ProgressWatcher progressWatcher, SqlConnection dPOfficeConnection) {
            List<ClassDefinitions.CommonStructs.DebugLogStruct> debugLogList = new List<ClassDefinitions.CommonStructs.DebugLogStruct>();
            using (SqlCommand lSQLComm = new SqlCommand("SelectAllDebugLogs", dPOfficeConnection)) {
                lSQLComm.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                lSQLComm.CommandType = System.Data.CommandType.StoredProcedure;
                // The reader is not sequential here, so each row, log bytes included, is buffered
                // whole before ReadImageSQL reads column 3.
                using (SqlDataReader dr = lSQLComm.ExecuteReader()) {
                    int count = 0;
                    while (dr.Read()) {
                        count++;
                        ClassDefinitions.CommonStructs.DebugLogStruct lFileStruct = new ClassDefinitions.CommonStructs.DebugLogStruct();
                        lFileStruct.MachineID = dr.GetInt32(0);
                        lFileStruct.TimeUpLoaded = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(dr.GetDateTime(1));
                        lFileStruct.FileName = dr.GetString(2);
                        byte[] lContent = SQLHelperMethods.ReadImageSQL(dr, 3, progressWatcher, count);
                        // Encoding.UTF8 replaces invalid byte sequences with U+FFFD instead of
                        // throwing.
                        lFileStruct.Message = Encoding.UTF8.GetString(lContent, 0, lContent.Length);
                        debugLogList.Add(lFileStruct);
                    }
                }
            }
            return debugLogList.ToArray();
        }
        
        /// <summary>
        /// Reads a different layout from GetDebugLogs: 0 is a bigint ID, 1 a bigint machine ID, 2
        /// the message as text and 3 the time. No binary column is read here and FileName is set to
        /// empty. The caller's connection must be open.
        /// </summary>
        public static ClassDefinitions.CommonStructs.DebugLogStruct[] GetDebugLogsHarvester(ProgressbarHelper.ProgressWatcher progressWatcher, SqlConnection dPOfficeConnection) {
            List<ClassDefinitions.CommonStructs.DebugLogStruct> debugLogList = new List<ClassDefinitions.CommonStructs.DebugLogStruct>();
            using (SqlCommand lSQLComm = new SqlCommand("SelectAllHarvesterDebugLogs", dPOfficeConnection)) {
                lSQLComm.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                lSQLComm.CommandType = System.Data.CommandType.StoredProcedure;
                using (SqlDataReader dr = lSQLComm.ExecuteReader()) {
                    while (dr.Read()) {
                        ClassDefinitions.CommonStructs.DebugLogStruct lFileStruct = new ClassDefinitions.CommonStructs.DebugLogStruct();
                        lFileStruct.ID = dr.GetInt64(0);
                        // Convert.ToInt32 throws OverflowException if the stored machine ID is
                        // outside the int range.
                        lFileStruct.MachineID = Convert.ToInt32(dr.GetInt64(1));
                        lFileStruct.Message = dr.GetString(2);
                        lFileStruct.TimeUpLoaded = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(dr.GetDateTime(3));
                        lFileStruct.FileName = string.Empty;
                        debugLogList.Add(lFileStruct);
                    }
                }
            }
            return debugLogList.ToArray();
        }
        
        /// <summary>
        /// Picks the procedure variant from regularWindows, where false selects the ForReusePC one,
        /// and passes the update and machine IDs. Every row is written to the same zip path from
        /// PathsNeededForStartup, so the array holds one entry per row, each with an empty Name and
        /// that same FullPath.
        /// </summary>
        public static FileStruct[] GetZalriViaSoftwareUpdateFiles(long softwareUpdateID, int machineID, ProgressbarHelper.ProgressWatcher progressWatcher, bool regularWindows) {
            string procStatement = "SelectZalriViaSoftwareUpdateFiles";
            if (regularWindows == false) {
                procStatement = "SelectZalriViaSoftwareUpdateFilesForReusePC";
            }
            List<FileStruct> lfsl = new List<FileStruct>();
            using (SqlConnection sd = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase)) {
                using (SqlCommand cmd = new SqlCommand(procStatement, sd)) {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                    cmd.Parameters.Add("@SoftwareUpdateID", SqlDbType.BigInt).Value = softwareUpdateID;
                    cmd.Parameters.Add("@MachineID", SqlDbType.Int).Value = machineID;
                    sd.Open();
                    // Sequential access streams the binary column 0 instead of buffering the row.
                    SqlDataReader lsdr = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
                    int count = 0;
                    while (lsdr.Read()) {
                        count++;
                        FileStruct fs = new FileStruct();
                        fs.Name = string.Empty;
                        fs.FullPath = ZalriViaStartup.PathsNeededForStartup.ZipFileForUpdatingFromZalriViaOfficePath;
                        FileMethods.WriteAllBytes(fs.FullPath, SQLHelperMethods.ReadImageSQL(lsdr, 0, progressWatcher, count));
                        lfsl.Add(fs);
                    }
                }
            }
            return lfsl.ToArray();
        }
        
        /// <summary>
        /// Returns column 0 of each row as a string, in the order the procedure gives them. Runs on
        /// the caller's open connection, and the reader is disposed before returning so the
        /// connection is free for the next command.
        /// </summary>
        public static string[] GetAllCountryCodesListedInCompanies(SqlConnection dPOfficeConnection) {
            List<string> lCultureCodes = new List<string>();
            using (SqlCommand lSQLComm = new SqlCommand("SelectAllCultureCodesListedInCompanies", dPOfficeConnection)) {
                lSQLComm.CommandType = System.Data.CommandType.StoredProcedure;
                using (SqlDataReader dr = lSQLComm.ExecuteReader()) {
                    while (dr.Read()) {
                        lCultureCodes.Add(dr.GetString(0));
                    }
                }
            }
            return lCultureCodes.ToArray();
        }
        
        /// <summary>
        /// Builds display rows of three strings from four queries run one after another on the
        /// caller's open connection. The rows come in this order: fare class rows, server rows,
        /// seven settings rows per settings record, then eight rows per country. Each reader sits
        /// in a using block and closes before the next command runs. That order is needed because a
        /// SqlConnection allows only one open reader unless multiple active result sets are
        /// enabled.
        /// </summary>
        public static string[][] GetDataBaseAndServerInfo(SqlConnection dPOfficeConnection) {
            List<string[]> lDataBaseAndServerInfo = new List<string[]>();
            string[] lstr;
            using (SqlCommand Cmd = new SqlCommand("SelectFareClassCalculation", dPOfficeConnection)) {
                Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                using (SqlDataReader lsdr = Cmd.ExecuteReader()) {
                    while (lsdr.Read()) {
                        lstr = new string[3];
                        // Joins columns 0 and 1 as name(detail). For example, "X" and "Y" give
                        // "X(Y)".
                        lstr[0] = (lsdr.GetString(0) + ("(" + (lsdr.GetString(1) + ")")));
                        lstr[1] = ("Geschwindigkeitsfaktor " + lsdr.GetString(2));
                        // Column 3 must be an int. It is appended as text followed by the label.
                        lstr[2] = (lsdr.GetInt32(3) + " Bus Stops");
                        lDataBaseAndServerInfo.Add(lstr);
                    }
                }
            }
            using (SqlCommand Cmd = new SqlCommand("SelectDataBaseServerInfo", dPOfficeConnection)) {
                Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                using (SqlDataReader lsdr = Cmd.ExecuteReader()) {
                    while (lsdr.Read()) {
                        lstr = new string[3];
                        // Columns are read out of order, 4 then 5 then 3, which this reader allows
                        // because it is not opened with SequentialAccess.
                        lstr[0] = ("Server " + lsdr.GetString(4));
                        lstr[1] = ("Database " + lsdr.GetString(5));
                        // The decimal is formatted with the current culture, so the decimal
                        // separator depends on the machine.
                        lstr[2] = ("Size " + lsdr.GetDecimal(3).ToString() + " MB");
                        lDataBaseAndServerInfo.Add(lstr);
                    }
                }
            }
            using (SqlCommand Cmd = new SqlCommand("SelectMiscDataBaseInfo", dPOfficeConnection)) {
                Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                using (SqlDataReader lsdr = Cmd.ExecuteReader()) {
                    // Each result row becomes seven label and value rows built from int columns 0
                    // to 6, with the third cell left empty.
                    while (lsdr.Read()) {
                        lstr = new string[3];
                        lstr[0] = "Speed Factor";
                        lstr[1] = lsdr.GetInt32(0).ToString();
                        lstr[2] = string.Empty;
                        lDataBaseAndServerInfo.Add(lstr);
                        lstr = new string[3];
                        lstr[0] = "Average Speed Factor Weight";
                        lstr[1] = lsdr.GetInt32(1).ToString();
                        lstr[2] = string.Empty;
                        lDataBaseAndServerInfo.Add(lstr);
                        lstr = new string[3];
                        lstr[0] = "Speed Factor Decrease";
                        lstr[1] = lsdr.GetInt32(2).ToString();
                        lstr[2] = string.Empty;
                        lDataBaseAndServerInfo.Add(lstr);
                        lstr = new string[3];
                        lstr[0] = "Foreground Count Down Decrease";
                        lstr[1] = lsdr.GetInt32(3).ToString();
                        lstr[2] = string.Empty;
                        lDataBaseAndServerInfo.Add(lstr);
                        lstr = new string[3];
                        lstr[0] = "Background Count Down Decrease";
                        lstr[1] = lsdr.GetInt32(4).ToString();
                        lstr[2] = string.Empty;
                        lDataBaseAndServerInfo.Add(lstr);
                        lstr = new string[3];
                        lstr[0] = "Logging Time Factor Change";
                        lstr[1] = lsdr.GetInt32(5).ToString();
                        lstr[2] = string.Empty;
                        lDataBaseAndServerInfo.Add(lstr);
                        lstr = new string[3];
                        lstr[0] = "Transmit Interval";
                        lstr[1] = lsdr.GetInt32(6).ToString();
                        lstr[2] = string.Empty;
                        lDataBaseAndServerInfo.Add(lstr);
                    }
                }
            }
            // Called only after the earlier readers are closed, since it runs its own reader on
            // this same connection.
            string[] lCountries = GetAllCountryCodesListedInCompanies(dPOfficeConnection);
            using (SqlCommand Cmd = new SqlCommand("SelectDataBaseQuantityMetricsForCountry", dPOfficeConnection)) {
                Cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Added once with no value and then given each country's code in turn, so one
                // command serves the whole loop.
                Cmd.Parameters.Add("@CountryCode", System.Data.SqlDbType.NVarChar);
                for (int i = 0; (i < lCountries.Length); i++) {
                    Cmd.Parameters["@CountryCode"].Value = lCountries[i];
                    using (SqlDataReader lsdr = Cmd.ExecuteReader()) {
                        while (lsdr.Read()) {
                            const string lseconds = "seconds";
                            lstr = new string[3];
                            // All eight rows for a country start with the same display name,
                            // looked up again for each row.
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = WordsDP.Users;
                            // The user count is kept in a variable because the average below
                            // divides by it.
                            int lUsers = lsdr.GetInt32(0);
                            lstr[2] = lUsers.ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                            // The total is read as bigint. Math.Round uses round-half-to-even by
                            // default: 150 seconds over 60 users is 2.5 and shows 2, while 210
                            // over 60 is 3.5 and shows 4.
                            long lTotalSeconds = lsdr.GetInt64(1);
                            lstr = new string[3];
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = ("Average " + lseconds);
                            // Column 1 is treated as a total of seconds across the country's
                            // users, so the average is that total divided by the user count,
                            // rounded to whole seconds. For example, 3600 over 12 users gives 300.
                            // A country with no users shows 0.
                            lstr[2] = (lUsers > 0 ? Math.Round((double)lTotalSeconds / lUsers, 0) : 0).ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                            
                            // The remaining five rows label int columns 2 to 6 with localized
                            // words from WordsDP.
                            lstr = new string[3];
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = WordsDP.Companies;
                            lstr[2] = lsdr.GetInt32(2).ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                            lstr = new string[3];
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = WordsDP.Site;
                            lstr[2] = lsdr.GetInt32(3).ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                            lstr = new string[3];
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = WordsDP.Plans;
                            lstr[2] = lsdr.GetInt32(4).ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                            lstr = new string[3];
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = WordsDP.Documentation_Documentation;
                            lstr[2] = lsdr.GetInt32(5).ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                            lstr = new string[3];
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = WordsDP.Backups;
                            lstr[2] = lsdr.GetInt32(6).ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                            lstr = new string[3];
                            lstr[0] = ZalriViaTimeAndPlace.Countries.CountryMethods.GetDisplayName(lCountries[i]);
                            lstr[1] = WordsDP.Kits;
                            lstr[2] = lsdr.GetInt32(7).ToString();
                            lDataBaseAndServerInfo.Add(lstr);
                        }
                    }
                }
            }
            // Rows keep the order in which the sections were read. If every procedure returns no
            // rows, the result is an empty array.
            return lDataBaseAndServerInfo.ToArray();
        }
    }
}
