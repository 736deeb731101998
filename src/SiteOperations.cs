/*
 * Static data-access helpers for the office database. They create, read, update and delete sites,
 * plans, documentation, benchmarks, folder structures, measuring devices and correction logs, and
 * every command runs as a stored procedure named in SQLProcedures. Most methods create their own
 * SqlConnection from RemoteDatabaseStrings and dispose it before returning. Those that take a
 * SqlConnection expect it already open and never open or close it, so a caller can run several of
 * them in sequence on one connection. Files are uploaded as Image parameters and streamed back
 * through SQLHelperMethods.ReadImageSQL on sequential readers that report to a ProgressWatcher.
 * Export methods fetch file bytes in one batch, build target paths under a chosen folder and check
 * each one with EnsureInsideFolder before writing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using ClassDefinitions;
using ZalriViaTimeAndPlace.TimeDP;
using ZalriViaIOMethods;
using ZalriViaLanguage.Properties;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Holds no fields, so no state is shared between calls and the methods can run in any order.
    /// The only coupling is an open connection a caller passes to several methods, and the arrays
    /// one method returns for another to consume.
    /// </summary>
    public class SiteOperations
    {
        /// <summary>
        /// Stores the file at path as a correction-log blob for the given coordinator. The whole
        /// file is read into memory before any connection is opened, so a missing or unreadable
        /// file fails without touching the database. Its byte array then goes in a single Image
        /// parameter.
        /// </summary>
        public static void UpLoadCorrectionLog(string path, long coordinatorID)
        {
            byte[] physicalFile = FileMethods.ReadAllBytes(path);
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertCorrectionLog))
                {
                    cmd.Connection = dPOfficeConnection;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    cmd.Parameters.Add("@physicalFile", System.Data.SqlDbType.Image).Value = physicalFile;
                    cmd.Parameters.Add("@coordinatorID", SqlDbType.BigInt).Value = coordinatorID;
                    // The connection is opened only after both parameters are set. Disposal at the
                    // end of the using block closes it whether or not the insert throws.
                    dPOfficeConnection.Open();
                    cmd.ExecuteNonQuery();
                }
                dPOfficeConnection.Close();

            }

        }

        /// <summary>
        /// Decides whether a copy of a plan uploaded at utcTimeOfUploading is outdated. It runs two
        /// procedures on the caller's already-open connection: the first returns the plan's last
        /// change time and its site, the second returns a count for the plan ID. The result is true
        /// when the plan changed after the upload time or when the count shows the plan is gone.
        /// isPlanDeleted reports the second case on its own.
        /// </summary>
        public static bool IsThereAnUpdatedPlan(long planID, DateTime utcTimeOfUploading, ref long siteID, SqlConnection dPOfficeConnection, out bool isPlanDeleted)
        {

            SqlDataReader reader;
            bool isThereAnUpdatedPlan = false;
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectTimePlanChanged, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@planID", SqlDbType.BigInt).Value = planID;
                // Each returned row overwrites both the flag and siteID, so with several rows the
                // last one decides. With no rows siteID keeps the value the caller passed in and
                // the flag stays false.
                using (reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DateTime utcTimePlanChanged = reader.GetDateTime(0);
                        siteID = reader.GetInt64(1);
                        // CompareTo below zero means the upload is strictly older than the change.
                        // Uploaded 10:00 and changed 10:05 gives true. Uploaded 10:05 and changed
                        // 10:05 gives false, because equal times count as up to date.
                        if (utcTimeOfUploading.CompareTo(utcTimePlanChanged) < 0)
                        {
                            isThereAnUpdatedPlan = true;
                        }
                        else
                        {
                            isThereAnUpdatedPlan = false;
                        }
                    }
                }
            }



            int count = 0;


            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_CountPlanIDInSite, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@planID", SqlDbType.BigInt).Value = planID;
                // The first reader is disposed before this one opens. A SqlConnection without
                // multiple active result sets allows only one open reader at a time.
                using (reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        count = reader.GetInt32(0);
                    }
                }

            }

            // A count of zero marks the plan as deleted, and so does no row at all, because count
            // then stays 0. A deleted plan overrides the time comparison and always returns true.
            isPlanDeleted = count < 1;
            if (isPlanDeleted)
            {
                isThereAnUpdatedPlan = true;
            }






            return isThereAnUpdatedPlan;
        }

        /// <summary>
        /// Deletes every listed documentation entry in one procedure call by joining the IDs into a
        /// comma-separated string, so IDs 5, 8 and 13 become "5,8,13". The separator is left off
        /// after the last ID. An empty array sends an empty string and the procedure still runs.
        /// </summary>
        public static void DeleteDocumentation(DocumentationClass[] plansToDelete)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                StringBuilder stb = new StringBuilder();
                for (int i = 0; i < plansToDelete.Length; i++)
                {
                    stb.Append(plansToDelete[i].ID);
                    if (i < plansToDelete.Length - 1)
                    {
                        stb.Append(',');
                    }
                }

                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_DeleteDocumentation, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@documentationIDs", SqlDbType.NVarChar).Value = stb.ToString();
                    dPOfficeConnection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Same pattern as DeleteDocumentation, but for plans: one call with all plan IDs joined by
        /// commas, so IDs 21 and 34 are sent as "21,34".
        /// </summary>
        public static void DeletePlan(PlanClass[] plansToDelete)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                StringBuilder stb = new StringBuilder();
                for (int i = 0; i < plansToDelete.Length; i++)
                {
                    stb.Append(plansToDelete[i].ID.ToString());
                    if (i < plansToDelete.Length - 1)
                    {
                        stb.Append(',');
                    }
                }

                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_DeletePlan, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    string plansID = stb.ToString();
                    cmd.Parameters.Add("@planIDs", SqlDbType.NVarChar).Value = plansID;
                    dPOfficeConnection.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a site linked to a code list. Enum-typed settings are cast to short or byte to
        /// match the SmallInt and TinyInt parameters. Unlike CreateNewSite, it sends the code list
        /// ID and no north orientation flag.
        /// </summary>
        public static void CreateNewSiteWithCode(SiteClass siteClass, CodeListClass codeList)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertSiteWithCode, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    dPOfficeConnection.Open();
                    cmd.Parameters.Add("@siteName", SqlDbType.NVarChar).Value = siteClass.Name;
                    cmd.Parameters.Add("@companyID", SqlDbType.BigInt).Value = siteClass.CompanyID;
                    cmd.Parameters.Add("@siteStatus", SqlDbType.SmallInt).Value = (short)siteClass.SiteStatus;
                    cmd.Parameters.Add("@codeListID", SqlDbType.BigInt).Value = codeList.ID;
                    cmd.Parameters.Add("@howOftenToCheckBenchmarks", SqlDbType.TinyInt).Value = (byte)siteClass.HowOftenToCheckBenchmarks;
                    cmd.Parameters.Add("@howOftenToAutoSyncDocumentaiton", SqlDbType.TinyInt).Value = (byte)siteClass.HowOftenToAutoSyncDocumentation;
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = siteClass.FolderStructureID;
                    cmd.Parameters.Add("@documentationFormatToExport", SqlDbType.TinyInt).Value = (byte)siteClass.DocumentationFormatToExport;
                    cmd.ExecuteNonQuery();
                    dPOfficeConnection.Close();
                }
            }
        }

        /// <summary>
        /// Inserts a site through the procedure that takes NorthIsX instead of a code list ID. The
        /// other settings are sent exactly as in CreateNewSiteWithCode.
        /// </summary>
        public static void CreateNewSite(SiteClass siteClass)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertSiteWithTime, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    dPOfficeConnection.Open();
                    cmd.Parameters.Add("@siteName", SqlDbType.NVarChar).Value = siteClass.Name;
                    cmd.Parameters.Add("@companyID", SqlDbType.BigInt).Value = siteClass.CompanyID;
                    cmd.Parameters.Add("@siteStatus", SqlDbType.SmallInt).Value = (short)siteClass.SiteStatus;
                    cmd.Parameters.Add("@howOftenToCheckBenchmarks", SqlDbType.TinyInt).Value = (byte)siteClass.HowOftenToCheckBenchmarks;
                    cmd.Parameters.Add("@howOftenToAutoSyncDocumentaiton", SqlDbType.TinyInt).Value = (byte)siteClass.HowOftenToAutoSyncDocumentation;
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = siteClass.FolderStructureID;
                    cmd.Parameters.Add("@northIsX", SqlDbType.Bit).Value = siteClass.NorthIsX;
                    cmd.Parameters.Add("@documentationFormatToExport", SqlDbType.TinyInt).Value = (byte)siteClass.DocumentationFormatToExport;
                    cmd.ExecuteNonQuery();
                    dPOfficeConnection.Close();
                }
            }
        }

        /// <summary>
        /// Reports whether the company already has a site with this name by casting the procedure's
        /// scalar to int; any positive count means it exists. The cast requires the procedure to
        /// return an int. A null scalar throws NullReferenceException on unboxing, and a bigint
        /// throws InvalidCastException.
        /// </summary>
        public static bool DoesSiteNameExist(String siteName, long companyID)
        {
            int count;
            bool exists = false;

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_CheckIfSiteNameExist, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    dPOfficeConnection.Open();
                    cmd.Parameters.Add("@siteName", SqlDbType.NVarChar).Value = siteName;
                    cmd.Parameters.Add("@companyID", SqlDbType.BigInt).Value = companyID;

                    count = (int)cmd.ExecuteScalar();
                    if (count > 0)
                    {
                        exists = true;
                    }
                    else
                    {
                        exists = false;
                    }
                }
                dPOfficeConnection.Close();
            }
            return exists;
        }

        /// <summary>
        /// Lists the sites the user may access within the user's company, using the caller's open
        /// connection, and returns them sorted by SiteClassComparer. Rows whose first column is
        /// null are skipped. An empty result gives an empty array, not null.
        /// </summary>
        public static SiteClass[] GetAllSitesWhereUserHaveAccessrights(UserClass userClass, SqlConnection dPOfficeConnection)
        {

            SqlDataReader reader;
            SiteClass siteClass;
            ArrayList siteClassArrayList = new ArrayList();
            SiteClass[] siteClassArray = new SiteClass[0];
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectAccessRightsSite, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = userClass.CompanyID;
                cmd.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;

                using (reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {

                            // The constructor takes column 1 before column 0. Every other method
                            // here that builds a SiteClass from a row uses the same order, so keep
                            // them in step if the result set changes.
                            siteClass = new SiteClass(reader.GetInt64(1), reader.GetInt64(0));
                            siteClass.Name = reader.GetString(2);
                            siteClass.LastChanged = new DateTimeDP(reader.GetDateTime(3));
                            siteClass.TimeCreated = new DateTimeDP(reader.GetDateTime(4));
                            siteClass.CompanyName = reader.GetString(5);
                            siteClass.SiteStatus = (SiteStatus)reader.GetInt16(6);
                            siteClass.CompanyID = reader.GetInt64(7);
                            // Columns 8 and 9 are optional trailing columns. FieldCount above 9
                            // means at least ten columns, so both exist. A null benchmark interval
                            // becomes Never and a null north flag becomes true.
                            if (reader.FieldCount > 9)
                            {
                                if (reader.IsDBNull(8))
                                    siteClass.HowOftenToCheckBenchmarks = SiteClass.HowOftenToCheckBenchmarksEnum.Never;
                                else
                                    siteClass.HowOftenToCheckBenchmarks = (SiteClass.HowOftenToCheckBenchmarksEnum)reader.GetByte(8);

                                if (reader.IsDBNull(9))
                                    siteClass.NorthIsX = true;
                                else
                                    siteClass.NorthIsX = reader.GetBoolean(9);
                            }

                            // Each later optional column has its own FieldCount test. A ten-column
                            // result set therefore leaves the auto-sync setting and the export
                            // format at their SiteClass defaults.
                            if (reader.FieldCount > 10)
                            {
                                if (reader.IsDBNull(10))
                                    siteClass.HowOftenToAutoSyncDocumentation = SiteClass.HowOftenToAutoSyncDocumentationEnum.Never;
                                else
                                    siteClass.HowOftenToAutoSyncDocumentation = (SiteClass.HowOftenToAutoSyncDocumentationEnum)reader.GetByte(10);
                            }

                            // A stored 0 is handled like null and becomes EPQ45Encoder; any other
                            // byte is cast as it is. For example, 3 becomes
                            // (DocumentationFormatToExportEnum)3, and both 0 and null give
                            // EPQ45Encoder.
                            if (reader.FieldCount > 11)
                            {
                                if (reader.IsDBNull(11))
                                    siteClass.DocumentationFormatToExport = SiteClass.DocumentationFormatToExportEnum.EPQ45Encoder;
                                else
                                {
                                    if (reader.GetByte(11) == 0)
                                        siteClass.DocumentationFormatToExport = SiteClass.DocumentationFormatToExportEnum.EPQ45Encoder;
                                    else
                                        siteClass.DocumentationFormatToExport = (SiteClass.DocumentationFormatToExportEnum)reader.GetByte(11);
                                }
                            }

                            siteClassArrayList.Add(siteClass);
                        }
                    }
                }

                // ArrayList.Sort takes a non-generic IComparer, so SiteClassComparer must compare
                // SiteClass objects passed as object. ToArray(typeof(SiteClass)) then produces the
                // typed array.
                SiteClassComparer siteClassComparer = new SiteClassComparer();
                siteClassArrayList.Sort(siteClassComparer);
                siteClassArray = (SiteClass[])siteClassArrayList.ToArray(typeof(SiteClass));
            }
            return siteClassArray;
        }



        /// <summary>
        /// Reads the same column layout as GetAllSitesWhereUserHaveAccessrights through the
        /// machine-control procedure, with the same null and FieldCount defaults. It returns the
        /// sites in the order the procedure yields them, without sorting.
        /// </summary>
        public static SiteClass[] GetAllSitesWhereUserHaveAccessrightsInMachineControl(UserClass userClass, SqlConnection dPOfficeConnection)
        {

            SqlDataReader reader;
            SiteClass siteClass;
            ArrayList siteClassArrayList = new ArrayList();
            SiteClass[] siteClassArray = new SiteClass[0];
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectAccessRightsSiteInMachineControl, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@CompanyID", SqlDbType.BigInt).Value = userClass.CompanyID;
                cmd.Parameters.Add("@UserID", SqlDbType.BigInt).Value = userClass.ID;

                using (reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            siteClass = new SiteClass(reader.GetInt64(1), reader.GetInt64(0));
                            siteClass.Name = reader.GetString(2);
                            siteClass.LastChanged = new DateTimeDP(reader.GetDateTime(3));
                            siteClass.TimeCreated = new DateTimeDP(reader.GetDateTime(4));
                            siteClass.CompanyName = reader.GetString(5);
                            siteClass.SiteStatus = (SiteStatus)reader.GetInt16(6);
                            siteClass.CompanyID = reader.GetInt64(7);
                            if (reader.FieldCount > 9)
                            {
                                if (reader.IsDBNull(8))
                                    siteClass.HowOftenToCheckBenchmarks = SiteClass.HowOftenToCheckBenchmarksEnum.Never;
                                else
                                    siteClass.HowOftenToCheckBenchmarks = (SiteClass.HowOftenToCheckBenchmarksEnum)reader.GetByte(8);

                                if (reader.IsDBNull(9))
                                    siteClass.NorthIsX = true;
                                else
                                    siteClass.NorthIsX = reader.GetBoolean(9);
                            }

                            if (reader.FieldCount > 10)
                            {
                                if (reader.IsDBNull(10))
                                    siteClass.HowOftenToAutoSyncDocumentation = SiteClass.HowOftenToAutoSyncDocumentationEnum.Never;
                                else
                                    siteClass.HowOftenToAutoSyncDocumentation = (SiteClass.HowOftenToAutoSyncDocumentationEnum)reader.GetByte(10);
                            }

                            if (reader.FieldCount > 11)
                            {
                                if (reader.IsDBNull(11))
                                    siteClass.DocumentationFormatToExport = SiteClass.DocumentationFormatToExportEnum.EPQ45Encoder;
                                else
                                {
                                    if (reader.GetByte(11) == 0)
                                        siteClass.DocumentationFormatToExport = SiteClass.DocumentationFormatToExportEnum.EPQ45Encoder;
                                    else
                                        siteClass.DocumentationFormatToExport = (SiteClass.DocumentationFormatToExportEnum)reader.GetByte(11);
                                }
                            }

                            siteClassArrayList.Add(siteClass);

                        }
                    }
                }

                siteClassArray = (SiteClass[])siteClassArrayList.ToArray(typeof(SiteClass));
            }
            return siteClassArray;
        }

        /// <summary>
        /// Uploads a batch of plans described by four parallel arrays, each of which must have at
        /// least plans.Length entries. import[i] false skips plan i. exist[i] chooses between
        /// updating the plan by its ID and inserting a new one under its site and folder.
        /// filePaths[i] names the file whose bytes are uploaded. All commands share one connection
        /// opened at the start.
        /// </summary>
        public static void UpdateAndInsertPlans(PlanClass[] plans, string[] filePaths, bool[] exist, bool[] import, long userID)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();

                for (int i = 0; i < plans.Length; i++)
                {
                    if (import[i])
                    {
                        if (exist[i])
                        {
                            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_UpdadeAndInsertTransferPlan))
                            {
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Parameters.Add("@planID", SqlDbType.BigInt).Value = plans[i].ID;
                                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = plans[i].Name;
                                cmd.Parameters.Add("@fileExtension", SqlDbType.NVarChar).Value = plans[i].FileExtension;
                                // Each file is read only when its command is built. No transaction
                                // wraps the calls, so a read or insert failure partway stops the
                                // loop with the earlier plans already stored.
                                cmd.Parameters.Add("@physicalFile", SqlDbType.Image).Value = FileMethods.ReadAllBytes(filePaths[i]);
                                cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = userID;
                                cmd.Connection = dPOfficeConnection;
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // Inserts need the site, folder structure and folder IDs from the plan
                            // because no plan ID exists yet. Updates identify the row by
                            // plans[i].ID alone.
                            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertPlanFromTransfer))
                            {

                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = plans[i].Name;
                                cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = plans[i].SiteID;
                                cmd.Parameters.Add("@fileExtension", SqlDbType.NVarChar).Value = plans[i].FileExtension;
                                cmd.Parameters.Add("@physicalFile", SqlDbType.Image).Value = FileMethods.ReadAllBytes(filePaths[i]);
                                cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = userID;
                                cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = plans[i].FolderSetupID;
                                cmd.Parameters.Add("@folderID", SqlDbType.BigInt).Value = plans[i].FolderID;
                                cmd.Connection = dPOfficeConnection;
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                }
                dPOfficeConnection.Close();
            }
        }


        /// <summary>
        /// Inserts one documentation record per path on a single connection. The stored name keeps
        /// its extension, and the extension is also sent on its own with its leading dot.
        /// "C:\docs\spec.pdf" gives name "spec.pdf" and extension ".pdf"; a path without an
        /// extension sends an empty extension.
        /// </summary>
        public static void CreateDocumentation(string[] filePaths, SiteClass site, UserClass user)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                for (int i = 0; i < filePaths.Length; i++)
                {
                    using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertDocumentationFromTransfer))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@documentationName", SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(filePaths[i]);
                        cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = site.ID;
                        cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = user.ID;
                        cmd.Parameters.Add("@fileExtension", SqlDbType.NVarChar).Value = System.IO.Path.GetExtension(filePaths[i]);
                        cmd.Parameters.Add("@physicalFile", SqlDbType.Image).Value = FileMethods.ReadAllBytes(filePaths[i]);
                        cmd.Connection = dPOfficeConnection;
                        cmd.ExecuteNonQuery();
                    }
                }
                dPOfficeConnection.Close();
            }
        }

        /// <summary>
        /// Loads the plans on a site from one of two procedures. With withFolderStructure, columns
        /// 7 to 9 carry folder placement and size; otherwise column 7 holds only the size. The list
        /// comes back sorted by PlanClass.SortByName.
        /// </summary>
        public static PlanClass[] GetAllPlans(long siteID, bool withFolderStructure)
        {
            SqlDataReader reader;
            ArrayList planClassList = new ArrayList();
            PlanClass planClass;

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                if (withFolderStructure)
                {
                    using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectPlansOnSite, dPOfficeConnection))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        dPOfficeConnection.Open();
                        cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;


                        using (reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // PlanClass is built from columns 3, 0 and 5 in that order. Both
                                // branches map columns 0 to 6 the same way.
                                planClass = new PlanClass(reader.GetInt64(3), reader.GetInt64(0), reader.GetInt64(5));
                                planClass.FileExtension = reader.GetString(4);
                                planClass.Name = reader.GetString(1);
                                planClass.TimeUploaded = new DateTimeDP(reader.GetDateTime(2));
                                planClass.UsernameOfUploader = reader.GetString(6);

                                // A null or missing column 7 marks a plan outside the folder
                                // system, and InFolderSystem, the folder IDs and the size then
                                // keep their defaults. Sizes arrive in bytes and are divided by
                                // 1048576, so 5242880 bytes gives 5.0 and 1572864 gives 1.5.
                                if (reader.FieldCount > 7 && !reader.IsDBNull(7))
                                {
                                    planClass.InFolderSystem = true;
                                    planClass.FolderSetupID = reader.GetInt64(7);
                                    planClass.FolderID = reader.GetInt64(8);
                                    planClass.SizeMegaBytes = ((double)reader.GetInt32(9)) / 1048576;
                                }

                                planClassList.Add(planClass);
                            }
                        }
                    }
                }
                else
                {
                    using (SqlCommand command = new SqlCommand(SQLProcedures.SQL_Procedure_SelectPlansOnSiteRoot, dPOfficeConnection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        dPOfficeConnection.Open();
                        command.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;

                        using (reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                planClass = new PlanClass(reader.GetInt64(3), reader.GetInt64(0), reader.GetInt64(5));
                                planClass.FileExtension = reader.GetString(4);
                                planClass.Name = reader.GetString(1);
                                planClass.TimeUploaded = new DateTimeDP(reader.GetDateTime(2));
                                planClass.UsernameOfUploader = reader.GetString(6);
                                if (reader.FieldCount > 7 && !reader.IsDBNull(7))
                                {
                                    // In the root branch, a size that is present also sets
                                    // InFolderSystem to false explicitly. Without it the property
                                    // keeps its default and the size stays unset.
                                    planClass.InFolderSystem = false;
                                    planClass.SizeMegaBytes = ((double)reader.GetInt32(7)) / 1048576;
                                }
                                planClassList.Add(planClass);
                            }
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
            return PlanClass.SortByName((PlanClass[])planClassList.ToArray(typeof(PlanClass)));
        }

        /// <summary>
        /// Fetches one plan's file using the long image timeout and a sequential reader, so
        /// ReadImageSQL streams the blob instead of the whole row being buffered. rowNumber counts
        /// rows for the progress watcher. If several rows come back the last file wins, and if none
        /// do an empty array is returned.
        /// </summary>
        public static byte[] GetPlanFileByteArray(long planID, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            byte[] file = new byte[0];
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectFilePlanAndCorrectionLog, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                    dPOfficeConnection.Open();
                    cmd.Parameters.Add("@planID", SqlDbType.BigInt).Value = planID;
                    int rowNumber = 0;
                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (reader.Read())
                        {
                            rowNumber++;
                            file = SQLHelperMethods.ReadImageSQL(reader, 0, progressWatcher, rowNumber);
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
            return file;
        }

        /// <summary>
        /// Writes the documentation files into folderPath without overwriting existing files. Each
        /// name that already exists gets a counter added before its extension until a free name is
        /// found, and EnsureInsideFolder checks the final path before writing.
        /// </summary>
        public static void ExportDocumentation(DocumentationClass[] documentations, string folderPath, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            string[] fileNames = new string[0];
            byte[][] fileBytes = GetDocumentationsByteArrayArray(documentations, out fileNames, progressWatcher);

            for (int i = 0; i < documentations.Length; i++)
            {
                // fileNames[i] comes from row i of the batch fetch. The loop below only ever
                // changes the file name, never the folder part.
                string filePath = folderPath + @"\" + fileNames[i];
                int fileNumber = 0;
                // Each pass strips the previous suffix and adds the next one. For "report.pdf"
                // when both it and "report (1).pdf" exist: pass one removes " (0)" (not present),
                // sets fileNumber to 1 and gives "report (1).pdf". Pass two removes " (1)", sets 2
                // and gives "report (2).pdf", which is free.
                while (System.IO.File.Exists(filePath))
                {
                    fileNames[i] = fileNames[i].Replace(" (" + fileNumber.ToString() + ')', string.Empty);
                    fileNumber++;

                    string fileNameWithoutEnd = System.IO.Path.GetFileNameWithoutExtension(fileNames[i]);
                    // A name that is only an extension, such as ".pdf", has an empty stem, so the
                    // counter goes in front instead and ".pdf" becomes "(1).pdf".
                    if (fileNameWithoutEnd.Length == 0)
                    {
                        fileNames[i] = '(' + fileNumber.ToString() + ')' + fileNames[i];
                    }
                    else
                    {
                        fileNames[i] = fileNames[i].Replace(fileNameWithoutEnd, (fileNameWithoutEnd + " (" + fileNumber.ToString() + ')'));
                    }

                    filePath = folderPath + @"\" + fileNames[i];
                }
                FileMethods.WriteAllBytes(EnsureInsideFolder(folderPath + @"\", filePath), fileBytes[i]);
            }
        }

        /// <summary>
        /// Resolves both paths with Path.GetFullPath, which collapses "..", and throws
        /// ArgumentException unless the resolved path starts with the resolved folder, ignoring
        /// case. Callers pass the folder with a trailing backslash, so "C:\Out\" rejects
        /// "C:\Output\a.txt", which a bare "C:\Out" prefix would accept. "C:\Out\..\x.txt" resolves
        /// to "C:\x.txt" and throws. On success the path argument is returned unchanged, not its
        /// resolved form.
        /// </summary>
        private static string EnsureInsideFolder(string folderPath, string path)
        {
            string fullFolderPath = System.IO.Path.GetFullPath(folderPath);
            string fullPath = System.IO.Path.GetFullPath(path);
            if (!fullPath.StartsWith(fullFolderPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Path is outside the export folder.", "path");
            }
            return path;
        }

        /// <summary>
        /// Writes each plan file directly under folderPath, deleting any existing file of that name
        /// first, so unlike ExportDocumentation it replaces files rather than renaming. File names
        /// are taken from the fetched rows in the order GetPlansByteArrayArray filled them.
        /// </summary>
        public static void ExportPlan(PlanClass[] plans, string folderPath, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            string[] fileNames = new string[0];
            byte[][] fileBytes = GetPlansByteArrayArray(plans, out fileNames, progressWatcher);

            for (int i = 0; i < plans.Length; i++)
            {
                string filePath = EnsureInsideFolder(folderPath + @"\", folderPath + @"\" + fileNames[i]);
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                FileMethods.WriteAllBytes(filePath, fileBytes[i]);

            }
        }

        /// <summary>
        /// Fetches the files for all given documentation IDs in one call, sent as a comma-separated
        /// list such as "3,17,42". Both returned arrays are sized by the input count and filled in
        /// the order rows arrive, so entry i pairs with the i-th row and not necessarily with
        /// documentations[i]. The procedure must not return more rows than IDs were sent. Slots
        /// with no row stay null.
        /// </summary>
        public static byte[][] GetDocumentationsByteArrayArray(DocumentationClass[] documentations, out string[] fileNames, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            byte[][] fileBytes = new byte[documentations.Length][];

            fileNames = new string[documentations.Length];
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                StringBuilder documentationIDsStringBuilder = new StringBuilder();
                for (int i = 0; i < documentations.Length; i++)
                {
                    documentationIDsStringBuilder.Append(documentations[i].ID);

                    if (i < documentations.Length - 1)
                    {
                        documentationIDsStringBuilder.Append(',');
                    }
                }
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectDocumentationsFile, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                    cmd.Parameters.Add("@documentationIDs", SqlDbType.NVarChar).Value = documentationIDsStringBuilder.ToString();
                    dPOfficeConnection.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        // i indexes the output slot from 0, while j counts rows from 1 for the
                        // progress watcher. Column 0 is streamed before column 1 is read because
                        // SequentialAccess only allows columns in increasing order.
                        int i = 0;
                        int j = 0;
                        while (reader.Read())
                        {
                            j++;
                            fileBytes[i] = SQLHelperMethods.ReadImageSQL(reader, 0, progressWatcher, j);
                            fileNames[i] = reader.GetString(1);
                            i++;
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
            return fileBytes;
        }

        /// <summary>
        /// Plan version of GetDocumentationsByteArrayArray, with the same sizing and row-order
        /// pairing. The file name joins columns 1 and 2 with no separator, so "plan" and ".pdf"
        /// give "plan.pdf".
        /// </summary>
        public static byte[][] GetPlansByteArrayArray(PlanClass[] plans, out string[] fileNames, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            byte[][] fileBytes = new byte[plans.Length][];

            fileNames = new string[plans.Length];
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                StringBuilder planIDsStringBuilder = new StringBuilder();
                for (int i = 0; i < plans.Length; i++)
                {
                    planIDsStringBuilder.Append(plans[i].ID);

                    if (i < plans.Length - 1)
                    {
                        planIDsStringBuilder.Append(',');
                    }
                }
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectPlansFile, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                    cmd.Parameters.Add("@planIDs", SqlDbType.NVarChar).Value = planIDsStringBuilder.ToString();
                    dPOfficeConnection.Open();
                    int j = 0;
                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        int i = 0;
                        while (reader.Read())
                        {
                            // The blob in column 0 is streamed before columns 1 and 2 are read, as
                            // SequentialAccess requires. Row numbers start at 1 again on every
                            // call.
                            j++;
                            fileBytes[i] = SQLHelperMethods.ReadImageSQL(reader, 0, progressWatcher, j);
                            fileNames[i] = reader.GetString(1) + reader.GetString(2);
                            i++;
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
            return fileBytes;
        }

        /// <summary>
        /// Lists the documentation entries on a site without their file contents.
        /// DocumentationClass is built from columns 0, 3 and 4, and the remaining columns are
        /// copied field by field. Rows keep the order the procedure returns.
        /// </summary>
        public static DocumentationClass[] GetAllDocumentations(long siteID)
        {
            SqlDataReader reader;
            DocumentationClass documentation;
            ArrayList documentationList = new ArrayList();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectDocumentationOnSite, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    dPOfficeConnection.Open();
                    using (reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            documentation = new DocumentationClass(reader.GetInt64(0), reader.GetInt64(3), reader.GetInt64(4));
                            documentation.FileExtension = reader.GetString(5);
                            documentation.Name = reader.GetString(1);
                            documentation.TimeUploaded = new DateTimeDP(reader.GetDateTime(2));
                            documentation.UserNameOfUploader = reader.GetString(6);
                            documentationList.Add(documentation);
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
            return (DocumentationClass[])documentationList.ToArray(typeof(DocumentationClass));
        }



        /// <summary>
        /// Updates every stored setting of an existing site, including code list and north
        /// orientation. When the site no longer uses a folder structure, a second procedure on the
        /// same connection then removes the site's folder structure link.
        /// </summary>
        public static void UpdateSiteWithCode(SiteClass existingSiteClass, CodeListClass codeList)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_UpdateSiteWithCode, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    dPOfficeConnection.Open();
                    cmd.Parameters.Add("@siteID", SqlDbType.NVarChar).Value = existingSiteClass.ID;
                    cmd.Parameters.Add("@siteName", SqlDbType.NVarChar).Value = existingSiteClass.Name;
                    cmd.Parameters.Add("@companyID", SqlDbType.BigInt).Value = existingSiteClass.CompanyID;
                    cmd.Parameters.Add("@siteStatus", SqlDbType.SmallInt).Value = (short)existingSiteClass.SiteStatus;
                    cmd.Parameters.Add("@codeListID", SqlDbType.BigInt).Value = codeList.ID;
                    cmd.Parameters.Add("@howOftenToCheckBenchmarks", SqlDbType.TinyInt).Value = (byte)existingSiteClass.HowOftenToCheckBenchmarks;
                    cmd.Parameters.Add("@howOftenToAutoSyncDocumentaiton", SqlDbType.TinyInt).Value = (byte)existingSiteClass.HowOftenToAutoSyncDocumentation;
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = existingSiteClass.FolderStructureID;
                    cmd.Parameters.Add("@northIsX", SqlDbType.Bit).Value = existingSiteClass.NorthIsX;
                    cmd.Parameters.Add("@documentationFormatToExport", SqlDbType.TinyInt).Value = (byte)existingSiteClass.DocumentationFormatToExport;
                    cmd.ExecuteNonQuery();
                }

                // The delete runs only when UseFolderStructure is false. When it is true, nothing
                // runs beyond the update.
                if (!existingSiteClass.UseFolderStructure)
                {
                    using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_DeleteSiteFolderStructure, dPOfficeConnection))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.Parameters.Add("@siteID", SqlDbType.NVarChar).Value = existingSiteClass.ID;
                        cmd.ExecuteNonQuery();
                    }
                }

                dPOfficeConnection.Close();
            }
        }

        /// <summary>
        /// Reads all benchmarks on a site and, when onlyActive is set, keeps only the active ones.
        /// A null active flag counts as active, so rows without the flag are never filtered out.
        /// </summary>
        public static BenchmarkClass[] GetAllBenchmarks(long siteID, bool onlyActive)
        {
            SqlDataReader reader;

            BenchmarkClass benchmark;
            List<BenchmarkClass> benchmarkList = new List<BenchmarkClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectBenchmarkOnSite, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    dPOfficeConnection.Open();
                    using (reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            benchmark = new BenchmarkClass();
                            benchmark.ID = reader.GetInt64(0);
                            benchmark.SiteID = reader.GetInt64(1);
                            benchmark.Northing = reader.GetDouble(2);
                            benchmark.Easting = reader.GetDouble(3);
                            benchmark.Height = reader.GetDouble(4);
                            benchmark.CreatedByUserID = reader.GetInt64(5);
                            benchmark.Official = reader.GetBoolean(6);
                            benchmark.Name = reader.GetString(7);
                            if (reader.IsDBNull(8))
                                benchmark.Active = true;
                            else
                                benchmark.Active = reader.GetBoolean(8);

                            if (!onlyActive || benchmark.Active)
                            {
                                benchmarkList.Add(benchmark);
                            }
                        }
                    }
                }
                dPOfficeConnection.Close();
            }


            return benchmarkList.ToArray();
        }

        public static void DeleteBenchmark(BenchmarkClass[] benchmarkClass)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_DeleteBenchmark, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@ID", SqlDbType.BigInt).Value = 0;
                    dPOfficeConnection.Open();
                    for (int i = 0; i < benchmarkClass.Length; i++)
                    {
                        cmd.Parameters["@ID"].Value = benchmarkClass[i].ID;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Lists the users with access to a site. UserClass is built from columns 1 and 0 in that
        /// order, column 7 is not read, and column 8 holds the user type as a smallint.
        /// </summary>
        public static UserClass[] GetAllUsersOnSite(long siteID)
        {
            SqlDataReader reader;
            UserClass user;
            List<UserClass> userArrayList = new List<UserClass>();

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectUserAccessOnSite, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    dPOfficeConnection.Open();
                    using (reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            user = new UserClass(reader.GetInt64(1), reader.GetInt64(0));
                            user.Username = reader.GetString(2);
                            user.CompanyName = reader.GetString(5);
                            user.Country = reader.GetString(6);
                            user.FirstName = reader.GetString(3);
                            user.FamilyName = reader.GetString(4);
                            user.UserType = (UserType)reader.GetInt16(8);
                            userArrayList.Add(user);
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
            return userArrayList.ToArray();
        }

        public static void SetUsersForSite(UserClass[] users, long siteID)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertWorksOnSite, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = 0;
                    dPOfficeConnection.Open();
                    for (int i = 0; i < users.Length; i++)
                    {
                        cmd.Parameters["@userID"].Value = users[i].ID;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of SetUsersForSite: removes each listed user's link to the site, one call
        /// per user on a shared command.
        /// </summary>
        public static void DeleteUsersFromSite(UserClass[] users, long siteID)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_DeleteWorksOnSite, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = 0;
                    for (int i = 0; i < users.Length; i++)
                    {
                        cmd.Parameters["@userID"].Value = users[i].ID;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the site's benchmark tests in three stages. It reads the raw tests, loads the
        /// site's benchmarks (active or not) and the company's accuracy definitions, then links
        /// each test to its accuracy and benchmark by ID. A test whose accuracy ID matches nothing
        /// gets a standard accuracy built from WordsDP.StandardMachineControl, so BenchMarkAccuracy
        /// is never null on return.
        /// </summary>
        public static BenchmarkTestClass[] GetAllBenchMarkTest(SiteClass site)
        {

            SqlDataReader reader;
            BenchmarkTestClass benchmarkTest;
            BenchmarkTestClass[] benchmarkTestArray;
            List<BenchmarkTestClass> benchmarkTestList = new List<BenchmarkTestClass>();

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectBenchmarkTest, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = site.ID;
                    dPOfficeConnection.Open();
                    using (reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            benchmarkTest = new BenchmarkTestClass();
                            benchmarkTest.BenchMarkID = reader.GetInt64(0);
                            benchmarkTest.PositionSystemID = reader.GetInt64(1);
                            benchmarkTest.UserID = reader.GetInt64(2);
                            benchmarkTest.OffsetVerticalInMeters = reader.GetDouble(3);
                            benchmarkTest.OffsetHorisontalInMeters = reader.GetDouble(4);

                            benchmarkTest.TimeTaken = new DateTimeDP(reader.GetDateTime(5));

                            benchmarkTest.BenchMarkAccuracyID = reader.GetInt64(6);
                            // Only column 7 is tested for null. When it has a value, column 8 is
                            // read as a string as well, so the two columns must be null together.
                            if (reader.IsDBNull(7))
                            {
                                benchmarkTest.MachineControlBucketName = string.Empty;
                                benchmarkTest.MachineControlMachineName = string.Empty;
                            }
                            else
                            {
                                benchmarkTest.MachineControlMachineName = reader.GetString(7);
                                benchmarkTest.MachineControlBucketName = reader.GetString(8);
                            }

                            // LastUnitID is set only when column 9 has a value; otherwise it keeps
                            // the BenchmarkTestClass default.
                            if (!reader.IsDBNull(9))
                                benchmarkTest.LastUnitID = reader.GetInt64(9);

                            benchmarkTestList.Add(benchmarkTest);
                        }
                    }
                }
                dPOfficeConnection.Close();
            }



            // These lookups run after the first connection is disposed. GetAllBenchmarks opens its
            // own connection, and the DocumentationOperations calls receive only IDs.
            BenchmarkClass[] benchmarkArray = GetAllBenchmarks(site.ID, false);

            BenchmarkAccuracyClass[] benchmarkAccuracyArray = DocumentationOperations.GetBenchmarkAccuracys(site.CompanyID);
            // Each accuracy in the company list is replaced, one call per entry, by the record
            // GetBenchmarkAccuracyFromID returns for the same ID before matching starts.
            for (int i = 0; i < benchmarkAccuracyArray.Length; i++)
            {
                benchmarkAccuracyArray[i] = DocumentationOperations.GetBenchmarkAccuracyFromID(benchmarkAccuracyArray[i].ID);
            }

            benchmarkTestArray = benchmarkTestList.ToArray();

            // Linking uses nested linear searches, so the work grows with tests times accuracies
            // plus tests times benchmarks. The first match wins. A test whose benchmark ID matches
            // nothing keeps Benchmark unset.
            for (int i = 0; i < benchmarkTestArray.Length; i++)
            {
                for (int j = 0; j < benchmarkAccuracyArray.Length; j++)
                {
                    if (benchmarkTestArray[i].BenchMarkAccuracyID == benchmarkAccuracyArray[j].ID)
                    {
                        benchmarkTestArray[i].BenchMarkAccuracy = benchmarkAccuracyArray[j];
                        break;
                    }
                }
                if (benchmarkTestArray[i].BenchMarkAccuracy == null)
                    benchmarkTestArray[i].BenchMarkAccuracy = new BenchmarkAccuracyClass(WordsDP.StandardMachineControl);

                benchmarkTestArray[i].SetAccuaryResult();

                for (int j = 0; j < benchmarkArray.Length; j++)
                {
                    if (benchmarkTestArray[i].BenchMarkID == benchmarkArray[j].ID)
                    {
                        benchmarkTestArray[i].Benchmark = benchmarkArray[j];
                        break;
                    }
                }
            }

            // SetAccuaryResult runs again for every test after the loop, once each test's
            // Benchmark has been linked wherever a match existed.
            foreach (BenchmarkTestClass bTest in benchmarkTestArray)
            {
                bTest.SetAccuaryResult();
            }
            return benchmarkTestArray;
        }

        /// <summary>
        /// Loads a folder structure's header and its folders using the caller's open connection.
        /// The header query fills the name, company and change details; if it returns no row those
        /// fields stay at their defaults, though the ID is still set. The second query adds each
        /// folder as a flat entry whose ParentID points to its parent, so the tree is implied, not
        /// nested.
        /// </summary>
        public static FolderStructureClass GetFolderStructureFromID(long folderStructureID, SqlConnection dPOfficeConnection)
        {
            FolderStructureClass folderStructure = new FolderStructureClass(folderStructureID);
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectFolderStructureFromID, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = folderStructureID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        folderStructure.Name = reader.GetString(0);
                        folderStructure.CompanyID = reader.GetInt64(1);
                        folderStructure.UserIdChanged = reader.GetInt64(2);
                        folderStructure.LastChanged = new DateTimeDP(reader.GetDateTime(3));
                        folderStructure.UserNameChanged = reader.GetString(4);
                    }
                }
            }

            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectFoldersFromFolderStructureID, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = folderStructure.ID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FolderStructureClass.FolderStructure fs = new FolderStructureClass.FolderStructure();
                        fs.ID = reader.GetInt64(0);
                        fs.Name = reader.GetString(1);
                        fs.ParentID = reader.GetInt64(2);
                        folderStructure.Folders.Add(fs);

                    }
                }
            }

            return folderStructure;
        }

        /// <summary>
        /// Lists only the ID and name of each of the company's folder structures on the caller's
        /// open connection. Folders and change details are not loaded here.
        /// </summary>
        public static FolderStructureClass[] GetAllFolderStructures(long companyID, SqlConnection dPOfficeConnection)
        {
            List<FolderStructureClass> folderStructures = new List<FolderStructureClass>();


            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectAllFolderStuructures, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@companyID", SqlDbType.BigInt).Value = companyID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FolderStructureClass folderStructure = new FolderStructureClass(reader.GetInt64(0));
                        folderStructure.Name = reader.GetString(1);
                        folderStructures.Add(folderStructure);

                    }
                }
            }
            return folderStructures.ToArray();
        }


        /// <summary>
        /// Opens its own connection and returns fully loaded folder structures. It fetches the ID
        /// and name list first, then replaces each entry with GetFolderStructureFromID on the same
        /// connection. One connection is enough because every called method disposes its reader
        /// before returning.
        /// </summary>
        public static FolderStructureClass[] GetAllFolderStructures(long companyID)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                FolderStructureClass[] folderStructures = GetAllFolderStructures(companyID, dPOfficeConnection);
                for (int i = 0; i < folderStructures.Length; i++)
                {
                    folderStructures[i] = GetFolderStructureFromID(folderStructures[i].ID, dPOfficeConnection);
                }
                return folderStructures;
            }

        }

        /// <summary>
        /// Creates a folder structure and then its folders. The first procedure returns the new
        /// structure ID through an output parameter, and it is written into folderStructureClass.ID
        /// before any folder is inserted, because every folder row needs it. Folder IDs and parent
        /// IDs are taken from the object as given, not generated by the database.
        /// </summary>
        public static void SaveNewFolderStruct(FolderStructureClass folderStructureClass, long companyID)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();

                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertFolderStructure, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = folderStructureClass.Name;
                    cmd.Parameters.Add("@companyID", SqlDbType.BigInt).Value = companyID;
                    cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = folderStructureClass.UserIdChanged;
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = folderStructureClass.UserIdChanged;
                    cmd.Parameters["@folderStructureID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // Convert.ToInt64 turns the output value into a long. If the procedure left it
                    // null, the value is DBNull and Convert throws InvalidCastException.
                    folderStructureClass.ID = Convert.ToInt64(cmd.Parameters["@folderStructureID"].Value);
                }

                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertFolder, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Parameters are declared once without values and filled for each folder.
                    // @folderStructureID gets the same value on every pass.
                    cmd.Parameters.Add("@folderID", SqlDbType.BigInt);
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt);
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar);
                    cmd.Parameters.Add("@parentID", SqlDbType.BigInt);
                    for (int i = 0; i < folderStructureClass.Folders.Count; i++)
                    {
                        cmd.Parameters["@folderID"].Value = folderStructureClass.Folders[i].ID;
                        cmd.Parameters["@folderStructureID"].Value = folderStructureClass.ID;
                        cmd.Parameters["@name"].Value = folderStructureClass.Folders[i].Name;
                        cmd.Parameters["@parentID"].Value = folderStructureClass.Folders[i].ParentID;
                        cmd.ExecuteNonQuery();
                    }
                }
            }

        }
        /// <summary>
        /// Inserts a single folder into an existing structure with the same procedure
        /// SaveNewFolderStruct uses for each folder, taking the structure ID from
        /// folderStructureClass.
        /// </summary>
        public static void StoreNewFolder(FolderStructureClass folderStructureClass, FolderStructureClass.FolderStructure structure)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertFolder, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = structure.Name;
                    cmd.Parameters.Add("@folderID", SqlDbType.BigInt).Value = structure.ID;
                    cmd.Parameters.Add("@parentID", SqlDbType.BigInt).Value = structure.ParentID;
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = folderStructureClass.ID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Collects the folder and all of its descendants via GetIdsOfSubFolders, then queries site
        /// names once per folder ID on one command. Names are appended as returned and not
        /// deduplicated, so a site using two of the folders appears twice. An empty array means no
        /// site uses any of them.
        /// </summary>
        public static string[] GetSiteNamesWhereFolderOrSubFoldersIsUsed(long folderID, FolderStructureClass folderStructureClass)
        {

            List<long> folderIDs = new List<long>();
            folderIDs.Add(folderID);
            folderStructureClass.GetIdsOfSubFolders(folderID, ref folderIDs);

            List<string> sitesList = new List<string>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectSiteNamesWithFolderID, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    dPOfficeConnection.Open();

                    // This first @folderID value is overwritten before the first execution; only
                    // the parameter declaration matters here.
                    cmd.Parameters.Add("@folderID", SqlDbType.BigInt).Value = folderID;
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = folderStructureClass.ID;

                    for (int i = 0; i < folderIDs.Count; i++)
                    {
                        cmd.Parameters["@folderID"].Value = folderIDs[i];
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                sitesList.Add(reader.GetString(0));
                            }
                        }

                    }
                }
                dPOfficeConnection.Close();
            }
            return sitesList.ToArray();
        }


        /// <summary>
        /// Deletes exactly the folder IDs passed in, one call each, within the given structure.
        /// Subfolders are not looked up here, so callers must include them in folderIDs.
        /// </summary>
        public static void DeleteFolderAndSubFolder(FolderStructureClass folderStructureClass, long[] folderIDs)
        {

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_DeleteFolder, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    dPOfficeConnection.Open();
                    cmd.Parameters.Add("@folderID", SqlDbType.BigInt).Value = 0;
                    cmd.Parameters.Add("@folderStructureID", SqlDbType.BigInt).Value = folderStructureClass.ID;

                    for (int i = 0; i < folderIDs.Length; i++)
                    {
                        cmd.Parameters["@folderID"].Value = folderIDs[i];
                        cmd.ExecuteNonQuery();
                    }
                }
                dPOfficeConnection.Close();
            }
        }

        /// <summary>
        /// Exports a site's plans into a fresh directory named after the site under folderPath,
        /// replacing any earlier export. Each plan goes to the relative path
        /// GetPathWhenExportingFolder gives for its folder. A directory is then created for every
        /// folder, so folders without plans also appear.
        /// </summary>
        public static void ExportWholeFolderStructure(FolderStructureClass folderStructureClass, PlanClass[] planClass, ProgressbarHelper.ProgressWatcher progressWatcher, string folderPath, SiteClass site)
        {
            // The site directory is checked against folderPath plus a trailing backslash, so a
            // site name that resolves outside it, for example one containing "..", throws before
            // anything is deleted. From here on folderPath means the site directory and ends with
            // a backslash, which the concatenations below rely on.
            folderPath = EnsureInsideFolder(folderPath + @"\", folderPath + @"\" + site.Name + @"\");

            // The recursive delete removes the whole earlier export of this site, including files
            // this method did not write.
            if (System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.Delete(folderPath, true);
            }

            string[] fileNames = new string[0];
            byte[][] fileBytes = GetPlansByteArrayArray(planClass, out fileNames, progressWatcher);

            for (int i = 0; i < planClass.Length; i++)
            {
                // The folder part comes from planClass[i].FolderID and the file name from row i of
                // the batch fetch. The combined path must stay inside the site directory or
                // EnsureInsideFolder throws.
                string path = EnsureInsideFolder(folderPath, folderPath + folderStructureClass.GetPathWhenExportingFolder(planClass[i].FolderID) + fileNames[i]);
                FileMethods.WriteAllBytes(path, fileBytes[i]);


            }

            for (int i = 0; i < folderStructureClass.Folders.Count; i++)
            {
                string path = EnsureInsideFolder(folderPath, folderPath + folderStructureClass.GetPathWhenExportingFolder(folderStructureClass.Folders[i].ID));
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

            }
        }

        /// <summary>
        /// Exports a selection. Plans inside chosen folders are placed relative to their top chosen
        /// folder, top-level plans go straight into folderPath, and every chosen folder is
        /// recreated together with all of its subfolders.
        /// </summary>
        public static void ExportFolderAndPlans(PlanClass[] plansToExport, PlanClass[] topLevelPlans, FolderStructureClass.FolderStructure[] folders, FolderStructureClass folderStructureClass, string folderPath, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            // A backslash is added once here, so every path below is folderPath followed by a
            // relative part.
            folderPath += @"\";
            string[] fileNames = new string[0];
            byte[][] fileBytes = GetPlansByteArrayArray(plansToExport, out fileNames, progressWatcher);

            for (int i = 0; i < plansToExport.Length; i++)
            {
                // GetTopFolderID finds which chosen folder contains the plan's folder.
                // GetPathWhenExportingOneFolder builds the path from that top folder downward, so
                // the plan lands relative to the chosen folder rather than to the structure root.
                string path = EnsureInsideFolder(folderPath, folderPath + folderStructureClass.GetPathWhenExportingOneFolder(plansToExport[i].FolderID, folderStructureClass.GetTopFolderID(plansToExport[i].FolderID, folders)) + fileNames[i]);
                FileMethods.WriteAllBytes(path, fileBytes[i]);
            }

            // This second fetch replaces both arrays, so everything from the first batch has to be
            // written before this line.
            fileBytes = GetPlansByteArrayArray(topLevelPlans, out fileNames, progressWatcher);
            for (int i = 0; i < topLevelPlans.Length; i++)
            {
                string path = EnsureInsideFolder(folderPath, folderPath + fileNames[i]);
                FileMethods.WriteAllBytes(path, fileBytes[i]);
            }

            for (int i = 0; i < folders.Length; i++)
            {
                List<long> listOfFolderID = new List<long>();
                listOfFolderID.Add(folders[i].ID);
                folderStructureClass.GetIdsOfSubFolders(folders[i].ID, ref listOfFolderID);

                StringBuilder stb = new StringBuilder();
                // Each folder is created at its own path below the chosen folder.
                for (int j = 0; j < listOfFolderID.Count; j++)
                {
                    stb.Clear();
                    stb.Append(folderPath);
                    stb.Append(folderStructureClass.GetPathWhenExportingOneFolder(listOfFolderID[j], folders[i].ID));
                    // The return value is discarded; the call is there for the exception it throws
                    // when the directory would resolve outside folderPath.
                    EnsureInsideFolder(folderPath, stb.ToString());
                    if (!System.IO.Directory.Exists(stb.ToString()))
                    {
                        System.IO.Directory.CreateDirectory(stb.ToString());
                    }

                }

            }

        }

        /// <summary>
        /// Determines if the site in question have its correcrtur in the northrotated direction X ( = 1, true) or the standard ( = 0, false)
        /// </summary>
        public static bool CountryIndicatesNorthIsX(long companyID)
        {
            // Only a company whose country upper-cases to "DENMARK" gives false; every other
            // country gives true. ToUpper uses the current culture, and a null Country throws
            // NullReferenceException.
            CompanyClass compnay = CompanyOperations.GetCompanyFromID(companyID);
            return compnay.Country.ToUpper() != "DENMARK";
        }


        /// <summary>
        /// Returns one rule per stored row for the site plus a default rule for each site user who
        /// has none, so the result covers every user with access. For example, stored rules for
        /// users 4 and 9 with site users 4, 9 and 12 give three entries; the last is a Never rule
        /// for user 12 with both send flags false.
        /// </summary>
        public static AccuracyReportRules[] GetAccuracyReportRules(long siteID)
        {
            SqlDataReader reader;
            AccuracyReportRules accuracyReport;

            List<AccuracyReportRules> accuracyReportList = new List<AccuracyReportRules>();

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectAccuracyReportRules, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    dPOfficeConnection.Open();
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    using (reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            accuracyReport = new AccuracyReportRules();
                            accuracyReport.SendByZalriViaOffice = reader.GetBoolean(0);
                            accuracyReport.SendByEmail = reader.GetBoolean(1);
                            accuracyReport.SiteID = siteID;
                            accuracyReport.UserIDToReceive = reader.GetInt64(2);
                            accuracyReport.UserName = reader.GetString(3);
                            // The tinyint is widened to int before the enum cast. WarnIfFailed is
                            // set only when column 5 has a value and otherwise keeps its default.
                            accuracyReport.WhenToSendReport = (AccuracyReportRules.WhenToSendReportEnum)Convert.ToInt32(reader.GetByte(4));
                            if (!reader.IsDBNull(5))
                                accuracyReport.WarnIfFailed = reader.GetBoolean(5);
                            accuracyReportList.Add(accuracyReport);
                        }
                    }
                }
                dPOfficeConnection.Close();
            }


            // GetAllUsersOnSite opens its own connection, after the first one has been disposed.
            // Users are matched to rules by ID with a linear scan that stops at the first rule
            // found.
            UserClass[] usersOnSite = GetAllUsersOnSite(siteID);
            for (int i = 0; i < usersOnSite.Length; i++)
            {
                bool exists = false;
                for (int j = 0; j < accuracyReportList.Count; j++)
                {
                    if (accuracyReportList[j].UserIDToReceive == usersOnSite[i].ID)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    accuracyReport = new AccuracyReportRules();
                    accuracyReport.SiteID = siteID;
                    accuracyReport.UserIDToReceive = usersOnSite[i].ID;
                    accuracyReport.UserName = usersOnSite[i].Username;
                    accuracyReport.WhenToSendReport = AccuracyReportRules.WhenToSendReportEnum.Never;
                    accuracyReport.SendByEmail = false;
                    accuracyReport.SendByZalriViaOffice = false;
                    accuracyReportList.Add(accuracyReport);
                }
            }

            return accuracyReportList.ToArray();
        }

        /// <summary>
        /// Replaces all of a site's rules. One procedure first removes the site's existing rules,
        /// then each given rule is inserted on the same connection. Since the delete runs first and
        /// no transaction is used, a failed insert leaves only the rules inserted before it. An
        /// empty array simply clears the site's rules.
        /// </summary>
        public static void SaveAccuracyReportRules(long siteID, AccuracyReportRules[] accuracyReportRules)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_DeleteAccuracyReportRule, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    cmd.ExecuteNonQuery();
                }

                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertAccuracyReportRules, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                    // These initial values only fix the parameter types. Each is overwritten for
                    // every rule, with WhenToSendReport cast to byte for the TinyInt.
                    cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = 0;
                    cmd.Parameters.Add("@sendByEmail", SqlDbType.Bit).Value = 0;
                    cmd.Parameters.Add("@sendByZalriViaOffice", SqlDbType.Bit).Value = 0;
                    cmd.Parameters.Add("@whenToSendReport", SqlDbType.TinyInt).Value = 0;
                    cmd.Parameters.Add("@warnIfFailed", SqlDbType.Bit).Value = false;

                    for (int i = 0; i < accuracyReportRules.Length; i++)
                    {
                        cmd.Parameters["@siteID"].Value = siteID;
                        cmd.Parameters["@userID"].Value = accuracyReportRules[i].UserIDToReceive;
                        cmd.Parameters["@sendByEmail"].Value = accuracyReportRules[i].SendByEmail;
                        cmd.Parameters["@sendByZalriViaOffice"].Value = accuracyReportRules[i].SendByZalriViaOffice;
                        cmd.Parameters["@whenToSendReport"].Value = (byte)accuracyReportRules[i].WhenToSendReport;
                        cmd.Parameters["@warnIfFailed"].Value = accuracyReportRules[i].WarnIfFailed;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        public static void InsertBenchMarkAccuracyTest(BenchmarkTestClass benchMarkTest, SqlConnection dPOfficeConnection)
        {
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertBenchmarkTest, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@benchmarkID", System.Data.SqlDbType.BigInt).Value = benchMarkTest.BenchMarkID;
                cmd.Parameters.Add("@locationSystemID", SqlDbType.BigInt).Value = benchMarkTest.PositionSystemID;
                cmd.Parameters.Add("@userID", SqlDbType.BigInt).Value = benchMarkTest.UserID;
                cmd.Parameters.Add("@offsetVerticalInMeters", SqlDbType.Float).Value = benchMarkTest.OffsetVerticalInMeters;
                cmd.Parameters.Add("@offsetHorizontalInMeters", SqlDbType.Float).Value = benchMarkTest.OffsetHorisontalInMeters;
                cmd.Parameters.Add("@machineControlMachineName", System.Data.SqlDbType.NVarChar).Value = benchMarkTest.MachineControlMachineName;
                cmd.Parameters.Add("@machineControlBucketName", System.Data.SqlDbType.NVarChar).Value = benchMarkTest.MachineControlBucketName;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the folder ID of a plan on the caller's open connection, or 0 when the procedure
        /// returns no row. With several rows the last one wins.
        /// </summary>
        public static long GetFolderID(long planID, SqlConnection dPOfficeConnection)
        {
            long folderID = 0;
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectFolderIDFromPlanID, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@planID", System.Data.SqlDbType.BigInt).Value = planID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        folderID = reader.GetInt64(0);
                    }
                }
            }
            return folderID;
        }

        /// <summary>
        /// Uses the param for total number of benchmarks for this site
        /// </summary>
        public static SiteClass GetSiteWithNumberOfBenchmarks(long siteID, ref int numberOfBenchmarksDPOffice, SqlConnection dPOfficeConnection)
        {
            // Starts from an empty SiteClass, which is returned with only the later folder data if
            // the site query finds no row. Here column 3 is the creation time and column 4 the
            // last change, the reverse of the site list queries above.
            SiteClass site = new SiteClass();
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectSite, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@siteID", System.Data.SqlDbType.BigInt).Value = siteID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        site = new SiteClass(reader.GetInt64(1), reader.GetInt64(0));
                        site.Name = reader.GetString(2);
                        site.TimeCreated = new DateTimeDP(reader.GetDateTime(3));
                        site.LastChanged = new DateTimeDP(reader.GetDateTime(4));
                        site.SiteStatus = (SiteStatus)reader.GetInt16(5);
                        // Column 5 is the status here, so the optional columns start at 6. Column
                        // 7 is used only when present and non-null; otherwise NorthIsX keeps the
                        // SiteClass default, whereas the list queries set true for a null value.
                        if (reader.FieldCount > 6)
                        {
                            if (reader.IsDBNull(6))
                                site.HowOftenToCheckBenchmarks = SiteClass.HowOftenToCheckBenchmarksEnum.Never;
                            else
                                site.HowOftenToCheckBenchmarks = (SiteClass.HowOftenToCheckBenchmarksEnum)reader.GetByte(6);

                            if (reader.FieldCount > 7 && !reader.IsDBNull(7))
                                site.NorthIsX = reader.GetBoolean(7);
                        }

                        if (reader.FieldCount > 8)
                        {
                            if (reader.IsDBNull(8))
                                site.HowOftenToAutoSyncDocumentation = SiteClass.HowOftenToAutoSyncDocumentationEnum.Never;
                            else
                                site.HowOftenToAutoSyncDocumentation = (SiteClass.HowOftenToAutoSyncDocumentationEnum)reader.GetByte(8);
                        }

                        if (reader.FieldCount > 9)
                        {
                            if (reader.IsDBNull(9))
                                site.DocumentationFormatToExport = SiteClass.DocumentationFormatToExportEnum.EPQ45Encoder;
                            else
                            {
                                if (reader.GetByte(9) == 0)
                                    site.DocumentationFormatToExport = SiteClass.DocumentationFormatToExportEnum.EPQ45Encoder;
                                else
                                    site.DocumentationFormatToExport = (SiteClass.DocumentationFormatToExportEnum)reader.GetByte(9);
                            }
                        }

                    }
                }
            }


            // A folder structure row, if one exists, sets the ID and marks UseFolderStructure
            // true. Without a row, both keep their defaults.
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectSiteFolderStructureID, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@siteID", System.Data.SqlDbType.BigInt).Value = siteID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        site.FolderStructureID = reader.GetInt64(0);
                        site.UseFolderStructure = true;
                    }
                }
            }

            // The count goes into the ref parameter, which keeps the value the caller passed if no
            // row comes back. All three queries run one after another on the caller's open
            // connection.
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectNumberofBenchmarks, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@siteID", System.Data.SqlDbType.BigInt).Value = siteID;
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        numberOfBenchmarksDPOffice = reader.GetInt32(0);
                    }
                }
            }

            return site;
        }

        /// <summary>
        /// Returns a benchmark of the site from the procedure on the caller's connection. If there
        /// is none, a new empty BenchmarkClass is returned rather than null; with several rows the
        /// last is kept.
        /// </summary>
        public static BenchmarkClass GetOneBenchmark(long siteID, SqlConnection dPOfficeConnection)
        {
            BenchmarkClass benchmark = new BenchmarkClass();
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectOneBenchmarkOnsite, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@siteID", System.Data.SqlDbType.BigInt).Value = siteID;

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        benchmark = new BenchmarkClass();
                        benchmark.ID = reader.GetInt64(0);
                        benchmark.SiteID = reader.GetInt64(1);
                        benchmark.Northing = reader.GetDouble(2);
                        benchmark.Easting = reader.GetDouble(3);
                        benchmark.Height = reader.GetDouble(4);
                        benchmark.CreatedByUserID = reader.GetInt64(5);
                        benchmark.Official = reader.GetBoolean(6);
                        benchmark.Name = reader.GetString(7);
                        if (reader.IsDBNull(8))
                            benchmark.Active = true;
                        else
                            benchmark.Active = reader.GetBoolean(8);
                    }
                }
            }
            return benchmark;
        }

        /// <summary>
        /// Loads the site's measuring devices on the caller's open connection, filling defaults for
        /// missing values, and then attaches a benchmark accuracy to each. The accuracy lookups run
        /// only after the reader is disposed, because they use the same connection and it cannot
        /// host a second open reader.
        /// </summary>
        public static PositionSystemClass[] GetAllPositionSystemsOnSite(SiteClass site, string standardNameBenchmarkAccuracy, SqlConnection dPOfficeConnection)
        {
            SqlDataReader reader;
            PositionSystemClass navigationSystem;
            List<PositionSystemClass> navigationSystemList = new List<PositionSystemClass>();

            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectMeasuringDevices, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@siteID", System.Data.SqlDbType.BigInt).Value = site.ID;
                using (reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        navigationSystem = new PositionSystemClass();
                        navigationSystem.ID = reader.GetInt64(0);
                        navigationSystem.CurrentDeviceOnUnitName = reader.GetString(1);
                        navigationSystem.LastUnitID = reader.GetInt64(2);
                        navigationSystem.LastUserID = reader.GetInt64(3);
                        navigationSystem.CurrentSiteID = site.ID;
                        navigationSystem.TypeOfPositionSystem = (PositionSystemClass.TypeOfPositionSystemEnum)reader.GetInt16(4);

                        // A device with no last communication time gets the default DateTime
                        // value. Missing documentation change and sync times fall back to the
                        // site's creation time.
                        if (!reader.IsDBNull(5))
                            navigationSystem.LastCommunicated = new DateTimeDP(reader.GetDateTime(5));
                        else
                            navigationSystem.LastCommunicated = new DateTimeDP(new DateTime());

                        if (!reader.IsDBNull(6))
                            navigationSystem.LastDocumentationChanged = new DateTimeDP(reader.GetDateTime(6));
                        else
                            navigationSystem.LastDocumentationChanged = site.TimeCreated;


                        if (!reader.IsDBNull(7))
                            navigationSystem.LastSyncedDocumentation = new DateTimeDP(reader.GetDateTime(7));
                        else
                            navigationSystem.LastSyncedDocumentation = site.TimeCreated;

                        // Only column 8 is tested. When it is non-null, columns 9 and 10 are read
                        // too, so the three GNSS values must be present together; without them the
                        // coordinates keep their defaults.
                        if (!reader.IsDBNull(8))
                        {
                            navigationSystem.LongitudeGNSS = reader.GetDouble(8);
                            navigationSystem.LatitudeGNSS = reader.GetDouble(9);
                            navigationSystem.EllipsoidalHeightGNSS = reader.GetDouble(10);
                        }

                        // new Version throws if column 11 is not a valid version string such as
                        // "2.4.1", which stops the whole read.
                        navigationSystem.SoftwareVersion = new Version(reader.GetString(11));
                        navigationSystem.GnssType = (PositionSystemClass.GNSSTypeEnum)reader.GetByte(12);

                        if (!reader.IsDBNull(13))
                            navigationSystem.FixType = (PositionSystemClass.FixTypeEnum)reader.GetByte(13);

                        navigationSystem.MovedSinceRestart = reader.GetByte(14);
                        navigationSystem.MovedThisDate = reader.GetByte(15);
                        navigationSystem.MovedLastSyncPeriod = reader.GetByte(16);
                        navigationSystem.MovedToday = reader.GetInt32(17);

                        // LastUserName is empty both when column 18 is null and when LastUserID is
                        // 0, so a name is kept only for a nonzero user ID.
                        if (!reader.IsDBNull(18))
                        {
                            if (navigationSystem.LastUserID != 0)
                                navigationSystem.LastUserName = reader.GetString(18);
                            else
                                navigationSystem.LastUserName = string.Empty;
                        }
                        else
                        {
                            navigationSystem.LastUserName = string.Empty;
                        }

                        navigationSystemList.Add(navigationSystem);
                    }
                }
            }

            for (int i = 0; i < navigationSystemList.Count; i++)
            {
                navigationSystemList[i].BenchmarkAccuracy = DocumentationOperations.GetBenchmarkAccuracyFromMachineIDNameAndSiteID(navigationSystemList[i].CurrentDeviceOnUnitName, site, navigationSystemList[i].ID, standardNameBenchmarkAccuracy, dPOfficeConnection);
            }

            return navigationSystemList.ToArray();
        }

        /// <summary>
        /// Links a measuring device to a site together with the unit name it reports, on the
        /// caller's open connection.
        /// </summary>
        public static void InsertLinkSiteMeasuringDevice(long siteID, long measuringDeviceID, string machineName, SqlConnection dPOfficeConnection)
        {

            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertMeasuringDeviceIDInDataBase, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@siteID", SqlDbType.BigInt).Value = siteID;
                cmd.Parameters.Add("@measuringDeviceID", SqlDbType.BigInt).Value = measuringDeviceID;
                cmd.Parameters.Add("@currentUnitName", SqlDbType.NVarChar).Value = machineName;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sends the device's ID as an InputOutput parameter and returns whatever value the
        /// procedure leaves in it as the device ID. The (long) cast needs a non-null bigint; a
        /// DBNull value throws InvalidCastException.
        /// </summary>
        public static long InsertOrUpdateMeasuringDevice(PositionSystemClass navClass, SqlConnection dPOfficeConnection)
        {
            long id;

            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertOrUpdateMeasuringDevice, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@measuringDeviceID", SqlDbType.BigInt).Value = navClass.ID;
                cmd.Parameters["@measuringDeviceID"].Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters.Add("@currentUnitName", SqlDbType.NVarChar).Value = navClass.CurrentDeviceOnUnitName;
                cmd.Parameters.Add("@currentUnitID", SqlDbType.BigInt).Value = navClass.LastUnitID;
                cmd.Parameters.Add("@lastUserID", SqlDbType.BigInt).Value = navClass.LastUserID;
                cmd.Parameters.Add("@typeOfPositionSystem", SqlDbType.SmallInt).Value = Convert.ToInt16(navClass.TypeOfPositionSystem);
                cmd.Parameters.Add("@softwareSetup", SqlDbType.NVarChar).Value = navClass.SoftwareVersion.ToString();
                cmd.Parameters.Add("@gnssType", SqlDbType.TinyInt).Value = Convert.ToByte(navClass.GnssType);
                cmd.ExecuteNonQuery();

                id = (long)cmd.Parameters["@measuringDeviceID"].Value;
            }

            return id;
        }

        public static void UpdateMeasuringDeviceGNSSPosition(PositionSystemClass navClass, bool newDay, SqlConnection dPOfficeConnection)
        {

            // MovedThisDate is recomputed from the day's added moves and written back to navClass
            // before the upsert, so the caller's object changes even if the command then fails.
            navClass.MovedThisDate = navClass.GetMovedToday(navClass.NumberOfMovedAddedToday, navClass.MovedThisDate);
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_UpsertGNSSMeasuringDevice, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@measuringDeviceID", SqlDbType.BigInt).Value = navClass.ID;
                cmd.Parameters.Add("@longitude", SqlDbType.Float).Value = navClass.LongitudeGNSS;
                cmd.Parameters.Add("@latitude", SqlDbType.Float).Value = navClass.LatitudeGNSS;
                cmd.Parameters.Add("@ellipsoidalHeight", SqlDbType.Float).Value = navClass.EllipsoidalHeightGNSS;
                cmd.Parameters.Add("@fixType", SqlDbType.TinyInt).Value = navClass.FixType;
                cmd.Parameters.Add("@movedSinceRestart", SqlDbType.TinyInt).Value = navClass.GetMovedSinceRestart();
                cmd.Parameters.Add("@movedThisDate", SqlDbType.TinyInt).Value = navClass.MovedThisDate;
                cmd.Parameters.Add("@movedLastSyncPeriod", SqlDbType.TinyInt).Value = navClass.GetMovedlastSyncPeriod();
                // @movedToday is the number of entries in MovedMinuteByMinuteSinceRestart sent as
                // TinyInt, so the count must stay within 0 to 255. newDay is passed through
                // unchanged for the procedure.
                cmd.Parameters.Add("@movedToday", SqlDbType.TinyInt).Value = navClass.MovedMinuteByMinuteSinceRestart.Count;
                cmd.Parameters.Add("@newDay", SqlDbType.Bit).Value = newDay;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Marks the device's documentation as synced on the caller's open connection; only the
        /// device ID is sent.
        /// </summary>
        public static void SetPositionSystemDocumentationSynced(PositionSystemClass positionSystemClass, SqlConnection dPOfficeConnection)
        {
            using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_UpdateMeasuringDeviceDocumentationSynced, dPOfficeConnection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@measuringDeviceID", SqlDbType.BigInt).Value = positionSystemClass.ID;
                cmd.ExecuteNonQuery();
            }
        }

        public static void SetPositionSystemlastTimePointStored(PositionSystemClass positionSystemClass, SqlConnection dPOfficeConnection)
        {
        }

        /// <summary>
        /// Stores an uploaded SBF file with its rover serial and version. Only the file-name part
        /// of fileName is kept, so "C:\logs\run1.sbf" is stored as "run1.sbf". The bytes come from
        /// the caller and are not read here.
        /// </summary>
        public static void UpLoadSBF(long userID, long machineID, string fileName, byte[] physicalFile, string VersionNumber, string serialNumberRover)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertSBF, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@fileName", System.Data.SqlDbType.NVarChar).Value = System.IO.Path.GetFileName(fileName);
                    cmd.Parameters.Add("@VersionNumber", System.Data.SqlDbType.NVarChar).Value = VersionNumber;
                    cmd.Parameters.Add("@serialNumberRover", System.Data.SqlDbType.NVarChar).Value = serialNumberRover;
                    cmd.Parameters.Add("@machineID", System.Data.SqlDbType.BigInt).Value = machineID;
                    cmd.Parameters.Add("@userID", System.Data.SqlDbType.BigInt).Value = userID;
                    cmd.Parameters.Add("@physicalFile", System.Data.SqlDbType.Image).Value = physicalFile;
                    cmd.ExecuteNonQuery();
                }
                dPOfficeConnection.Close();
            }
        }


        /// <summary>
        /// Lists a machine's correction logs as timestamps only, without file contents, and stamps
        /// every entry with one company looked up from the machine serial. If the company query
        /// returns no row, companyID keeps its preset value and companyName stays empty for every
        /// entry.
        /// </summary>
        public static CorrectionLogClass[] GetCorrectionLogs(long machineID)
        {
            List<CorrectionLogClass> listOfCorrectionLogs = new List<CorrectionLogClass>();
            SqlDataReader reader;
            int i;

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectCorrectionLogsTime, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@machineID", SqlDbType.BigInt).Value = machineID;


                    using (SqlDataReader timeReader = cmd.ExecuteReader())
                    {
                        while (timeReader.Read())
                        {
                            CorrectionLogClass correctionLog = new CorrectionLogClass();
                            correctionLog.CoordinatorSerial = machineID;
                            correctionLog.TimeTaken = new DateTimeDP(timeReader.GetDateTime(0));
                            listOfCorrectionLogs.Add(correctionLog);
                        }
                    }
                }
                // The company lookup runs once for the whole list, because every log shares the
                // same machine ID, and it reuses the connection after the time reader is disposed.
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectCompanyFromMachineName, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@machineSerialNumber", SqlDbType.BigInt).Value = machineID;
                    {
                        long companyID = 2;
                        string companyName = string.Empty;
                        using (reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                companyID = reader.GetInt64(0);
                                companyName = reader.GetString(1);
                            }
                        }
                        for (i = 0; i < listOfCorrectionLogs.Count; i++)
                        {
                            listOfCorrectionLogs[i].CompanyID = companyID;
                            listOfCorrectionLogs[i].CompanyName = companyName;
                        }
                    }
                }
                dPOfficeConnection.Close();
            }

            return listOfCorrectionLogs.ToArray();
        }


        /// <summary>
        /// Downloads one log's file and writes it as the coordinator serial plus ".dplf" in
        /// directoryName, so serial 4711 gives "4711.dplf". The name does not include TimeTaken, so
        /// different logs from one coordinator map to the same path.
        /// </summary>
        public static void ExportCorrectionLog(string directoryName, CorrectionLogClass correctionLogToExport, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            byte[] physicalFile = GetCorrectionLog(correctionLogToExport, progressWatcher);

            string fileName = directoryName + @"\" + correctionLogToExport.CoordinatorSerial + ".dplf";
            FileMethods.WriteAllBytes(fileName, physicalFile);
        }

        /// <summary>
        /// Loads every correction log the company can see, reading each full file through GetValue,
        /// so all blobs are held in memory at once. It then looks up each log's owning company on
        /// the same connection with one query per log. Logs with no matching company keep the
        /// preset ID and an empty name.
        /// </summary>
        public static CorrectionLogClass[] GetAllCorrectionLogsWhereCompanyHaveAccessRights(long companyID)
        {
            List<CorrectionLogClass> correctionLogList = new List<CorrectionLogClass>();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dPOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectCorrectionLogsWithCompanyAccess, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@companyID", SqlDbType.BigInt).Value = companyID;

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            CorrectionLogClass correctionLog = new CorrectionLogClass();
                            correctionLog.CoordinatorSerial = reader.GetInt64(0);
                            correctionLog.PhysicalFile = (byte[])reader.GetValue(1);
                            correctionLog.TimeTaken = new DateTimeDP(reader.GetDateTime(2));
                            correctionLogList.Add(correctionLog);
                        }
                    }
                }
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectCompanyFromMachineName, dPOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@machineSerialNumber", SqlDbType.BigInt);
                    for (int i = 0; i < correctionLogList.Count; i++)
                    {
                        cmd.Parameters["@machineSerialNumber"].Value = correctionLogList[i].CoordinatorSerial;
                        long logCompanyID = 2;
                        string companyName = string.Empty;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                logCompanyID = reader.GetInt64(0);
                                companyName = reader.GetString(1);
                            }
                        }
                        correctionLogList[i].CompanyID = logCompanyID;
                        correctionLogList[i].CompanyName = companyName;
                    }
                }

                dPOfficeConnection.Close();
            }

            return correctionLogList.ToArray();
        }


        /// <summary>
        /// Downloads the file of the log identified by its coordinator serial and UTC time. The
        /// list is seeded with an empty array, so a missing row returns an empty array instead of
        /// throwing. Each row read replaces the previous entry, so the last row wins, and progress
        /// is always reported as row 1.
        /// </summary>
        public static byte[] GetCorrectionLog(CorrectionLogClass correctionLog, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            List<byte[]> correctionLogFile = new List<byte[]>();
            correctionLogFile.Add(new byte[0]);
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectFileCorrectionLog, dPOfficeConnection))
                {
                    cmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@machineID", SqlDbType.BigInt).Value = correctionLog.CoordinatorSerial;
                    cmd.Parameters.Add("@timeLogTaken", System.Data.SqlDbType.DateTime).Value = correctionLog.TimeTaken.UtcDateTime;

                    dPOfficeConnection.Open();

                    using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    {
                        while (reader.Read())
                        {
                            correctionLogFile.Clear();
                            correctionLogFile.Add(SQLHelperMethods.ReadImageSQL(reader, 0, progressWatcher, 1));
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
            return correctionLogFile.ToArray()[0];
        }

        public static long InsertDebugLogsHarvester(long coordinatorID, string toLog)
        {
            long ID = 0;
            using (SqlConnection dpOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                dpOfficeConnection.Open();
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_InsertDebugLogsCoordinator, dpOfficeConnection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@coordinatorID", SqlDbType.BigInt).Value = coordinatorID;
                    cmd.Parameters.Add("@toLog", SqlDbType.NVarChar).Value = toLog;
                    cmd.Parameters.Add("@ID", SqlDbType.BigInt);
                    cmd.Parameters["@ID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    ID = (long)cmd.Parameters["@ID"].Value;
                }
                dpOfficeConnection.Close();
            }
            return ID;
        }

        /// <summary>
        /// Replaces planClass.Comment with a fresh MessageClass before querying, so a plan with no
        /// stored comment ends up with an empty message rather than its previous one. With several
        /// rows, the last subject and body win.
        /// </summary>
        public static void GetCommentsToPlanFile(ref PlanClass planClass)
        {
            planClass.Comment = new MessageClass();
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SelectCommentToFile, dPOfficeConnection))
                {
                    cmd.CommandTimeout = SQLHelperMethods.CommandTimeOutReadingImage;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@planID", SqlDbType.BigInt).Value = planClass.ID;
                    dPOfficeConnection.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            planClass.Comment.Subject = reader.GetString(0);
                            planClass.Comment.Body = reader.GetString(1);
                        }
                    }
                }
                dPOfficeConnection.Close();
            }
        }

        /// <summary>
        /// Saves a subject and body for the plan in one procedure call. Whether that inserts a new
        /// comment or replaces an existing one is decided inside the procedure.
        /// </summary>
        public static void StoreCommentsToPlanClass(long planID, string subject, string body)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand cmd = new SqlCommand(SQLProcedures.SQL_Procedure_SetCommentToFile, dPOfficeConnection))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@planID", SqlDbType.BigInt).Value = planID;
                    cmd.Parameters.Add("@subject", SqlDbType.NVarChar).Value = subject;
                    cmd.Parameters.Add("@body", SqlDbType.NVarChar).Value = body;
                    dPOfficeConnection.Open();
                    cmd.ExecuteNonQuery();
                }
                dPOfficeConnection.Close();
            }
        }
    }
}
