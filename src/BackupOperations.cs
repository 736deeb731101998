/*
 * Moves backup data, kit and backup listings, error logs and machine names between the program and
 * a SQL Server database by calling stored procedures whose names come from RemoteDatabaseStrings.
 * Most methods open their own connection from the shared connection string and release it when
 * done. TakeBackup instead runs several procedures in a fixed order on a connection the caller
 * supplies, so that connection must already be open. Stored backup files come back through
 * GetBackup, and ExportBackup writes them to disk. The listing methods map result columns by
 * position into KitStruct or BackupStruct arrays, and ScanForNewMachines parses stored
 * configuration blobs to register machine names.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using ZalriViaIOMethods;
using ZalriViaTimeAndPlace.TimeDP;
using static ZalriViaIOMethods.ProgressbarHelper;
using ClassDefinitions;
using ClassDefinitions.CommonStructs;
namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
	/// <summary>
	/// Holds no state: every member is static and builds its own commands, so calls do not depend
	/// on one another except where TakeBackup chains its own procedures.
	/// </summary>
	public class BackupOperations
	{
		public BackupOperations()
		{
		}
		/// <summary>
		/// Fetches every file of one backup through GetBackup and writes each one under folderPath,
		/// keeping the stored file name as the relative path.
		/// </summary>
		public static void ExportBackup(string folderPath, long backUpID, ProgressWatcher progressWatcher)
		{
			// The empty array is only an initial value; GetBackup replaces it through the out
			// parameter.
			string[] fileNames = { };
			byte[][] files = GetBackup(backUpID, out fileNames, progressWatcher);
			// Normalizing with a trailing separator makes the prefix test match only paths inside
			// the folder; with folderPath "C:\out", a stored name "..\x.bin" resolves to
			// "C:\x.bin" and fails, and "C:\outer\a" fails too because "C:\out\" is not its
			// prefix.
			string baseFolder = System.IO.Path.GetFullPath(folderPath + "\\");
			for (int i = 0; i < fileNames.Length; i++)
			{
				string name = System.IO.Path.GetFullPath(folderPath + "\\" + fileNames[i]);
				// Case is ignored because Windows paths differ only in case still point to the
				// same place.
				if (!name.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
				{
					// Throwing stops the export part way; files written in earlier iterations stay
					// on disk.
					throw new System.IO.IOException("Backup file name points outside the export folder: " + fileNames[i]);
				}
				// files[i] belongs to fileNames[i] because GetBackup adds both from the same row
				// in the same iteration.
				FileMethods.WriteAllBytes(name, files[i]);
			}
		}
		/// <summary>
		/// Returns the file contents of one backup and, through fileNames, their stored names in
		/// the same order; no rows gives two empty arrays.
		/// </summary>
		public static byte[][] GetBackup(long backUPID, out string[] fileNames, ProgressWatcher progressWatcher)
		{
			List<string> retFileNames = new List<string>();
			List<byte[]> retByteArrays = new List<byte[]>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringBackupGetBackUpData, sqlConnection))
				{
					// Uses the longer timeout meant for large binary reads, since each row carries
					// a whole file.
					sqlCmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
					sqlCmd.CommandType = CommandType.StoredProcedure;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringBackUpID, SqlDbType.BigInt).Value = backUPID;
					sqlConnection.Open();
					// SequentialAccess streams each row, so columns must be read in ascending
					// order: the name in column 0 has to be read before the blob in column 1, and
					// swapping the two reads would fail.
					using (SqlDataReader reader = sqlCmd.ExecuteReader(CommandBehavior.SequentialAccess))
					{
						int count = 0;
						while (reader.Read())
						{
							// count is raised before the read, so the first file is passed to
							// ReadImageSQL as 1, the second as 2, and so on.
							count++;
							retFileNames.Add(reader.GetString(0));
							retByteArrays.Add(SQLHelperMethods.ReadImageSQL(reader, 1, progressWatcher, count));
						}
					}
				}
				sqlConnection.Close();
			}
			fileNames = retFileNames.ToArray();
			return retByteArrays.ToArray();
		}
		/// <summary>
		/// Lists kits for a company by running a procedure and mapping columns 0 to 4 of each row
		/// into a KitStruct; no rows gives an empty array.
		/// </summary>
		public static ClassDefinitions.CommonStructs.KitStruct[] GetAllKitsWhereCompanyHaveAccessRights(long companyID)
		{
			List<ClassDefinitions.CommonStructs.KitStruct> retList = new List<ClassDefinitions.CommonStructs.KitStruct>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCommand = new SqlCommand(RemoteDatabaseStrings.StringSaveBackupGetAllKitsForUser, sqlConnection))
				{
					sqlCommand.CommandType = CommandType.StoredProcedure;
					sqlCommand.Parameters.Add(RemoteDatabaseStrings.StringCompanyID, SqlDbType.BigInt).Value = companyID;
					sqlConnection.Open();
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							ClassDefinitions.CommonStructs.KitStruct tempStruct = new ClassDefinitions.CommonStructs.KitStruct();
							tempStruct.ID = reader.GetInt64(0);
							tempStruct.CoordinatorSerialNumber = reader.GetInt64(1);
							tempStruct.CompanyID = reader.GetInt64(2);
							// GetString throws on a database NULL, so this procedure must return a
							// non-NULL comment and company name.
							tempStruct.Comments = reader.GetString(3);
							tempStruct.CompanyName = reader.GetString(4);
							retList.Add(tempStruct);
						}
					}
				}
			}
			return retList.ToArray();
		}
		/// <summary>
		/// Same column layout as GetAllKitsWhereCompanyHaveAccessRights but a different procedure;
		/// both procedures must keep this column order for the mapping to hold.
		/// </summary>
		public static ClassDefinitions.CommonStructs.KitStruct[] GetAllKitsForCompany(long companyID)
		{
			List<ClassDefinitions.CommonStructs.KitStruct> retList = new List<ClassDefinitions.CommonStructs.KitStruct>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCommand = new SqlCommand(RemoteDatabaseStrings.StringKitsForCompany, sqlConnection))
				{
					sqlCommand.CommandType = CommandType.StoredProcedure;
					sqlCommand.Parameters.Add(RemoteDatabaseStrings.StringCompanyID, SqlDbType.BigInt).Value = companyID;
					sqlConnection.Open();
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							ClassDefinitions.CommonStructs.KitStruct tempStruct = new ClassDefinitions.CommonStructs.KitStruct();
							tempStruct.ID = reader.GetInt64(0);
							tempStruct.CoordinatorSerialNumber = reader.GetInt64(1);
							tempStruct.CompanyID = reader.GetInt64(2);
							tempStruct.Comments = reader.GetString(3);
							tempStruct.CompanyName = reader.GetString(4);
							retList.Add(tempStruct);
						}
					}
				}
			}
			return retList.ToArray();
		}
		/// <summary>
		/// Maps ten columns of each row into a BackupStruct; GetAllBackupsForCompany and
		/// GetAllBackupsForMachine expect the same column order from their procedures.
		/// </summary>
		public static ClassDefinitions.CommonStructs.BackupStruct[] GetAllBackupsWhereCompanyHaveAccessRights(long companyID)
		{
			List<ClassDefinitions.CommonStructs.BackupStruct> retList = new List<ClassDefinitions.CommonStructs.BackupStruct>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCommand = new SqlCommand(RemoteDatabaseStrings.StringSaveBackupGetAllBackUpForCompany, sqlConnection))
				{
					sqlCommand.CommandType = CommandType.StoredProcedure;
					sqlCommand.Parameters.Add(RemoteDatabaseStrings.StringCompanyID, SqlDbType.BigInt).Value = companyID;
					sqlConnection.Open();
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							ClassDefinitions.CommonStructs.BackupStruct tempStruct = new ClassDefinitions.CommonStructs.BackupStruct();
							tempStruct.ID = reader.GetInt64(0);
							tempStruct.CoordinatorSerialNumber = reader.GetInt64(1);
							tempStruct.CompanyID = reader.GetInt64(2);
							tempStruct.KitID = reader.GetInt64(3);
							tempStruct.BackupTaken = new DateTimeDP(reader.GetDateTime(4));
							// The file count is read as a 32-bit integer and cast to short; in the
							// default unchecked context a count of 40000 would wrap to -25536.
							tempStruct.NumberOfFiles = (short)reader.GetInt32(5);
							tempStruct.CompanyName = reader.GetString(6);
							// Column 7 is the only one checked for NULL, and a NULL is read as a
							// non-official backup.
							if (reader.IsDBNull(7))
							{
								tempStruct.OfficialBackup = false;
							}
							else
							{
								tempStruct.OfficialBackup = reader.GetBoolean(7);
							}
							tempStruct.UserIDUploader = reader.GetInt64(8);
							tempStruct.UserNameUploader = reader.GetString(9);
							retList.Add(tempStruct);
						}
					}
				}
			}
			return retList.ToArray();
		}
		/// <summary>
		/// Identical row mapping to GetAllBackupsWhereCompanyHaveAccessRights, run against the
		/// company-only backup procedure.
		/// </summary>
		public static ClassDefinitions.CommonStructs.BackupStruct[] GetAllBackupsForCompany(long companyID)
		{
			List<ClassDefinitions.CommonStructs.BackupStruct> retList = new List<ClassDefinitions.CommonStructs.BackupStruct>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCommand = new SqlCommand(RemoteDatabaseStrings.StringBackupsForCompany, sqlConnection))
				{
					sqlCommand.CommandType = CommandType.StoredProcedure;
					sqlCommand.Parameters.Add(RemoteDatabaseStrings.StringCompanyID, SqlDbType.BigInt).Value = companyID;
					sqlConnection.Open();
					using (SqlDataReader reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							ClassDefinitions.CommonStructs.BackupStruct tempStruct = new ClassDefinitions.CommonStructs.BackupStruct();
							tempStruct.ID = reader.GetInt64(0);
							tempStruct.CoordinatorSerialNumber = reader.GetInt64(1);
							tempStruct.CompanyID = reader.GetInt64(2);
							tempStruct.KitID = reader.GetInt64(3);
							tempStruct.BackupTaken = new DateTimeDP(reader.GetDateTime(4));
							tempStruct.NumberOfFiles = (short)reader.GetInt32(5);
							tempStruct.CompanyName = reader.GetString(6);
							if (reader.IsDBNull(7))
							{
								tempStruct.OfficialBackup = false;
							}
							else
							{
								tempStruct.OfficialBackup = reader.GetBoolean(7);
							}
							tempStruct.UserIDUploader = reader.GetInt64(8);
							tempStruct.UserNameUploader = reader.GetString(9);
							retList.Add(tempStruct);
						}
					}
				}
			}
			return retList.ToArray();
		}
		/// <summary>
		/// Stores one backup in four ordered procedure calls on a single reused command: create the
		/// backup and get its ID, insert the backup record and get a kit ID, insert each file, then
		/// insert the kit record. No transaction is opened here, so a failure part way leaves the
		/// earlier rows in place.
		/// </summary>
		public static void TakeBackup(long companyID, long userID, long coordinatorSerial, string[] filesWithFullPath, string[] fileNamesWithLocalPathAndExtension, SqlConnection dPOfficeConnection, bool officialBackup)
		{
			using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringSaveBackupGetBackup, dPOfficeConnection))
			{
				sqlCmd.CommandType = CommandType.StoredProcedure;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCompanyID, SqlDbType.BigInt).Value = companyID;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCoordinatorSerial, SqlDbType.BigInt).Value = coordinatorSerial;
				// The backup ID comes back through an output parameter, which is only filled after
				// ExecuteNonQuery returns.
				SqlParameter parameter = new SqlParameter(RemoteDatabaseStrings.StringBackUpID, SqlDbType.BigInt);
				parameter.Direction = ParameterDirection.Output;
				sqlCmd.Parameters.Add(parameter);
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringGUID, SqlDbType.NVarChar).Value = string.Empty;
				sqlCmd.ExecuteNonQuery();
				// The output value is unboxed straight to long, so a NULL returned there would
				// throw InvalidCastException.
				long backUpID = (long)sqlCmd.Parameters[RemoteDatabaseStrings.StringBackUpID].Value;
				// The command object is reused for the next procedure, so its old parameters must
				// be cleared first or they would be sent along with the new ones; CommandType
				// stays StoredProcedure across the CommandText change.
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = RemoteDatabaseStrings.StringBackupInsertBackUpRecord;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringBackUpID, SqlDbType.BigInt).Value = backUpID;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringUserID, SqlDbType.BigInt).Value = userID;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCompanyOfficialBackup, SqlDbType.Bit).Value = officialBackup;
				parameter = new SqlParameter(RemoteDatabaseStrings.StringKitID, SqlDbType.BigInt);
				parameter.Direction = ParameterDirection.Output;
				sqlCmd.Parameters.Add(parameter);
				sqlCmd.ExecuteNonQuery();
				// kitID is the output of the second procedure and is what the per-file inserts
				// below send.
				long kitID = (long)sqlCmd.Parameters[RemoteDatabaseStrings.StringKitID].Value;
				// Both arrays are indexed by i, bounded by the names array, so filesWithFullPath
				// must hold at least as many entries, in matching order.
				for (int i = 0; i < fileNamesWithLocalPathAndExtension.Length; i++)
				{
					sqlCmd.Parameters.Clear();
					sqlCmd.CommandText = RemoteDatabaseStrings.StringBackupInsertFile;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringBackUpID, SqlDbType.BigInt).Value = kitID;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringFilename, SqlDbType.NVarChar).Value = fileNamesWithLocalPathAndExtension[i];
					// Each file is read fully into memory and sent as one parameter value, so
					// memory use grows with the largest file.
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringFileData, SqlDbType.Image).Value = FileMethods.ReadAllBytes(filesWithFullPath[i]);
					sqlCmd.ExecuteNonQuery();
				}
				// The last call records the kit using the same coordinator serial and company as
				// the first call.
				sqlCmd.Parameters.Clear();
				sqlCmd.CommandText = RemoteDatabaseStrings.StringBackupInsertKitRecord;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCoordinatorSerial, SqlDbType.BigInt).Value = coordinatorSerial;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCompanyID, SqlDbType.BigInt).Value = companyID;
				sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringUserID, SqlDbType.BigInt).Value = userID;
				sqlCmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Sends the kit's company, coordinator serial, ID and comment to one procedure; nothing is
		/// read back, so the caller does not learn whether a row was added.
		/// </summary>
		public static void InsertZalriViaKitIfNeeded(ClassDefinitions.CommonStructs.KitStruct kitStruct)
		{
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringCheckIfKitExistAndAddIfNoKit, sqlConnection))
				{
					sqlCmd.CommandType = CommandType.StoredProcedure;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCompanyID, SqlDbType.BigInt).Value = kitStruct.CompanyID;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCoordinatorSerial, SqlDbType.BigInt).Value = kitStruct.CoordinatorSerialNumber;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringKitID, SqlDbType.BigInt).Value = kitStruct.ID;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringKitComment, SqlDbType.NVarChar).Value = kitStruct.Comments;
					sqlConnection.Open();
					sqlCmd.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Writes one error entry by copying the coordinator serial and the seven text fields of
		/// errorLogStruct into procedure parameters.
		/// </summary>
		public static void AddErrorLogMachineControl(ClassDefinitions.ErrorLogClass errorLogStruct)
		{
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				{
					using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringErrorlogAddNew, sqlConnection))
					{
						sqlCmd.CommandType = CommandType.StoredProcedure;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringCoordinatorSerial, SqlDbType.BigInt).Value = errorLogStruct.CoordinatorSerial;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringVersion, SqlDbType.NVarChar).Value = errorLogStruct.Version;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringMessage, SqlDbType.NVarChar).Value = errorLogStruct.Message;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringStackTrace, SqlDbType.NVarChar).Value = errorLogStruct.StackTrace;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringErrorType, SqlDbType.NVarChar).Value = errorLogStruct.Type;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringInnerExceptionMessage, SqlDbType.NVarChar).Value = errorLogStruct.InnerExceptionMessage;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringInnerExceptionStackTrace, SqlDbType.NVarChar).Value = errorLogStruct.InnerExceptionStackTrace;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringInnerExceptionType, SqlDbType.NVarChar).Value = errorLogStruct.InnerExceptionType;
						sqlConnection.Open();
						sqlCmd.ExecuteNonQuery();
					}
				}
			}
		}
		/// <summary>
		/// Passes both serials as 32-bit Int parameters, unlike the other methods, which send
		/// coordinator serials as BigInt.
		/// </summary>
		public static void CoordinatorChanged(int oldCoordinatorSerial, int newCoordinatorSerial)
		{
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCommand = new SqlCommand(RemoteDatabaseStrings.StringCoordinatorChange, sqlConnection))
				{
					sqlCommand.CommandType = CommandType.StoredProcedure;
					sqlCommand.Parameters.Add(RemoteDatabaseStrings.StringOldCoordinaction, SqlDbType.Int).Value = oldCoordinatorSerial;
					sqlCommand.Parameters.Add(RemoteDatabaseStrings.StringNewCoordinaction, SqlDbType.Int).Value = newCoordinatorSerial;
					sqlConnection.Open();
					sqlCommand.ExecuteNonQuery();
				}
			}
		}
		/// <summary>
		/// Returns the blob in column 0 of every row the procedure yields for the backup's ID, one
		/// byte array per row.
		/// </summary>
		public static byte[][] GetXMLFromBackUp(ClassDefinitions.CommonStructs.BackupStruct backUpToExport)
		{
			List<byte[]> retList = new List<byte[]>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				{
					using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringGetXML, sqlConnection))
					{
						sqlCmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
						sqlCmd.CommandType = CommandType.StoredProcedure;
						sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringBackUpID, SqlDbType.BigInt).Value = backUpToExport.ID;
						sqlConnection.Open();
						using (SqlDataReader reader = sqlCmd.ExecuteReader(CommandBehavior.SequentialAccess))
						{
							// count is never raised, so every row is read with index 0.
							int count = 0;
							while (reader.Read())
							{
								// A new ProgressWatcher is made for each row and not returned, so
								// no progress from this read reaches the caller.
								ProgressWatcher prWatch = new ProgressWatcher();
								retList.Add(SQLHelperMethods.ReadImageSQL(reader, 0, prWatch, count));
							}
						}
					}
				}
				sqlConnection.Close();
			}
			return retList.ToArray();
		}
		/// <summary>
		/// Builds one list item per row, with column 0 as the item text and column 1 as its first
		/// subitem.
		/// </summary>
		public static System.Windows.Forms.ListViewItem[] GetAllMachines()
		{
			List<System.Windows.Forms.ListViewItem> retList = new List<System.Windows.Forms.ListViewItem>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringGetMachines, sqlConnection))
				{
					sqlCmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
					sqlCmd.CommandType = CommandType.StoredProcedure;
					sqlConnection.Open();
					using (SqlDataReader reader = sqlCmd.ExecuteReader())
					{
						while (reader.Read())
						{
							retList.Add(new System.Windows.Forms.ListViewItem(new string[] { reader.GetString(0), reader.GetString(1) }));
						}
					}
				}
			}
			return retList.ToArray();
		}
		/// <summary>
		/// Collects machine entries whose name begins with the unnamed prefix, parses the
		/// configuration stored for each one, and registers every machine name found in it together
		/// with its type.
		/// </summary>
		public static void ScanForNewMachines()
		{
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				// Keyed by the row ID from column 0, so each ID is processed at most once.
				Dictionary<long, string> noNameMachines = new Dictionary<long, string>();
				using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringUserMachinesGettAll, sqlConnection))
				{
					sqlCmd.CommandType = CommandType.StoredProcedure;
					sqlConnection.Open();
					using (SqlDataReader reader = sqlCmd.ExecuteReader())
					{
						// The start value only has to differ from the first ID; a row is skipped
						// when its ID equals the last one added, which drops adjacent repeats
						// only. IDs 5, 5, 7 add 5 and 7, but 5, 7, 5 makes Dictionary.Add throw on
						// the third row.
						long id = -3;
						while (reader.Read())
						{
							if (reader.GetString(1).StartsWith(RemoteDatabaseStrings.StringUnnamedMachinePrefix) && reader.GetInt64(0) != id)
							{
								noNameMachines.Add(reader.GetInt64(0), reader.GetString(1));
								id = reader.GetInt64(0);
							}
						}
					}
				}
				// One command is reused for every collected entry; its two parameters are created
				// once and only their values change per entry.
				using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringCheckConfigAndAddIfNew, sqlConnection))
				{
					sqlCmd.CommandType = CommandType.StoredProcedure;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringBackUpID, SqlDbType.BigInt);
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringMachineName, SqlDbType.NVarChar);
					string[] machineNames;
					string[] machineTypes;
					foreach (KeyValuePair<long, string> temp in noNameMachines)
					{
						sqlCmd.Parameters[RemoteDatabaseStrings.StringBackUpID].Value = temp.Key;
						sqlCmd.Parameters[RemoteDatabaseStrings.StringMachineName].Value = temp.Value;
						// The arrays are reset for each entry so that one returning no rows
						// registers nothing, rather than repeating the previous entry's machines.
						machineNames = new string[] { };
						machineTypes = new string[] { };
						// The reader is disposed before the name command below runs on the same
						// connection, which can only have one open reader at a time unless
						// multiple active result sets are enabled.
						using (SqlDataReader reader = sqlCmd.ExecuteReader())
						{
							while (reader.Read())
							{
								string[] sensorNames;
								string[] sensorTypes;
								ClassDefinitions.CoordinateControlClass[] machineParam;
								// Each row overwrites machineNames and machineTypes, so when
								// several rows come back only the last row's names are registered;
								// the sensor and parameter outputs are not used.
								XMLBackupImportClass.GetMachinesAndSensors((byte[])reader.GetValue(0), out machineNames, out machineTypes, out sensorNames, out sensorTypes, out machineParam);
							}
						}
						using (SqlCommand sqlCmdNames = new SqlCommand(RemoteDatabaseStrings.StringCheckMachineExistAndAddIfNoMachine, sqlConnection))
						{
							sqlCmdNames.CommandType = CommandType.StoredProcedure;
							sqlCmdNames.Parameters.Add(RemoteDatabaseStrings.StringBackUpID, SqlDbType.BigInt).Value = temp.Key;
							sqlCmdNames.Parameters.Add(RemoteDatabaseStrings.StringMachineName, SqlDbType.NVarChar);
							sqlCmdNames.Parameters.Add(RemoteDatabaseStrings.StringMachineType, SqlDbType.NVarChar);
							for (int i = 0; i < machineNames.Length; i++)
							{
								// The name is lowercased before being compared with the
								// unused-machine constant, and matching entries are not
								// registered.
								if (machineNames[i].ToLower() != RemoteDatabaseStrings.StringUnUsedMachineID)
								{
									sqlCmdNames.Parameters[RemoteDatabaseStrings.StringMachineName].Value = machineNames[i];
									// machineTypes is indexed with the same i as machineNames, so
									// the parser must return both arrays in matching order and
									// length.
									sqlCmdNames.Parameters[RemoteDatabaseStrings.StringMachineType].Value = machineTypes[i];
									sqlCmdNames.ExecuteNonQuery();
								}
							}
						}
					}
				}
				sqlConnection.Close();
			}
		}
		/// <summary>
		/// Finds backups by machine name and maps each row with the same ten-column layout as the
		/// company backup listings; no match gives an empty array.
		/// </summary>
		public static ClassDefinitions.CommonStructs.BackupStruct[] GetAllBackupsForMachine(string machineName)
		{
			List<ClassDefinitions.CommonStructs.BackupStruct> retList = new List<ClassDefinitions.CommonStructs.BackupStruct>();
			using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
			{
				using (SqlCommand sqlCmd = new SqlCommand(RemoteDatabaseStrings.StringBackupSearchOnMachineName, sqlConnection))
				{
					sqlCmd.CommandType = CommandType.StoredProcedure;
					sqlCmd.Parameters.Add(RemoteDatabaseStrings.StringMachineName, SqlDbType.NVarChar).Value = machineName;
					sqlConnection.Open();
					using (SqlDataReader reader = sqlCmd.ExecuteReader())
					{
						while (reader.Read())
						{
							ClassDefinitions.CommonStructs.BackupStruct tempStruct = new ClassDefinitions.CommonStructs.BackupStruct();
							tempStruct.ID = reader.GetInt64(0);
							tempStruct.CoordinatorSerialNumber = reader.GetInt64(1);
							tempStruct.CompanyID = reader.GetInt64(2);
							tempStruct.KitID = reader.GetInt64(3);
							tempStruct.BackupTaken = new DateTimeDP(reader.GetDateTime(4));
							tempStruct.NumberOfFiles = (short)reader.GetInt32(5);
							tempStruct.CompanyName = reader.GetString(6);
							if (reader.IsDBNull(7))
							{
								tempStruct.OfficialBackup = false;
							}
							else
							{
								tempStruct.OfficialBackup = reader.GetBoolean(7);
							}
							tempStruct.UserIDUploader = reader.GetInt64(8);
							tempStruct.UserNameUploader = reader.GetString(9);
							retList.Add(tempStruct);
						}
					}
				}
			}
			return retList.ToArray();
		}
	}
}
