/*
 * Reads positioning-system data from the office database through stored procedures, always on a
 * connection the caller has opened and keeps owning, since nothing here opens or closes it. One
 * call fills a PositionSystemClass from a result row. Another lists stored versions of a named
 * file, and each returned FileInfoClass carries the ID and file name that GetByteArrayBackUpFile
 * needs to fetch that version's bytes. Each method closes its reader in a finally block so the
 * shared connection is ready for the caller's next command.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ClassDefinitions;
using System.Data.SqlClient;
using ZalriViaIOMethods;
using ZalriViaStringMethods;
using ZalriViaLanguage;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    public class PositionSystemOperations
    {
        /// <summary>
        /// Builds the positioning-system record for the given ID. The ID is set before the query,
        /// so when no row comes back the caller still gets an object carrying that ID, with every
        /// other field at its default. Columns are read by position, and the nullable ones are
        /// handled below.
        /// </summary>
        public static PositionSystemClass GetPositionSystemFromID(Int64 positionSystemID, SqlConnection dPOfficeConnection)
        {
            SqlDataReader dr;
            SqlCommand sqlStringCommand;

            PositionSystemClass positionSystemClass = new PositionSystemClass();

            positionSystemClass.ID = positionSystemID;


            sqlStringCommand = new SqlCommand("sp_GetPositionSystemFromIDCloud", dPOfficeConnection);
            sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
            sqlStringCommand.Parameters.Add("@PositioningSystemID", System.Data.SqlDbType.BigInt).Value = positionSystemID;

            dr = sqlStringCommand.ExecuteReader();
            try
            {
                while (dr.Read())
                {
                    positionSystemClass.CurrentDeviceOnUnitName = dr.GetString(0);
                    positionSystemClass.LastUnitID = dr.GetInt64(1);
                    positionSystemClass.LastUserID = dr.GetInt64(2);

                    // Column 3 must be smallint, and columns 11 and 13 must be tinyint, because
                    // the typed getters do not convert. Each number is cast to its enum without
                    // checking that it is a defined member.
                    positionSystemClass.TypeOfPositionSystem = (PositionSystemClass.TypeOfPositionSystemEnum)dr.GetInt16(3);
                    positionSystemClass.LastUserName = dr.GetString(4);
                    // The nullable date columns 7, 6 and 5 each fall back to new DateTime(), which
                    // is DateTime.MinValue. Callers therefore always get a value, and they must
                    // read MinValue as never set.
                    if (!dr.IsDBNull(7))
                    {
                        positionSystemClass.LastCommunicated = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(dr.GetDateTime(7));
                    }
                    else
                    {
                        positionSystemClass.LastCommunicated = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(new DateTime());
                    }

                    if (!dr.IsDBNull(6))
                    {
                        positionSystemClass.LastDocumentationChanged = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(dr.GetDateTime(6));
                    }
                    else
                    {
                        positionSystemClass.LastDocumentationChanged = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(new DateTime());
                    }
                    if (!dr.IsDBNull(5))
                    {
                        positionSystemClass.LastSyncedDocumentation = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(dr.GetDateTime(5));
                    }
                    else
                    {
                        positionSystemClass.LastSyncedDocumentation = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(new DateTime());
                    }


                    // A non-NULL column 8 is taken to mean the GNSS group is present. Columns 9 to
                    // 16 are then read with no NULL checks, so they must be filled whenever column
                    // 8 is. When column 8 is NULL, the GNSS fields keep their defaults.
                    if (!dr.IsDBNull(8))
                    {
                        positionSystemClass.LongitudeGNSS = dr.GetDouble(8);
                        positionSystemClass.LatitudeGNSS = dr.GetDouble(9);
                        positionSystemClass.EllipsoidalHeightGNSS = dr.GetDouble(10);
                        // Version throws on a string it cannot parse, which aborts the whole read; the reader
                        // is still closed.
                        positionSystemClass.SoftwareVersion = new Version(dr.GetString(12));
                        positionSystemClass.GnssType = (PositionSystemClass.GNSSTypeEnum)dr.GetByte(13);
                        positionSystemClass.FixType = (PositionSystemClass.FixTypeEnum)dr.GetByte(11);
                        positionSystemClass.MovedSinceRestart = dr.GetByte(14);
                        positionSystemClass.MovedThisDate = dr.GetByte(15);
                        positionSystemClass.MovedLastSyncPeriod = dr.GetByte(16);
                        // Column 17 is the only nullable field in the GNSS group, and NULL becomes
                        // 0.
                        if (!dr.IsDBNull(17))
                        {
                            positionSystemClass.NumberOfMovedAddedToday = dr.GetInt32(17);
                        }
                        else
                        {
                            positionSystemClass.NumberOfMovedAddedToday = 0;
                        }
                    }
                }
            }
            finally
            {
                dr.Close();
            }
            sqlStringCommand.Dispose();

            return positionSystemClass;
        }
        public static FileInfoClass[] GetFileHistoryMachine(Int64 coordinatorSerial, string fileName, SqlConnection dPOfficeConnection)
        {
            List<FileInfoClass> toReturn = new List<FileInfoClass>();
            SqlDataReader dr;
            SqlCommand sqlStringCommand;
            sqlStringCommand = new SqlCommand("sp_GetFileHistoryMachineCloud", dPOfficeConnection);
            try
            {
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@PositioningSystemID", System.Data.SqlDbType.BigInt).Value = coordinatorSerial;
                sqlStringCommand.Parameters.Add("@FileName", System.Data.SqlDbType.NVarChar).Value = fileName;
                dr = sqlStringCommand.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        FileInfoClass temp = new FileInfoClass();
                        temp.ID = dr.GetInt64(0);
                        temp.TimeUpLoaded = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(dr.GetDateTime(1));
                        temp.UserIDOfUploader = dr.GetInt64(2);
                        temp.FileName = fileName;
                        toReturn.Add(temp);
                    }
                }
                finally
                {
                    dr.Close();
                }
            }
            finally
            {
                // Disposes the command even when executing or reading throws, after the inner
                // finally has already closed the reader.
                sqlStringCommand.Dispose();
            }
            return toReturn.ToArray();
        }

        /// <summary>
        /// Fetches the stored bytes of one file version identified by fileInfo.ID and
        /// fileInfo.FileName. SQLHelperMethods.ReadImageSQL reads column 0 of each row with a fresh
        /// ProgressWatcher that is never returned, so the caller cannot observe progress. The last
        /// row wins, and no row leaves the empty array set at the start. fileInfo is passed by ref
        /// but is not modified here.
        /// </summary>
        public static byte[] GetByteArrayBackUpFile(ref FileInfoClass fileInfo, SqlConnection dPOfficeConnection)
        {
            byte[] toReturn = new byte[0];
            SqlDataReader dr;
            SqlCommand sqlStringCommand;
            sqlStringCommand = new SqlCommand("sp_GetFileUploadMachineCloud", dPOfficeConnection);
            try
            {
                sqlStringCommand.CommandType = System.Data.CommandType.StoredProcedure;
                sqlStringCommand.Parameters.Add("@HistoryID", System.Data.SqlDbType.BigInt).Value = fileInfo.ID;
                sqlStringCommand.Parameters.Add("@FileName", System.Data.SqlDbType.NVarChar).Value = fileInfo.FileName;

                dr = sqlStringCommand.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        toReturn = SQLHelperMethods.ReadImageSQL(dr, 0, new ZalriViaIOMethods.ProgressbarHelper.ProgressWatcher(), 0);
                    }
                }
                finally
                {
                    dr.Close();
                }
            }
            finally
            {
                sqlStringCommand.Dispose();
            }

            return toReturn;
        }


    }
}
