/*
 * Reads and writes manual documents in the office database through stored procedures. Each
 * database method opens its own SqlConnection from RemoteDatabaseStrings and disposes it before
 * returning, so no state is shared between calls. GetAllManuals returns metadata only,
 * ExportManuals fetches each manual's file bytes by ID and writes them to a folder, and
 * StoreManual reads a local file and inserts it together with its metadata. CanUserAddManual
 * decides who may upload by comparing the user's ID against one fixed value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using ClassDefinitions;
using ZalriViaIOMethods;
using TimeDP = ZalriViaTimeAndPlace.TimeDP;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Manual operations
    /// </summary>
    public static class ManualOperations
    {
        /// <summary>
        /// Exports manuals to a folder
        /// </summary>
        /// <param name="folderPath">Where the manuals should be exported to</param>
        /// <param name="manualClass">Whats to be exported</param>
        /// <param name="progressWatcher">Progress bar integration</param>
        public static void ExportManuals(string folderPath , ManualClass[] manualClass , ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            // One connection is opened and reused for every manual in the loop rather than one per
            // manual.
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();

                // Only the ID of each passed manual is sent to the database. An empty array opens
                // the connection and writes no files.
                for (int i = 0; i < manualClass.Length; i++)
                {
                    using (SqlCommand selectCommand = new SqlCommand("GetManualByID", dPOfficeConnection))
                    {
                        selectCommand.CommandType = CommandType.StoredProcedure;
                        selectCommand.Parameters.Add("@ManualID", SqlDbType.BigInt).Value = manualClass[i].ID;
                        // SequentialAccess streams the row, so columns must be read in ascending
                        // order: the two name strings at 0 and 1 before the image bytes at 2.
                        using (SqlDataReader reader = selectCommand.ExecuteReader(CommandBehavior.SequentialAccess))
                        {
                            // The row counter restarts at zero for each manual and is handed to
                            // the progress helper with the bytes being read.
                            int count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // The path is folder, a backslash, then column 0 and column 1
                                // joined with no separator. For example "C:\Out", "Guide" and
                                // ".pdf" give "C:\Out\Guide.pdf", so any dot must already be part
                                // of column 1.
                                FileMethods.WriteAllBytes(folderPath + "\\" + reader.GetString(0) + reader.GetString(1), SQLHelperMethods.ReadImageSQL(reader, 2, progressWatcher, count));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all manuals
        /// </summary>
        /// <returns>All stored manuals</returns>
        public static ManualClass[] GetAllManuals()
        {
            List<ManualClass> manuals = new List<ManualClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();

                using (SqlCommand selectCommand = new SqlCommand("GetAllManuals", dPOfficeConnection))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = selectCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            ManualClass manualClass = new ManualClass();
                            // Columns are read by ordinal, so the stored procedure's column order
                            // must match 0 to 7 exactly.
                            manualClass.ID = reader.GetInt64(0);
                            manualClass.FileName = reader.GetString(1);
                            manualClass.FileType = reader.GetString(2);
                            manualClass.CultureName = reader.GetString(3);
                            // GetInt16 requires smallint columns, and the cast turns the number
                            // into the enum without checking that it is a defined member.
                            manualClass.ManualType = (ManualClass.TypeOfManual)reader.GetInt16(4);
                            manualClass.ZalriViaProductType = (ManualClass.ProductType)reader.GetInt16(5);
                            manualClass.UserIDOfUploader = reader.GetInt64(6);
                            manualClass.TimeUpLoaded = new TimeDP.DateTimeDP(reader.GetDateTime(7));
                            manuals.Add(manualClass);
                        }
                    }
                }
            }

            return manuals.ToArray();
        }

        /// <summary>
        /// Answers two questions, Can user store manual, can user add manual
        /// </summary>
        /// <param name="userClass">User to check</param>
        /// <returns>True if the user may add manuals</returns>
        public static bool CanUserAddManual(UserClass userClass)
        {
            //administrator are the only ones allowed to store manual
            if (userClass.ID == 1L)
            {
                return true;
            }
            // Every ID other than 1, including 0, returns false. No other property of the user is
            // consulted.
            return false;
        }

        /// <summary>
        /// Store manual
        /// </summary>
        /// <param name="manualClass">Store manual class</param>
        /// <param name="filePath">File path to document</param>
        public static void StoreManual(ManualClass manualClass, string filePath)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();

                using (SqlCommand insertCommand = new SqlCommand("StoreNewManual", dPOfficeConnection))
                {
                    insertCommand.CommandType = CommandType.StoredProcedure;
                    // The manual's ID and upload time are not sent; only these six fields and the
                    // file bytes go into the insert.
                    insertCommand.Parameters.Add("@FileName", SqlDbType.NVarChar).Value = manualClass.FileName;
                    insertCommand.Parameters.Add("@FileType", SqlDbType.NVarChar).Value = manualClass.FileType;
                    insertCommand.Parameters.Add("@CultureName", SqlDbType.NVarChar).Value = manualClass.CultureName;
                    // The enum values are stored as smallint, and GetAllManuals reads them back
                    // with GetInt16, so their numeric values must fit in 16 bits.
                    insertCommand.Parameters.Add("@ManualType", SqlDbType.SmallInt).Value = manualClass.ManualType;
                    insertCommand.Parameters.Add("@ZalriViaProductType", SqlDbType.SmallInt).Value = manualClass.ZalriViaProductType;
                    insertCommand.Parameters.Add("@UserIDOfUploader", SqlDbType.BigInt).Value = manualClass.UserIDOfUploader;
                    // The whole file is read into memory after the connection is already open. Any
                    // read error surfaces here, before the insert runs.
                    insertCommand.Parameters.Add("@ManualFile", SqlDbType.Image).Value = FileMethods.ReadAllBytes(filePath);
                    insertCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
