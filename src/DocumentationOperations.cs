/*
 * Reads and writes code lists, benchmark accuracy standards and benchmarks in a SQL Server
 * database, calling one stored procedure per command. Some methods open their own connection from
 * RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase, while those that take a
 * SqlConnection expect the caller to have opened it already and never open or close it themselves.
 * A code list is saved in two steps: a header row is created (or the old one is passed to the
 * delete procedure), then each entry is written as its own row under the list ID. A measuring
 * device is given an accuracy standard by trying a site-specific link, then a machine-wide link,
 * then the company's first standard, or by inserting a new one, and the chosen standard is then
 * linked to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using ClassDefinitions;
using System.Data;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Holds no fields; every method is static, so callers use the type name and no instance state
    /// is shared between calls.
    /// </summary>
    public class DocumentationOperations
    {
        #region Constructors

        public DocumentationOperations()
        {

        }
                
        #endregion

        /// <summary>
        /// Returns true when the checkIfNameExists procedure reports a count above zero for the
        /// name within the company; no row, or only counts of zero, give false.
        /// </summary>
        public static bool DoesNameExist(long companyID, string name)
        {
            bool exist = false;

            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.checkIfNameExists", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();

                    cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = companyID;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Column 0 is read as a 32-bit count; any row with a positive value
                            // sets the flag, and later rows cannot clear it again.
                            if (reader.GetInt32(0) > 0)
                            {
                                exist = true;
                            }
                        }
                    }
                }
            }

            
            return exist;

        }

        #region Code List

        #region Insert/Update/Delete/


        /// <summary>
        /// Insert or update a codelist.
        /// </summary>
        /// <param name="companyID"></param>
        /// <param name="codeListClassToSave"></param>
        /// <param name="newCodeList">True</param>
        public static void InsertOrUpdateCodeList(long companyID, CodeListClass codeListClassToSave, bool newCodeList)
        {
            // New lists first get a header row so that the database-generated ID can be stored on
            // the object before the entry rows refer to it. Existing lists keep their ID:
            // dbo.deleteCL is called for that ID, and the entries are then written again under the
            // same ID, so the saved content is rebuilt from the object.
            if (newCodeList)
            {
                // Add code list empty code list
                codeListClassToSave.ID = InsertCodeListEmpty(codeListClassToSave.Name, companyID);
            }
            else
            {
                // Delete code list
                DeleteCodeList(codeListClassToSave.ID);
            }
            
            // Insert code list content
            InsertUpdateCodeListContent(codeListClassToSave);
        }

        /// <summary>
        /// Insert code list values
        /// </summary>
        /// <param name="codeListClassToSave"></param>
        private static void InsertUpdateCodeListContent(CodeListClass codeListClassToSave)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.insertUpdateCLContent", Conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                
                    // The parameters are declared once, outside the loop, and only their values
                    // are replaced per entry, so one command object is reused for every row.
                    cmd.Parameters.Add("@CodeListID", SqlDbType.BigInt).Value = codeListClassToSave.ID;
                    cmd.Parameters.Add("@Category", SqlDbType.NVarChar);
                    cmd.Parameters.Add("@Description", SqlDbType.NVarChar);
                    cmd.Parameters.Add("@Code", SqlDbType.NVarChar);
                    cmd.Parameters.Add("@TypeOfDoc", SqlDbType.SmallInt);
                    cmd.Parameters.Add("@UserComments", SqlDbType.NVarChar);

                    Conn.Open();

                    for (int i = 0; i < codeListClassToSave.CodeLists.Count; i++)
                    {
                        cmd.Parameters["@Category"].Value = codeListClassToSave.CodeLists[i].Category;
                        cmd.Parameters["@Description"].Value = codeListClassToSave.CodeLists[i].Description;
                        cmd.Parameters["@Code"].Value = codeListClassToSave.CodeLists[i].Code;
                        // The documentation type enum is narrowed to a 16-bit value to match the
                        // SmallInt parameter; GetCodeListFromID reverses this by reading an Int16
                        // and casting back to the enum.
                        cmd.Parameters["@TypeOfDoc"].Value = Convert.ToInt16(codeListClassToSave.CodeLists[i].TypeOfDocumentation);
                        cmd.Parameters["@UserComments"].Value = codeListClassToSave.CodeLists[i].UserComments;

                        // One round trip per entry; a failure part way through leaves the earlier
                        // rows already written, since no transaction wraps the loop.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }


        /// <summary>
        /// Insert empty code list.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="companyID"></param>
        /// <returns>The new code list ID</returns>
        private static long InsertCodeListEmpty(string name ,long companyID)
        {
            long id = 0;
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.insertUpdateCLEmpty", Conn)) // Only holds the CompanyID, the code list name and the ID
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    Conn.Open();
                
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = name;
                    cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = companyID;
                    cmd.Parameters.Add("@ID", SqlDbType.BigInt);

                    // The @ID parameter carries no input value; marking it as output lets the
                    // procedure return the new key, which is only readable after ExecuteNonQuery
                    // has run.
                    cmd.Parameters["@ID"].Direction = ParameterDirection.Output;

                    cmd.ExecuteNonQuery();
                    id = Convert.ToInt64(cmd.Parameters["@ID"].Value);
                }
            }
            return id;
        }
                

        /// <summary>
        /// Delete code list.
        /// </summary>
        /// <param name="codeListID"></param>
        private static void DeleteCodeList(long codeListID)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.deleteCL", Conn))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    Conn.Open();

                    cmd.Parameters.Add("@CodeListID", SqlDbType.BigInt).Value = codeListID;

                    cmd.ExecuteNonQuery();                    
                }
            }
        }


        #endregion

        #region Get Info Code List 

        /// <summary>
        /// Opens one connection and reuses it for the name query and for every per-list detail
        /// query. Each list first comes back with only ID, owner, name and change time, and is then
        /// replaced by the full object, including entries, from GetCodeListFromID.
        /// </summary>
        public static CodeListClass[] GetAllCodeLists(long companyID)
        {

            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {                
                Conn.Open();
                
                // The overload below disposes its reader before it returns, which matters here:
                // without multiple active result sets a connection can have only one open reader,
                // so the detail queries in the loop could not run while it was still open.
                CodeListClass[] codeLists = GetAllCodeLists(companyID, Conn);
                for (int i = 0; i < codeLists.Length; i++)
                {
                    // Replaces the array element rather than copying entries into it, so the
                    // returned objects are the ones built by GetCodeListFromID.
                    codeLists[i] = GetCodeListFromID(codeLists[i].ID, Conn);
                }

                return codeLists;
                
            }            
        }


        /// <summary>
        /// Get list of all code list names and their IDs.
        /// </summary>
        /// <returns>An array of code lists</returns>
        public static CodeListClass[] GetAllCodeLists(long companyID, SqlConnection dPOfficeConnection)
        {
            
            List<CodeListClass> codeLists = new List<CodeListClass>();
            
            using (SqlCommand cmd = new SqlCommand("dbo.getAllCodeLists", dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = companyID;
                
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CodeListClass temp = new CodeListClass(reader.GetInt64(0));
                        temp.CompanyIDOwner = reader.GetInt64(2);
                        temp.Name = reader.GetString(1);
                        // The raw DateTime from the database is wrapped in DateTimeDP; no time
                        // zone conversion is done here.
                        temp.LastChanged = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(reader.GetDateTime(3));

                        codeLists.Add(temp);
                    }
                }
            }
            return codeLists.ToArray();
        }


        
        /// <summary>
        /// Tells whether the site uses a code list.
        /// </summary>
        /// <param name="siteID"></param>
        /// <param name="dPOfficeConnection"></param>
        /// <returns>True if the site uses a code list</returns>
        public static bool UseCodeList(long siteID, SqlConnection dPOfficeConnection)
        {
             bool use = false;
           
            using (SqlCommand cmd = new SqlCommand("dbo.useCodeList", dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = siteID;
                
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {

                        if (reader.GetInt32(0) > 0)
                        {
                            use = true;
                        }
                    }
                }
            }

            return use;
        }


        /// <summary>
        /// It retruns 'true' if 'siteID' was updated after 'utcTimeUpdated'
        /// </summary>
        /// <param name="siteID"></param>
        /// <param name="utcTimeUpdated"></param>
        /// <param name="dPOfficeConnection"></param>
        /// <returns></returns>
        public static bool IsThereANewerCodeList(long siteID, DateTime utcTimeUpdated, SqlConnection dPOfficeConnection)
        {
            bool newer = false;

            using (SqlCommand cmd = new SqlCommand("dbo.getCLIDUpdated", dPOfficeConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = siteID;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DateTime updated = reader.GetDateTime(0);
                        // DateTime comparison ignores the Kind property, so both values must
                        // already be in the same time base (the parameter name implies UTC) for
                        // the result to mean anything.
                        newer = utcTimeUpdated < updated;
                    }
                }
            }

            return newer;
        }

        /// <summary>
        /// Looks up the code list ID for the site and then loads the full list through
        /// GetCodeListFromID on the same open connection. When the site has no row, the returned
        /// object keeps CodeListClass.IdWhenNotSet and has no entries.
        /// </summary>
        public static CodeListClass GetCodeListFromSite(long siteID, SqlConnection dPOfficeConnection)
        {

            CodeListClass codeListTemp = new CodeListClass(CodeListClass.IdWhenNotSet);
            bool exist = false;
            long codeListID = 0;

            using (SqlCommand cmd = new SqlCommand("dbo.getCLIDFromSiteID", dPOfficeConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;                
                cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = siteID;

                // If several rows come back, the last one's ID is used; the reader is closed
                // before the follow-up query runs, as one connection can serve only one open
                // reader here.
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        codeListID = reader.GetInt64(0);
                        exist = true;
                    }
                }
            }

            // The flag, not the ID value, decides whether a list was found, so a genuine ID of 0
            // is still loaded.
            if (exist)
            {
                codeListTemp = GetCodeListFromID(codeListID, dPOfficeConnection);
            }
            
            return codeListTemp;
        }

        /// <summary>
        /// Reads two result sets from one procedure call: first the header row, then one row per
        /// entry. If no header row arrives, the object keeps IdWhenNotSet, but any entry rows that
        /// follow are still added to it.
        /// </summary>
        public static CodeListClass GetCodeListFromID(long codeListID, SqlConnection dPOfficeConnection)
        {
            CodeListClass codeListTemp = new CodeListClass(CodeListClass.IdWhenNotSet);
            using (SqlCommand cmd = new SqlCommand("dbo.getInfoCLFromCLID", dPOfficeConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;                
                cmd.Parameters.Add("@CodeListID", SqlDbType.BigInt).Value = codeListID;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A header row replaces the whole placeholder object, so only the last
                        // header row is kept if several are returned.
                        codeListTemp = new CodeListClass(reader.GetInt64(0));
                        codeListTemp.CompanyIDOwner = reader.GetInt64(2);
                        codeListTemp.Name = reader.GetString(1);
                        codeListTemp.LastChanged = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(reader.GetDateTime(3));
                    }

                    // Moves the reader to the second result set; without it the next loop would
                    // read header rows again instead of entries.
                    reader.NextResult();

                    while (reader.Read())
                    {
                        CodeListClass.SingleCodeList temp = new CodeListClass.SingleCodeList();

                        temp.Category = reader.GetString(0);
                        temp.Description = reader.GetString(1);
                        temp.Code = reader.GetString(2);
                        // The SmallInt column is read as Int16, widened to int and cast to the
                        // enum; a stored value with no matching enum member still casts without
                        // error.
                        temp.TypeOfDocumentation = (CodeListClass.TypeOfDocumentation)Convert.ToInt32(reader.GetInt16(3));
                        temp.UserComments = reader.GetString(4);

                        codeListTemp.Add(temp);
                    }
                }
            }
            return codeListTemp;
        }

        /// <summary>
        /// Same procedure as GetCodeListFromSite, but returns just the ID: the last row's value, or
        /// 0 when the site has no row, whereas GetCodeListFromSite signals the missing case with
        /// IdWhenNotSet.
        /// </summary>
        public static long GetCodeListID(long siteID, SqlConnection dPOfficeConnection)
        {
            long codeListID = 0;

            using (SqlCommand cmd = new SqlCommand("dbo.getCLIDFromSiteID", dPOfficeConnection))
            {
                cmd.CommandType = CommandType.StoredProcedure;                
                cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = siteID;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        codeListID = reader.GetInt64(0);
                    }
                }
            }
            return codeListID;
        }

        #endregion

        #endregion
                
        #region BencharkAccuracy

        /// <summary>
        /// Get all benchmark accuracies from company ID
        /// </summary>
        /// <param name="companyID"></param>
        /// <returns></returns>
        public static BenchmarkAccuracyClass[] GetBenchmarkAccuracys(long companyID)
        {
            List<BenchmarkAccuracyClass> listStandards = new List<BenchmarkAccuracyClass>();

            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {

                using (SqlCommand cmd = new SqlCommand("dbo.getAllAccuracyStandardInfo", Conn))
                {

                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();

                    cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = companyID;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            BenchmarkAccuracyClass temp = new BenchmarkAccuracyClass(string.Empty);
                            temp.CompanyID = companyID;
                            temp.ID = reader.GetInt64(0);
                            temp.Name = reader.GetString(1);
                            temp.ApprovedHorisontal = reader.GetDouble(2);
                            temp.ApprovedVertical = reader.GetDouble(3);
                            temp.QuestionableHorisontal = reader.GetDouble(4);
                            temp.QuestionableVertical = reader.GetDouble(5);

                            listStandards.Add(temp);
                        }
                    }
                }
            }

            return listStandards.ToArray();
        }


        /// <summary>
        /// Get accuracy standard linked to machine and site, and link it to the machine
        /// </summary>
        /// <param name="machineName"></param>
        /// <param name="site"></param>
        /// <param name="measuringDeviceID"></param>
        /// <param name="standardName"></param>
        /// <param name="dPOfficeConnection"></param>
        public static BenchmarkAccuracyClass GetBenchmarkAccuracyFromMachineIDNameAndSiteID(string machineName, SiteClass site, long measuringDeviceID, string standardName, SqlConnection dPOfficeConnection)
        {

            BenchmarkAccuracyClass benchmarkAccuracyTemp;
            
            List<BenchmarkAccuracyClass> benchmarkAccuracyArray = new List<BenchmarkAccuracyClass>();
            // Loaded through its own connection, independent of dPOfficeConnection; the list
            // serves both as the set of valid IDs and as the source of the fallback standard.
            benchmarkAccuracyArray.AddRange(GetBenchmarkAccuracys(site.CompanyID));

            // This object is returned unchanged only in the branch where the company has no
            // standards, in which case it is inserted under standardName.
            benchmarkAccuracyTemp = new BenchmarkAccuracyClass(standardName);
            benchmarkAccuracyTemp.CompanyID = site.CompanyID;
            bool benchmarkExist = false;
            
            // If there exist standards, we need to fetch it
            if (benchmarkAccuracyArray.Count > 0)
            {
                // First attempt: the standard linked to this machine name and device at this site.
                // Columns here are 0 = approved horizontal, 1 = approved vertical, 2 =
                // questionable vertical, 3 = questionable horizontal, 4 = name, 5 = company, 6 =
                // ID.
                using (SqlCommand cmd = new SqlCommand("getBenchmarkAccuracyInfoFromMachineIDAndSiteID", dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                                        
                    cmd.Parameters.Add("@MachineName", SqlDbType.NVarChar).Value = machineName;
                    cmd.Parameters.Add("@MeasuringDeviceID", SqlDbType.BigInt).Value = measuringDeviceID;
                    cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = site.ID;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            benchmarkExist = true;

                            benchmarkAccuracyTemp.ID = reader.GetInt64(6);
                            benchmarkAccuracyTemp.ApprovedHorisontal = reader.GetDouble(0);
                            benchmarkAccuracyTemp.ApprovedVertical = reader.GetDouble(1);
                            benchmarkAccuracyTemp.QuestionableVertical = reader.GetDouble(2);
                            benchmarkAccuracyTemp.QuestionableHorisontal = reader.GetDouble(3);
                            benchmarkAccuracyTemp.Name = reader.GetString(4);
                            benchmarkAccuracyTemp.CompanyID = reader.GetInt64(5);
                        }
                    }

                    // The flag from the reader loop is discarded; existence is instead decided by
                    // whether the read ID is one of the company's standards. If the query returned
                    // no rows, the ID is still whatever the constructor assigned.
                    benchmarkExist = false;
                    for (int i = 0; i < benchmarkAccuracyArray.Count; i++)
                    {
                        if (benchmarkAccuracyArray[i].ID == benchmarkAccuracyTemp.ID)
                        {
                            benchmarkExist = true;
                            break;
                        }
                    }

                    // If bench mark could not be found for this machine and site, We check if machine has benchmarkID for other site
                    if (!benchmarkExist)
                    {                        
                        cmd.CommandText = "dbo.getBenchmarkIDFromMachineID";
                        cmd.Parameters.Clear();
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.Add("@MachineName", SqlDbType.NVarChar).Value = machineName;
                        cmd.Parameters.Add("@MeasuringDeviceID", SqlDbType.BigInt).Value = measuringDeviceID;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                benchmarkAccuracyTemp.ID = reader.GetInt64(6);
                                benchmarkAccuracyTemp.ApprovedHorisontal = reader.GetDouble(0);
                                benchmarkAccuracyTemp.ApprovedVertical = reader.GetDouble(1);
                                benchmarkAccuracyTemp.QuestionableVertical = reader.GetDouble(2);
                                benchmarkAccuracyTemp.QuestionableHorisontal = reader.GetDouble(3);
                                benchmarkAccuracyTemp.Name = reader.GetString(4);
                                benchmarkAccuracyTemp.CompanyID = reader.GetInt64(5);
                            }
                        }

                        // If the machine-wide query returned no rows, the ID checked is still the
                        // one from the first query, which already failed this test.
                        for (int i = 0; i < benchmarkAccuracyArray.Count; i++)
                        {
                            if (benchmarkAccuracyArray[i].ID == benchmarkAccuracyTemp.ID)
                            {
                                benchmarkExist = true;
                                break;
                            }
                        }
                    }

                } // End: using 

                // Fetch first benchmark accuracy since there is not link to proper one
                if (!benchmarkExist)
                {                                        
                    // The list is known to be non-empty in this branch, so index 0 exists; the
                    // fetch uses a new connection rather than dPOfficeConnection.
                    benchmarkAccuracyTemp = GetBenchmarkAccuracyFromID(benchmarkAccuracyArray[0].ID);
                }
            }
            else // Insert standard
            {                
                // No standards exist for the company, so a new one is created from the object
                // built above and its generated ID stored on it.
                benchmarkAccuracyTemp.ID = InsertBenchMarkAccuracy(benchmarkAccuracyTemp);
            }
            // Runs in every path, so each call writes a link for the chosen standard; the device
            // ID is passed as the procedure's @MachineID.
            InsertLinkMeasuringDeviceBenchmarkAccuracy(machineName, site.ID, benchmarkAccuracyTemp.ID, measuringDeviceID);



            return benchmarkAccuracyTemp;
        }


        /// <summary>
        /// Get accuracy standard from ID
        /// </summary>
        /// <param name="benchmarkAccuracyID"></param>
        public static BenchmarkAccuracyClass GetBenchmarkAccuracyFromID(long benchmarkAccuracyID)
        {
            BenchmarkAccuracyClass benchmarkAccuracyTemp = new BenchmarkAccuracyClass(string.Empty);

            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.getBencharkAccuracyInfoFromBAid", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@BenchmarkAccuracyID", SqlDbType.BigInt).Value = benchmarkAccuracyID;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            benchmarkAccuracyTemp.ID = benchmarkAccuracyID;
                            // Column order differs from GetBenchmarkAccuracys: here 2 is
                            // questionable vertical and 3 questionable horizontal, matching the
                            // machine lookup procedures above.
                            benchmarkAccuracyTemp.ApprovedHorisontal = reader.GetDouble(0);
                            benchmarkAccuracyTemp.ApprovedVertical = reader.GetDouble(1);
                            benchmarkAccuracyTemp.QuestionableVertical = reader.GetDouble(2);
                            benchmarkAccuracyTemp.QuestionableHorisontal = reader.GetDouble(3);
                            benchmarkAccuracyTemp.Name = reader.GetString(4);
                            benchmarkAccuracyTemp.CompanyID = reader.GetInt64(5);
                        }
                    }              
                }
            }



            return benchmarkAccuracyTemp;
        }

        #endregion

        
        #region Insert/Update benchmark
        
        /// <summary>
        /// Insert/Update benchmark
        /// </summary>
        /// <param name="benchMark"></param>
        /// <param name="newBenchMark"></param>
        /// <param name="siteID">Site of the benchmark, only used when inserting</param>
        public static void InsertOrUpdateBenchMarkAccuracy(ClassDefinitions.BenchmarkClass benchMark, bool newBenchMark, long siteID)
        {
            if (newBenchMark)
            {
                // Insert benchmark into database
                InsertBenchMark(benchMark, siteID);
            }
            else
            {
                // Update benchmark in database
                UpdateBenchMark(benchMark);
            }
        }


        /// <summary>
        /// Update benchmark
        /// </summary>
        /// <param name="benchMark"></param>
        private static void UpdateBenchMark(ClassDefinitions.BenchmarkClass benchMark)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.updateBenchmark", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@ID", SqlDbType.BigInt).Value = benchMark.ID;                
                    cmd.Parameters.Add("@Northing", SqlDbType.Float).Value = benchMark.Northing;
                    cmd.Parameters.Add("@Easting", SqlDbType.Float).Value = benchMark.Easting;
                    cmd.Parameters.Add("@Height", SqlDbType.Float).Value = benchMark.Height;
                    cmd.Parameters.Add("@CreatedByUserID", SqlDbType.BigInt).Value = benchMark.CreatedByUserID;
                    cmd.Parameters.Add("@Official", SqlDbType.Bit).Value = benchMark.Official;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = benchMark.Name;
                    cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = benchMark.Active;

                    cmd.ExecuteNonQuery();                    
                }
            }
        }


        /// <summary>
        /// Insert benchmark into site
        /// </summary>
        /// <param name="benchMark"></param>
        /// <param name="siteID"></param>
        private static void InsertBenchMark(ClassDefinitions.BenchmarkClass benchMark, long siteID)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.insertBenchmark", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = siteID;
                    cmd.Parameters.Add("@Northing", SqlDbType.Float).Value = benchMark.Northing;
                    cmd.Parameters.Add("@Easting", SqlDbType.Float).Value = benchMark.Easting;
                    cmd.Parameters.Add("@Height", SqlDbType.Float).Value = benchMark.Height;
                    cmd.Parameters.Add("@CreatedByUserID", SqlDbType.BigInt).Value = benchMark.CreatedByUserID;
                    cmd.Parameters.Add("@Official", SqlDbType.Bit).Value = benchMark.Official;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = benchMark.Name;
                    cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = benchMark.Active;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        

        /// <summary>
        /// Inserts every benchmark under the same site, one procedure call per element, reusing one
        /// command whose parameter values are reset each pass. An empty array makes no call beyond
        /// opening the connection, and a failing row leaves earlier rows inserted.
        /// </summary>
        public static void InsertBenchmarks(ClassDefinitions.BenchmarkClass[] benchMark, long siteID)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.insertBenchmark", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();

                    cmd.Parameters.Add("@SiteID", SqlDbType.BigInt);
                    cmd.Parameters.Add("@Northing", SqlDbType.Float);
                    cmd.Parameters.Add("@Easting", SqlDbType.Float);
                    cmd.Parameters.Add("@Height", SqlDbType.Float);
                    cmd.Parameters.Add("@CreatedByUserID", SqlDbType.BigInt);
                    cmd.Parameters.Add("@Official", SqlDbType.Bit);
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar);
                    cmd.Parameters.Add("@Active", SqlDbType.Bit);                    
                    
                    for (int i = 0; i < benchMark.Length; i++)
                    {
                        cmd.Parameters["@SiteID"].Value = siteID;
                        cmd.Parameters["@Northing"].Value = benchMark[i].Northing;
                        cmd.Parameters["@Easting"].Value = benchMark[i].Easting;
                        cmd.Parameters["@Height"].Value = benchMark[i].Height;
                        cmd.Parameters["@CreatedByUserID"].Value = benchMark[i].CreatedByUserID;
                        cmd.Parameters["@Official"].Value = benchMark[i].Official;
                        cmd.Parameters["@Name"].Value = benchMark[i].Name;
                        cmd.Parameters["@Active"].Value = benchMark[i].Active;

                        cmd.ExecuteNonQuery();
                    }                    
                }
            }
        }

        /// <summary>
        /// Insert benchmark accuracy
        /// </summary>
        /// <param name="benchmarkAccuracyClass"></param>
        /// <returns>The new benchmark accuracy ID</returns>
        public static long InsertBenchMarkAccuracy(BenchmarkAccuracyClass benchmarkAccuracyClass)
        {
            long id = 0;

            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.insertBenchmarkAccuracy", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@ApprovedHorisontal", SqlDbType.Float).Value = benchmarkAccuracyClass.ApprovedHorisontal;
                    cmd.Parameters.Add("@ApprovedVertical", SqlDbType.Float).Value = benchmarkAccuracyClass.ApprovedVertical;
                    cmd.Parameters.Add("@QuestionableVertical", SqlDbType.Float).Value = benchmarkAccuracyClass.QuestionableVertical;
                    cmd.Parameters.Add("@QuestionableHorisontal", SqlDbType.Float).Value = benchmarkAccuracyClass.QuestionableHorisontal;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = benchmarkAccuracyClass.Name;
                    cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = benchmarkAccuracyClass.CompanyID;

                    // Add returns the created parameter, so the output direction is set on the
                    // same call that declares it.
                    cmd.Parameters.Add("@New_ID", SqlDbType.BigInt).Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    id = Convert.ToInt64(cmd.Parameters["@New_ID"].Value);
                }
            }

            return id;
        }

        




        /// <summary>
        /// Update of benchmark accuracy
        /// </summary>
        /// <param name="benchmarkAccuracyClass"></param>
        public static void UpdateBenchMarkAccuracy(BenchmarkAccuracyClass benchmarkAccuracyClass)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.updateBenchmarkAccuracy", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@ID", SqlDbType.Float).Value = benchmarkAccuracyClass.ID;
                    cmd.Parameters.Add("@ApprovedHorisontal", SqlDbType.Float).Value = benchmarkAccuracyClass.ApprovedHorisontal;
                    cmd.Parameters.Add("@ApprovedVertical", SqlDbType.Float).Value = benchmarkAccuracyClass.ApprovedVertical;
                    cmd.Parameters.Add("@QuestionableVertical", SqlDbType.Float).Value = benchmarkAccuracyClass.QuestionableVertical;
                    cmd.Parameters.Add("@QuestionableHorisontal", SqlDbType.Float).Value = benchmarkAccuracyClass.QuestionableHorisontal;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = benchmarkAccuracyClass.Name;
                    cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = benchmarkAccuracyClass.CompanyID;
                    
                    cmd.ExecuteNonQuery();                    
                }
            }
        }


        /// <summary>
        /// Takes the site from benchmarkClass.SiteID, so that property must be set before calling.
        /// </summary>
        public static void InsertBenchMark(ClassDefinitions.BenchmarkClass benchmarkClass)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.insertBenchMark", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = benchmarkClass.SiteID;
                    cmd.Parameters.Add("@Northing", SqlDbType.Float).Value = benchmarkClass.Northing;
                    cmd.Parameters.Add("@Easting", SqlDbType.Float).Value = benchmarkClass.Easting;
                    cmd.Parameters.Add("@Height", SqlDbType.Float).Value = benchmarkClass.Height;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = benchmarkClass.Name;
                    cmd.Parameters.Add("@CreatedByUserID", SqlDbType.BigInt).Value = benchmarkClass.CreatedByUserID;
                    cmd.Parameters.Add("@Official", SqlDbType.Bit).Value = benchmarkClass.Official;
                    cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = benchmarkClass.Active;
                    cmd.ExecuteNonQuery();                    
                }
            }
        }



        /// <summary>
        /// Update of benchmark
        /// </summary>
        /// <param name="benchmarkClass"></param>
        /// <param name="userID"></param>
        public static void UpdateBenchMark(ClassDefinitions.BenchmarkClass benchmarkClass, long userID)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.updateBenchMark", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@Northing", SqlDbType.Float).Value = benchmarkClass.Northing;
                    cmd.Parameters.Add("@Easting", SqlDbType.Float).Value = benchmarkClass.Easting;
                    cmd.Parameters.Add("@Height", SqlDbType.Float).Value = benchmarkClass.Height;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = benchmarkClass.Name;
                    cmd.Parameters.Add("@Official", SqlDbType.Bit).Value = benchmarkClass.Official;
                    cmd.Parameters.Add("@ID", SqlDbType.BigInt).Value = benchmarkClass.ID;
                    cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = benchmarkClass.SiteID;
                    cmd.Parameters.Add("@CreatedByUserID", SqlDbType.BigInt).Value = userID;
                    cmd.Parameters.Add("@Active", SqlDbType.Bit).Value = benchmarkClass.Active;

                    cmd.ExecuteNonQuery();                    
                }
            }
        }



        /// <summary>
        /// Insert link of benchmark standard with measuring device
        /// </summary>
        /// <param name="machineName"></param>
        /// <param name="siteID"></param>
        /// <param name="benchmarkAccuracyID"></param>
        /// <param name="machineID"></param>
        public static void InsertLinkMeasuringDeviceBenchmarkAccuracy(string machineName, long siteID, long benchmarkAccuracyID, long machineID)
        {
            using (SqlConnection Conn = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand("dbo.insertLinkMeasuringDeviceBenchmarkAccuracy", Conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    Conn.Open();
                    cmd.Parameters.Add("@MachineID", SqlDbType.BigInt).Value = machineID;
                    cmd.Parameters.Add("@BenchmarkAccuracyID", SqlDbType.BigInt).Value = benchmarkAccuracyID;
                    cmd.Parameters.Add("@MachineName", SqlDbType.NVarChar).Value = machineName;
                    cmd.Parameters.Add("@SiteID", SqlDbType.BigInt).Value = siteID;

                    cmd.ExecuteNonQuery();                    
                }
            }
        }

        #endregion


    }
}
