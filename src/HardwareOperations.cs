/*
 * Reads and writes hardware, hardware setup, sensor and computer licence records in the office SQL
 * Server database by calling stored procedures through ADO.NET. Most public methods open their own
 * connection from the office connection string, while a few take a caller's connection that must
 * already be open. Reads map reader columns by ordinal into the shared class types, and setup
 * lists are built in stages on one connection: first the base rows, then per-setup name or detail
 * queries, with each reader disposed before the next command runs. Loops reuse one command and
 * change only the per-item parameter values between executions. InsertOrUpdateHardwareSetup picks
 * insert or update by whether the setup's ID is 0, and the insert writes the new ID back to the
 * object before storing its child rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using ClassDefinitions;
using ZalriVia.Settings;
using ZalriViaTimeAndPlace.TimeDP;
using HardwareMethods;
using Localisation;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    public static class HardwareOperations
    {
        /// <summary>
        /// Sends one call of the upsert procedure per element of timeSinceComputerStarted on the
        /// caller's connection, which must already be open. The MAC address, coordinator serial,
        /// version and serial number stay the same for every call. An empty array sends nothing,
        /// and an array of three values runs the procedure three times.
        /// </summary>
        public static void SetNoNMEAStatistics(string MacAdress, SqlConnection dPOfficeConnection, Int64 coordinatorSerial, double[] timeSinceComputerStarted, string version, string roverSerialNumber)
        {
            using (SqlCommand cmd = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.UpsertSetFieldComputerFromNoNMEADataGrabber, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.MacAddress, SqlDbType.NVarChar).Value = MacAdress;
                cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CoordinatorSerial, SqlDbType.BigInt).Value = coordinatorSerial;
                cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Version, SqlDbType.NVarChar).Value = version;
                cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.SerialNumer, SqlDbType.NVarChar).Value = roverSerialNumber;
                // The time parameter is added without a value and filled inside the loop, so the
                // same command object serves every element instead of being rebuilt each time.
                cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.TimeSinceComputerOpenened, SqlDbType.Float);
                for (int i = 0; i < timeSinceComputerStarted.Length; i++)
                {
                    cmd.Parameters[DatabaseNames.ParametersZalriViaWeb.TimeSinceComputerOpenened].Value = timeSinceComputerStarted[i];
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores one final-control record that links a case number to the serials of the
        /// coordinator, boom, arm, bucket, pitch-roll unit and computer, on a connection this
        /// method opens and disposes itself.
        /// </summary>
        public static void InsertZalriViaFinalControl(Int64 caseNumber, Int64 boomSerial, Int64 armSerial, Int64 pitchRollSerial, Int64 bucketSerial, Int64 coordinatorSerial, String computerSerial)
        {
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand command = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertZalriViaFinalControl))
                {
                    command.Connection = connection;
                    command.CommandType = CommandType.StoredProcedure;

                    // For a stored procedure, SqlClient binds parameters by name, so the order
                    // they are added in does not have to match the method signature.
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.FinalControlCaseNumber, SqlDbType.BigInt).Value = caseNumber;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CoordinatorSerial, SqlDbType.BigInt).Value = coordinatorSerial;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.BoomSerial, SqlDbType.BigInt).Value = boomSerial;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.ArmSerial, SqlDbType.BigInt).Value = armSerial;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.BucketSerial, SqlDbType.BigInt).Value = bucketSerial;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.PitchRollSerial, SqlDbType.BigInt).Value = pitchRollSerial;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.ComputerSerial, SqlDbType.NVarChar).Value = computerSerial;

                    // The connection is opened only after the command is fully built, and it is
                    // still open when ExecuteNonQuery runs.
                    connection.Open();
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Calls the insert-or-update sensor procedure with the serial, registration time and
        /// sensor type. Whether an existing row is matched, and by which key, is decided inside the
        /// procedure.
        /// </summary>
        public static void InsertOrUpdateSensor(Int64 sensorSerial, DateTime timeRegistered, Int16 sensorType)
        {
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand command = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertOrUpdateHardwareSensor))
                {
                    command.Connection = connection;
                    command.CommandType = CommandType.StoredProcedure;

                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.SensorSerial, SqlDbType.BigInt).Value = sensorSerial;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.TimeRegistered, SqlDbType.DateTime).Value = timeRegistered;
                    command.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.SensorType, SqlDbType.SmallInt).Value = sensorType;
                    connection.Open();
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Returns every hardware row for the given culture as an array, with an empty array when
        /// no rows come back. Each row gets its own new HardwareSetupClass that carries only the
        /// setup ID, display name and setup type from the same row. AddAllNames is not called here,
        /// so NameCulture stays unfilled.
        /// </summary>
        public static HardwareClass[] GetAllHardware(string culture)
        {
            List<HardwareClass> allHardware = new List<HardwareClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                // hente ut alle Hardware
                using (SqlCommand cmd = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectAllHardware, dPOfficeConnection))
                {
                    dPOfficeConnection.Open();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.NameCulture, SqlDbType.NVarChar).Value = culture;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            HardwareClass hardwareClass = new HardwareClass();
                            // Columns are read by ordinal: 0 is the hardware ID, 1 the unique ID,
                            // 2 the setup ID, 3 the serial number, 4 the status, 5 the display
                            // name and 6 the setup type. A change to the procedure's column order
                            // shifts these values or makes the typed getters throw.
                            hardwareClass.ID = reader.GetInt64(0);
                            hardwareClass.HardwareSetup = new HardwareSetupClass();
                            hardwareClass.HardwareSetup.ID = reader.GetInt64(2);
                            hardwareClass.SerialNumber = reader.GetString(3);
                            hardwareClass.UniqueID = reader.GetString(1);
                            hardwareClass.Status = (HardwareClass.StatusEnum)reader.GetInt16(4);
                            // Only column 5 is checked for NULL, so a NULL display name becomes an
                            // empty string. The other columns are read with typed getters that
                            // throw on NULL.
                            if (reader.IsDBNull(5))
                            {
                                hardwareClass.HardwareSetup.DisplayName = string.Empty;
                            }
                            else
                            {
                                hardwareClass.HardwareSetup.DisplayName = reader.GetString(5);
                            }
                            hardwareClass.HardwareSetup.HardwareSetupType = (HardwareSetupClass.HardwareSetupTypeEnum)reader.GetInt16(6);
                            allHardware.Add(hardwareClass);
                        }
                    }
                }
            }
            return allHardware.ToArray();
        }

        /// <summary>
        /// Builds all hardware setups in two passes on one connection. The first reader fills type,
        /// owner, creator and creation time for each row, and AddAllNames then runs one name query
        /// per setup to fill NameCulture and DisplayName.
        /// </summary>
        public static HardwareSetupClass[] GetAllHardwareSetups(string culture)
        {
            List<HardwareSetupClass> allHardwareSetupClasses = new List<HardwareSetupClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                // hente ut alle hardwaresetups
                using (SqlCommand cmd = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectAllHardwareSetups, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            HardwareSetupClass hardwareSetupClass = new HardwareSetupClass();
                            hardwareSetupClass.ID = reader.GetInt64(0);
                            hardwareSetupClass.HardwareSetupType = (HardwareSetupClass.HardwareSetupTypeEnum)reader.GetInt16(1);
                            // The owner is built from its ID in column 2 and then gets its name
                            // from column 5. The creation time comes from column 4, so the reads
                            // do not follow column order.
                            hardwareSetupClass.CompanyOwner = new CompanyClass(reader.GetInt64(2));
                            hardwareSetupClass.CreatedByUserID = reader.GetInt64(3);
                            hardwareSetupClass.CompanyOwner.Name = reader.GetString(5);
                            hardwareSetupClass.TimeCreated = new DateTimeDP(reader.GetDateTime(4));
                            allHardwareSetupClasses.Add(hardwareSetupClass);
                        }
                    }
                }
                // This runs only after the first reader's using block has disposed it. Without
                // multiple active result sets, a SqlConnection allows one open reader at a time,
                // so a second ExecuteReader would fail while the first was still open.
                AddAllNames(ref allHardwareSetupClasses, dPOfficeConnection);
            }
            return allHardwareSetupClasses.ToArray();
        }

        /// <summary>
        /// For each setup in the list, runs the name procedure with that setup's ID and adds every
        /// (culture, text) row to its NameCulture. It then chooses DisplayName in this order: the
        /// entry for the current thread's UI culture name, then the entry under
        /// ZalriViaProgramSettings.English, then the first non-empty value in enumeration order,
        /// then an empty string. The connection must be open and must have no other open reader.
        /// </summary>
        private static void AddAllNames(ref List<HardwareSetupClass> hardwareSetupClasses, SqlConnection connection)
        {
            using (SqlCommand commandNames = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectTextFromHardwareSetupLanguage, connection))
            {
                commandNames.CommandType = System.Data.CommandType.StoredProcedure;
                // The ID parameter is added once without a value. Each pass of the loop only
                // replaces its value before ExecuteReader.
                commandNames.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt);
                for (int i = 0; i < hardwareSetupClasses.Count; i++)
                {
                    commandNames.Parameters[DatabaseNames.ParametersZalriViaWeb.HardwareSetupID].Value = hardwareSetupClasses[i].ID;
                    using (SqlDataReader reader = commandNames.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            hardwareSetupClasses[i].NameCulture.Add(reader.GetString(0), reader.GetString(1));
                        }
                    }
                    // CurrentUICulture.Name is the full culture name, such as "nb-NO", so a stored
                    // key has to match it exactly to be chosen here.
                    if (hardwareSetupClasses[i].NameCulture.ContainsKey(System.Threading.Thread.CurrentThread.CurrentUICulture.Name))
                    {
                        hardwareSetupClasses[i].DisplayName = hardwareSetupClasses[i].NameCulture[System.Threading.Thread.CurrentThread.CurrentUICulture.Name];
                    }
                    else if (hardwareSetupClasses[i].NameCulture.ContainsKey(ZalriViaProgramSettings.English))
                    {
                        hardwareSetupClasses[i].DisplayName = hardwareSetupClasses[i].NameCulture[ZalriViaProgramSettings.English];
                    }
                    else
                    {
                        // Fallback example: with a UI culture of "de-DE", no English entry, and
                        // entries "fr-FR" mapped to an empty string and "nb-NO" mapped to
                        // "Maskin", the empty value is skipped and DisplayName becomes "Maskin". A
                        // setup with no name rows keeps DisplayName as an empty string.
                        hardwareSetupClasses[i].DisplayName = string.Empty;
                        foreach (KeyValuePair<string, string> pair in hardwareSetupClasses[i].NameCulture)
                        {
                            if (pair.Value != string.Empty)
                            {
                                hardwareSetupClasses[i].DisplayName = pair.Value;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one PartNumbers entry per row returned for the setup's ID, keyed by the Int64 in
        /// column 0 with the text in column 1. This matches the key and value that
        /// InsertNewHardwareSetup writes back as the Eierkode and PartNumber parameters. The
        /// connection must be open.
        /// </summary>
        private static void AddAllPartNumbers(ref HardwareSetupClass hardwareSetupClass, SqlConnection connection)
        {
            using (SqlCommand commandPartNumber = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectPartNumberFromHardwareSetupPartNumber, connection))
            {
                commandPartNumber.CommandType = System.Data.CommandType.StoredProcedure;
                commandPartNumber.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt);
                commandPartNumber.Parameters[DatabaseNames.ParametersZalriViaWeb.HardwareSetupID].Value = hardwareSetupClass.ID;
                using (SqlDataReader reader = commandPartNumber.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        hardwareSetupClass.PartNumbers.Add(reader.GetInt64(0), reader.GetString(1));
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the caller's open connection in three steps. It first collects the IDs of the
        /// setups the company has access rights to, then queries each ID one at a time for type,
        /// owner, creator and creation time, and finally fills names through AddAllNames. A setup
        /// whose detail query returns no row keeps only its ID and default field values, and if
        /// several rows come back the last one's values remain.
        /// </summary>
        public static HardwareSetupClass[] GetAllHardwareSetupsWhereCompanyHaveAccessrights(string culture, Int64 companyID, SqlConnection dPOfficeConnection)
        {
            List<HardwareSetupClass> allHardwareSetupClasses = new List<HardwareSetupClass>();
            // hente ut alle hardwaresetups
            using (SqlCommand cmd = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.GetAllHardwareSetupsWhereCompnayHaveAccessrights, dPOfficeConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CompanyID, SqlDbType.BigInt).Value = companyID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        HardwareSetupClass hardwareSetupClass = new HardwareSetupClass();
                        hardwareSetupClass.ID = reader.GetInt64(0);
                        allHardwareSetupClasses.Add(hardwareSetupClass);
                    }
                }
            }

            // The detail command is built once with a placeholder value of 0, and the loop then
            // sets the parameter to each collected setup ID before executing.
            using (SqlCommand cmd = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectOneHardwareSetup, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Eierkode, SqlDbType.NVarChar).Value = 0;
                for (int i = 0; i < allHardwareSetupClasses.Count; i++)
                {
                    cmd.Parameters[DatabaseNames.ParametersZalriViaWeb.Eierkode].Value = allHardwareSetupClasses[i].ID;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The columns here are shifted by one compared with
                            // GetAllHardwareSetups, because this procedure does not return the ID.
                            // Column 0 is the type, 1 the owner ID, 2 the creator, 3 the creation
                            // time and 4 the owner name.
                            allHardwareSetupClasses[i].HardwareSetupType = (HardwareSetupClass.HardwareSetupTypeEnum)reader.GetInt16(0);
                            allHardwareSetupClasses[i].CompanyOwner = new CompanyClass(reader.GetInt64(1));
                            allHardwareSetupClasses[i].CreatedByUserID = reader.GetInt64(2);
                            allHardwareSetupClasses[i].CompanyOwner.Name = reader.GetString(4);
                            allHardwareSetupClasses[i].TimeCreated = new DateTimeDP(reader.GetDateTime(3));
                        }
                    }
                }
            }
            AddAllNames(ref allHardwareSetupClasses, dPOfficeConnection);
            return allHardwareSetupClasses.ToArray();
        }

        /// <summary>
        /// An ID of 0 marks a setup that has not been stored yet. Any other value is treated as an
        /// existing row to update.
        /// </summary>
        public static void InsertOrUpdateHardwareSetup(HardwareSetupClass hardwareSetupToStore)
        {
            if (hardwareSetupToStore.ID == 0)
            {
                InsertNewHardwareSetup(hardwareSetupToStore);
            }
            else
            {
                UpdateHardwareSetup(hardwareSetupToStore);
            }
        }

        /// <summary>
        /// Updates only the setup's type, owning company and creator for the given ID. Names,
        /// subunits, contact persons, part numbers and documents are not sent by this method.
        /// </summary>
        private static void UpdateHardwareSetup(HardwareSetupClass hardwareSetupToStore)
        {
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand commandCreateSetup = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.UpdateHardwareSetup, connection))
                {
                    connection.Open();
                    commandCreateSetup.CommandType = CommandType.StoredProcedure;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt).Value = hardwareSetupToStore.ID;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupType, SqlDbType.SmallInt).Value = (short)hardwareSetupToStore.HardwareSetupType;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Eierkode, SqlDbType.BigInt).Value = hardwareSetupToStore.CompanyOwner.ID;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CreatedByUserID, SqlDbType.BigInt).Value = hardwareSetupToStore.CreatedByUserID;
                    commandCreateSetup.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a new setup and then its child rows on one connection. The order matters: the
        /// setup row is created first, and its output ID is then used by each later command for
        /// names, subunits, contact persons, part numbers and new documents. Each child command is
        /// built once and executed once per item, so an empty collection writes nothing for that
        /// part.
        /// </summary>
        private static void InsertNewHardwareSetup(HardwareSetupClass hardwareSetupToStore)
        {
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand commandCreateSetup = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertNewHardwareSetup, connection))
                {
                    connection.Open();
                    commandCreateSetup.CommandType = CommandType.StoredProcedure;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt);
                    // The ID parameter is an output parameter, so the procedure supplies the new
                    // key instead of the caller sending one.
                    commandCreateSetup.Parameters[DatabaseNames.ParametersZalriViaWeb.HardwareSetupID].Direction = ParameterDirection.Output;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupType, SqlDbType.SmallInt).Value = (short)hardwareSetupToStore.HardwareSetupType;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Eierkode, SqlDbType.BigInt).Value = hardwareSetupToStore.CompanyOwner.ID;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CreatedByUserID, SqlDbType.BigInt).Value = hardwareSetupToStore.CreatedByUserID;
                    commandCreateSetup.ExecuteNonQuery();
                    // Reads the generated ID after execution and stores it on the passed object,
                    // so the caller sees the new ID. The later commands bind this value. The
                    // direct cast to Int64 requires the procedure to set the output, because a
                    // DBNull value would throw here.
                    hardwareSetupToStore.ID = (Int64)commandCreateSetup.Parameters[DatabaseNames.ParametersZalriViaWeb.HardwareSetupID].Value;
                }
                using (SqlCommand commandCreateName = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertNewHardwareSetupLanguage, connection))
                {
                    commandCreateName.CommandType = CommandType.StoredProcedure;
                    commandCreateName.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt).Value = hardwareSetupToStore.ID;
                    commandCreateName.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.NameCulture, SqlDbType.NVarChar);
                    commandCreateName.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.DisplayName, SqlDbType.NVarChar);

                    // Writes one language row per NameCulture entry, where the key is the culture
                    // name and the value is the display text.
                    foreach (KeyValuePair<string, string> item in hardwareSetupToStore.NameCulture)
                    {
                        commandCreateName.Parameters[DatabaseNames.ParametersZalriViaWeb.NameCulture].Value = item.Key;
                        commandCreateName.Parameters[DatabaseNames.ParametersZalriViaWeb.DisplayName].Value = item.Value;
                        commandCreateName.ExecuteNonQuery();
                    }
                }

                using (SqlCommand commandSubunits = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertNewHardwareSetupSubUnit, connection))
                {
                    commandSubunits.CommandType = CommandType.StoredProcedure;
                    commandSubunits.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt).Value = hardwareSetupToStore.ID;
                    commandSubunits.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.IDSubUnit, SqlDbType.BigInt);
                    // Only each subunit's ID is stored, and the subunit setups are referenced by
                    // ID rather than inserted here.
                    foreach (HardwareSetupClass item in hardwareSetupToStore.SubUnits)
                    {
                        commandSubunits.Parameters[DatabaseNames.ParametersZalriViaWeb.IDSubUnit].Value = item.ID;
                        commandSubunits.ExecuteNonQuery();
                    }
                }

                using (SqlCommand cmdContactPersons = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertNewHardwareSetupContactPerson, connection))
                {
                    cmdContactPersons.CommandType = CommandType.StoredProcedure;
                    cmdContactPersons.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt).Value = hardwareSetupToStore.ID;
                    cmdContactPersons.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.UserID, SqlDbType.BigInt);
                    foreach (UserClass item in hardwareSetupToStore.ContactPersons)
                    {
                        cmdContactPersons.Parameters[DatabaseNames.ParametersZalriViaWeb.UserID].Value = item.ID;
                        cmdContactPersons.ExecuteNonQuery();
                    }
                }

                using (SqlCommand commandPartNumbers = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertNewHardwareSetupPartNumber, connection))
                {
                    commandPartNumbers.CommandType = CommandType.StoredProcedure;
                    commandPartNumbers.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt).Value = hardwareSetupToStore.ID;
                    commandPartNumbers.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Eierkode, SqlDbType.BigInt);
                    commandPartNumbers.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.PartNumber, SqlDbType.NVarChar);

                    // Each part number is written with its dictionary key in the Eierkode
                    // parameter and its text in the PartNumber parameter.
                    foreach (KeyValuePair<Int64, string> items in hardwareSetupToStore.PartNumbers)
                    {
                        commandPartNumbers.Parameters[DatabaseNames.ParametersZalriViaWeb.Eierkode].Value = items.Key;
                        commandPartNumbers.Parameters[DatabaseNames.ParametersZalriViaWeb.PartNumber].Value = items.Value;
                        commandPartNumbers.ExecuteNonQuery();
                    }
                }

                using (SqlCommand commandDocument = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.InsertNewHardwareSetupDocument, connection))
                {
                    commandDocument.CommandType = CommandType.StoredProcedure;
                    commandDocument.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareSetupID, SqlDbType.BigInt).Value = hardwareSetupToStore.ID;
                    commandDocument.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.FileName, SqlDbType.NVarChar);
                    commandDocument.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.SupportingDocument, SqlDbType.VarBinary);

                    foreach (FileInfoClass item in hardwareSetupToStore.SupportingDocuments)
                    {
                        // Only documents flagged IsNew are uploaded, and the others in the list
                        // are skipped.
                        if (item.IsNew)
                        {
                            // Path.GetFileName removes any directory part, so a FileName of
                            // "C:\docs\manual.pdf" is stored as "manual.pdf". The file content
                            // goes in as varbinary from ByteArray.
                            commandDocument.Parameters[DatabaseNames.ParametersZalriViaWeb.FileName].Value = Path.GetFileName(item.FileName);
                            commandDocument.Parameters[DatabaseNames.ParametersZalriViaWeb.SupportingDocument].Value = item.ByteArray;
                            commandDocument.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the passed setup in place from its ID and returns the same instance. It reads the
        /// type, owner, creator and creation time, then adds its part numbers on the same open
        /// connection. Names are not loaded here. If the detail query returns no row, those fields
        /// keep their earlier values.
        /// </summary>
        public static HardwareSetupClass AddAllHardwareSetupDetails(HardwareSetupClass hardwareSetupClass)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                // hente ut alle hardwaresetups
                using (SqlCommand cmd = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectOneHardwareSetup, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The parameter is first added with 0 and then set straight to the setup's ID,
                    // so only the ID is sent.
                    cmd.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Eierkode, SqlDbType.NVarChar).Value = 0;
                    cmd.Parameters[DatabaseNames.ParametersZalriViaWeb.Eierkode].Value = hardwareSetupClass.ID;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            hardwareSetupClass.HardwareSetupType = (HardwareSetupClass.HardwareSetupTypeEnum)reader.GetInt16(0);
                            hardwareSetupClass.CompanyOwner = new CompanyClass(reader.GetInt64(1));
                            hardwareSetupClass.CreatedByUserID = reader.GetInt64(2);
                            hardwareSetupClass.CompanyOwner.Name = reader.GetString(4);
                            hardwareSetupClass.TimeCreated = new DateTimeDP(reader.GetDateTime(3));
                        }
                    }
                }
                // This is called after the detail reader has been disposed, so the connection has
                // no open reader when the part-number query starts.
                AddAllPartNumbers(ref hardwareSetupClass, dPOfficeConnection);
            }
            return hardwareSetupClass;
        }

        /// <summary>
        /// Works out the hardware setup ID for the computer type, then runs the upsert-and-licence
        /// procedure on the caller's open connection and casts the returned tinyint to a licence
        /// type.
        /// </summary>
        public static PositionSystemComputerLicenseClass.LicenseTypes GetComputerLicenseFromFieldComputer(string MacAdress, HardwareMethods.HardwareMethods.ComputerType computerType, SqlConnection dPOfficeConnection, UserClass userClass, Int64 coordinatorSerial)
        {
            Int64 hardwareSetupId = 0;
            PositionSystemComputerLicenseClass.LicenseTypes licenseLevel = PositionSystemComputerLicenseClass.LicenseTypes.ZalriViaUnLicensed;
            // The setup ID comes from the fixed mapping in GetComputerHardwareSetupID, not from
            // the database.
            hardwareSetupId = GetComputerHardwareSetupID(computerType);
            // A user with ID 0 is swapped for a UserClass built from fixed values, so the
            // procedure always receives a non-zero user and its company. The swap changes only the
            // local variable and does not affect the caller's object.
            if (userClass.ID == 0)
            {
                userClass = new UserClass(2, 1);
            }
            // This upserts the machine by MAC address with an empty serial and a status of Sensor,
            // then reads the licence level. With several rows the last one wins. With no rows the
            // result stays ZalriViaUnLicensed.
            using (SqlCommand cmdtolearn = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.UpsertIncomingMachineGetsLicense, dPOfficeConnection))
            {
                cmdtolearn.CommandType = System.Data.CommandType.StoredProcedure;
                cmdtolearn.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.IDHardwareSetup, SqlDbType.BigInt).Value = hardwareSetupId;
                cmdtolearn.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.MacAddress, SqlDbType.NVarChar).Value = MacAdress;
                cmdtolearn.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.SerialNumer, SqlDbType.NVarChar).Value = string.Empty;
                cmdtolearn.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.HardwareStatus, SqlDbType.SmallInt).Value = (short)HardwareClass.StatusEnum.Sensor;
                cmdtolearn.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.UserID, SqlDbType.BigInt).Value = userClass.ID;
                cmdtolearn.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CompanyID, SqlDbType.BigInt).Value = userClass.CompanyID;
                cmdtolearn.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CoordinatorSerial, SqlDbType.BigInt).Value = coordinatorSerial;
                using (SqlDataReader reader = cmdtolearn.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetByte requires column 0 to be a tinyint, and any other SQL type makes
                        // it throw.
                        licenseLevel = (PositionSystemComputerLicenseClass.LicenseTypes)reader.GetByte(0);
                    }
                }
            }

            return licenseLevel;
        }

        /// <summary>
        /// Maps each computer type to a fixed hardware setup ID. DesktopService and any value not
        /// listed fall into the shared default and return 17. Tablet still returns 18 even though
        /// its case comes after default, because C# picks the matching case label whatever its
        /// position.
        /// </summary>
        private static Int64 GetComputerHardwareSetupID(HardwareMethods.HardwareMethods.ComputerType computerType)
        {
            switch (computerType)
            {
                case HardwareMethods.HardwareMethods.ComputerType.DesktopIndustrial:
                    return 14;
                case HardwareMethods.HardwareMethods.ComputerType.LaptopNotSetUpToDG:
                    return 15;
                case HardwareMethods.HardwareMethods.ComputerType.LaptopSetUpToDG:
                    return 16;
                case HardwareMethods.HardwareMethods.ComputerType.DesktopService:
                default:
                    return 17;
                case HardwareMethods.HardwareMethods.ComputerType.Tablet:
                    return 18;
            }
        }

        /// <summary>
        /// Builds the licence list for a company on one connection. It reads the licence rows,
        /// merges adjacent rows that share a unique identifier, and then attaches each remaining
        /// entry's payment history through one query per entry. An empty result gives an empty
        /// array.
        /// </summary>
        public static PositionSystemComputerLicenseClass[] GetLicensesForCompany(Int64 companyID)
        {
            List<PositionSystemComputerLicenseClass> PosCompClass = new List<PositionSystemComputerLicenseClass>();
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                connection.Open();
                List<Int32> toExclude = new List<Int32>();
                using (SqlCommand commandToExclude = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectExcludeLicensePositioningComputer, connection))
                {
                    commandToExclude.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = commandToExclude.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            toExclude.Add(reader.GetInt32(0));
                        }
                    }
                }
                using (SqlCommand cmdGetLicenses = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectPositioningComputerLicenses, connection))
                {
                    cmdGetLicenses.CommandType = CommandType.StoredProcedure;
                    cmdGetLicenses.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CompanyID, SqlDbType.BigInt).Value = companyID;

                    DateTimeDP currentTime = new DateTimeDP(new DateTime());
                    using (SqlDataReader reader = cmdGetLicenses.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            PositionSystemComputerLicenseClass temp = new PositionSystemComputerLicenseClass();
                            temp.HardwareID = reader.GetInt64(0);
                            temp.Uniqueidentifier = reader.GetString(1);
                            temp.CompanyOwner = reader.GetInt64(2);
                            temp.CompanyOwnerName = reader.GetString(3);
                            currentTime = new DateTimeDP(reader.GetDateTime(4));
                            // Columns 5 to 8 may be NULL, and each gets its own default. A NULL
                            // licence becomes ZalriViaUnLicensed, a NULL last coordinator becomes
                            // 0, a NULL rental flag becomes false, and a NULL renter becomes the
                            // owner, so a computer that is not rented shows its owner as renter.
                            if (reader.IsDBNull(5))
                            {
                                temp.CurrentLicense = PositionSystemComputerLicenseClass.LicenseTypes.ZalriViaUnLicensed;
                            }
                            else
                            {
                                temp.CurrentLicense = (PositionSystemComputerLicenseClass.LicenseTypes)reader.GetByte(5);
                            }
                            if (reader.IsDBNull(6))
                            {
                                temp.LastCoordinator = 0;
                            }
                            else
                            {
                                temp.LastCoordinator = reader.GetInt64(6);
                            }
                            if (reader.IsDBNull(7))
                            {
                                temp.RentalKit = false;
                            }
                            else
                            {
                                temp.RentalKit = reader.GetBoolean(7);
                            }
                            if (reader.IsDBNull(8))
                            {
                                temp.CompanyRenter = temp.CompanyOwner;
                            }
                            else
                            {
                                temp.CompanyRenter = reader.GetInt64(8);
                            }
                            temp.DealerCompany = reader.GetString(9);
                            // Duplicates are merged only when they are adjacent. A row with the
                            // same unique identifier as the last kept entry replaces it only when
                            // its CompanyOwner is not 2, and is otherwise dropped. For example,
                            // rows A with owner 2 and then A with owner 5 keep A with owner 5, and
                            // rows A with owner 5 and then A with owner 2 also keep A with owner
                            // 5. Equal identifiers separated by another row stay as separate
                            // entries.
                            if (PosCompClass.Count == 0)
                            {
                                PosCompClass.Add(temp);
                            }
                            else if (PosCompClass[PosCompClass.Count - 1].Uniqueidentifier != temp.Uniqueidentifier)
                            {
                                PosCompClass.Add(temp);
                            }
                            else
                            {
                                if (temp.CompanyOwner != 2)
                                {
                                    PosCompClass.RemoveAt(PosCompClass.Count - 1);
                                    PosCompClass.Add(temp);
                                }
                            }
                        }
                    }
                }
                using (SqlCommand cmdGetPaymentHistory = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectLicensePayHistory, connection))
                {
                    cmdGetPaymentHistory.CommandType = System.Data.CommandType.StoredProcedure;
                    cmdGetPaymentHistory.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Hardwareid, SqlDbType.BigInt);
                    // This loop runs after the licence list is final, so payment history is
                    // fetched only for the entries that survive the merge, one query per entry on
                    // the same connection.
                    for (int i = 0; i < PosCompClass.Count; i++)
                    {
                        cmdGetPaymentHistory.Parameters[DatabaseNames.ParametersZalriViaWeb.Hardwareid].Value = PosCompClass[i].HardwareID;
                        using (SqlDataReader reader = cmdGetPaymentHistory.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                PositionSystemComputerLicenseClass.PaymentHistory temp = new PositionSystemComputerLicenseClass.PaymentHistory();
                                temp.CompanyPaidToId = reader.GetInt64(0);
                                // The int column is cast to byte before the enum, so a value of 3
                                // becomes licence type 3. Values outside 0 to 255 wrap around in
                                // the default unchecked context.
                                temp.LevelPaidFor = (PositionSystemComputerLicenseClass.LicenseTypes)(byte)(reader.GetInt32(1));
                                temp.Year = reader.GetInt32(2);
                                temp.TimeChanged = new DateTimeDP(reader.GetDateTime(3));
                                temp.ChangedByUserID = reader.GetInt64(4);
                                temp.CompanyNamePaidTo = reader.GetString(5);
                                temp.UserNameChanged = reader.GetString(6);
                                PosCompClass[i].AddPaymentHistory(temp);
                            }
                        }
                    }
                }
            }
            return PosCompClass.ToArray();
        }

        /// <summary>
        /// Sets the serial number for the computer identified by the MAC address, on a connection
        /// this method opens itself.
        /// </summary>
        public static void SetComputerSerial(string macAddress, string serial)
        {
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand commandCreateSetup = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.UpdateComputerSerial, connection))
                {
                    connection.Open();
                    commandCreateSetup.CommandType = CommandType.StoredProcedure;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.MacAddress, SqlDbType.NVarChar).Value = macAddress;
                    commandCreateSetup.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.SerialNumer, SqlDbType.NVarChar).Value = serial;
                    commandCreateSetup.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores the entry's current licence level as a tinyint, together with its rental flag,
        /// renter company and the user making the change, for the entry's hardware ID.
        /// </summary>
        public static void ChangeLicense(PositionSystemComputerLicenseClass positionSystemComputerLicenseClass, UserClass userClass)
        {
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                connection.Open();
                using (SqlCommand cmdChangeLicense = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.ChangeLicensePositioningComputer, connection))
                {
                    cmdChangeLicense.CommandType = CommandType.StoredProcedure;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Hardwareid, SqlDbType.BigInt).Value = positionSystemComputerLicenseClass.HardwareID;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.UserID, SqlDbType.BigInt).Value = userClass.ID;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.ZalriViaLicenseLevel, SqlDbType.TinyInt).Value = (byte)positionSystemComputerLicenseClass.CurrentLicense;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.RentalKit, SqlDbType.Bit).Value = positionSystemComputerLicenseClass.RentalKit;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.CompanyRenter, SqlDbType.BigInt).Value = positionSystemComputerLicenseClass.CompanyRenter; ;
                    cmdChangeLicense.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sets a new owning company for the hardware ID and records the acting user. The four text
        /// parameters are all sent as empty strings, and the status parameter is sent as
        /// HardwareClass.StatusEnum.New cast to short.
        /// </summary>
        public static void InsertOwnerChangeWhenChaningLicense(Int64 companyIDOwner, PositionSystemComputerLicenseClass positionSystemComputerLicenseClass, UserClass userClass)
        {
            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                connection.Open();
                using (SqlCommand cmdChangeLicense = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.UpdateOwnerPositioningComputer, connection))
                {
                    cmdChangeLicense.CommandType = CommandType.StoredProcedure;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Hardwareid, SqlDbType.BigInt).Value = positionSystemComputerLicenseClass.HardwareID;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Eierkode, SqlDbType.BigInt).Value = companyIDOwner;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.UserID, SqlDbType.BigInt).Value = userClass.ID;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Password, SqlDbType.NVarChar).Value = string.Empty;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.MasterPassword, SqlDbType.NVarChar).Value = string.Empty;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Nocode, SqlDbType.NVarChar).Value = string.Empty;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.Noname, SqlDbType.NVarChar).Value = string.Empty;
                    cmdChangeLicense.Parameters.Add(DatabaseNames.ParametersZalriViaWeb.ZalriViaNewUserStatus, SqlDbType.SmallInt).Value = (short)HardwareClass.StatusEnum.New;
                    cmdChangeLicense.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Returns every sensor as a list. An empty result gives an empty list.
        /// </summary>
        public static List<SensorClass> GetAllSensors()
        {
            List<SensorClass> allSensors = new List<SensorClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                // hente ut alle Hardware
                using (SqlCommand cmd = new SqlCommand(DatabaseNames.StoredProceduresZalriViaWeb.SelectAllSensors, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            SensorClass sensor = new SensorClass();
                            sensor.ID = reader.GetInt64(0);
                            // The serial number is read with GetInt32, so column 1 has to be an
                            // int and not a bigint.
                            sensor.SerialNumber = reader.GetInt32(1);
                            sensor.SensorType = (SensorClass.SensorTypeEnum)reader.GetInt16(2);
                            sensor.Firmware = reader.GetString(3);
                            sensor.FirstRegistered = new DateTimeDP(reader.GetDateTime(4));
                            // The final-control columns 5 to 7 are treated as one group, and only
                            // column 5 is checked for NULL. Without a final control, both IDs are
                            // set to -1 and the done time to a default DateTime, which is
                            // DateTime.MinValue. When column 5 has a value, columns 6 and 7 are
                            // read without NULL checks.
                            if (reader.IsDBNull(5))
                            {
                                sensor.FinalControlID = -1;
                                sensor.CaseNumber = -1;
                                sensor.FinalControlDone = new DateTimeDP(new DateTime());
                            }
                            else
                            {
                                sensor.FinalControlID = reader.GetInt64(5);
                                sensor.CaseNumber = reader.GetInt64(6);
                                sensor.FinalControlDone = new DateTimeDP(reader.GetDateTime(7));
                            }
                            allSensors.Add(sensor);
                        }
                    }
                }
                
            }
            return allSensors;
        }
    }
}
