/*
 * Moves machine-control update files between the office database and disk, running one named
 * stored procedure per method. Most methods open their own connection from the shared connection
 * string, but the insert and update methods run on a connection the caller opens and owns, so
 * several can share one connection. Exports read a name column and an image column row by row and
 * write each image under a path prefix that GetPathInsideFolder checks. Inserts and updates read a
 * local file fully into memory and send it as an image parameter. Version lookups start from 0.0
 * and return it when the procedure yields no rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using ZalriVia.DatabaseOperationsZalriViaCloud;
using ZalriViaIOMethods;
using ZalriViaStringMethods;
using ZalriViaTimeAndPlace.TimeDP;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    public static class SoftwareUpdateOperationsZalriViaMachines
    {
        #region Export machine control
        /// <summary>
        /// Reads every row as a name and an image and holds them all in memory, and only after the
        /// connection is closed writes each image to path + name. path is a prefix, not necessarily
        /// a folder, so a trailing separator decides whether names land inside it or are joined to
        /// its last segment.
        /// </summary>
        public static void ExportMachineControlUpdate(string path, ZalriViaIOMethods.ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            SqlDataReader dataReader;
            int i;

            ArrayList listOfNames = new ArrayList();
            ArrayList listOfBytes = new ArrayList();

            SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (connection)
            {
                connection.Open();

                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetMachineControlUpdate, connection);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // SequentialAccess streams the large column, so within each row column 0 must
                    // be read before column 1; swapping the two reads would fail.
                    dataReader = command.ExecuteReader(CommandBehavior.SequentialAccess);
                    int counter = 0;
                    using (dataReader)
                    {
                        while (dataReader.Read())
                        {
                            // counter is the 1-based row number handed to ReadImageSQL together
                            // with the progress watcher.
                            counter++;
                            listOfNames.Add(dataReader.GetString(0));
                            listOfBytes.Add(dataReader.ReadImageSQL(1, progressWatcher, counter));
                        }
                    }
                }
            }

            string[] names;
            names = (string[])listOfNames.ToArray(typeof(string));
            byte[][] allImages;
            allImages = (byte[][])listOfBytes.ToArray(typeof(byte[]));

            // names[i] pairs with allImages[i] because both lists grew together, one entry per
            // row, in the read loop.
            for (i = 0; i < names.Length; i++)
            {
                FileMethods.WriteAllBytes(GetPathInsideFolder(path, names[i]), allImages[i]);
            }
        }

        private static string GetPathInsideFolder(string folderPrefix, string fileName)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(folderPrefix + "_"));
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            string target = folderPrefix + fileName;
            // Example: prefix "C:\out\" with name "..\x.dll" resolves to "C:\x.dll", which does
            // not start with "C:\out\", so the name is rejected; letter case is ignored in this
            // comparison.
            if (!Path.GetFullPath(target).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("The file name " + fileName + " points outside the folder " + folder + ".");
            }
            return target;
        }
        #endregion

        #region Delete file from software update (machine control)
        /// <summary>
        /// Matches the row by both Name and LocalPathWithFileName, and opens its own connection
        /// just before executing, disposing it on exit.
        /// </summary>
        public static void DeleteFileFromSoftwareUpdateMachineControl(FileStruct file)
        {
            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureDeleteFileFromSoftwareUpdateMachineControl);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@name", SqlDbType.NVarChar).Value = file.Name;
                    command.Parameters.Add("@path", SqlDbType.NVarChar).Value = file.LocalPathWithFileName;
                    command.Connection = DPOfficeConnection;
                    DPOfficeConnection.Open();
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Insert software update Machine Control file
        public static void InsertSoftwareUpdateMachineControlFiles(FileStruct file, SqlConnection dPOfficeConnection)
        {
            SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureInsertSoftwareUpdateMachineControlFile);
            using (command)
            {
                command.Parameters.Add("@name", SqlDbType.NVarChar).Value = file.Name;
                command.Parameters.Add("@path", SqlDbType.NVarChar).Value = file.LocalPathWithFileName;
                command.Parameters.Add("@mainFile", SqlDbType.NVarChar).Value = file.MainFile;
                // Versions travel as their dotted ToString text, which the Get methods parse back
                // with new Version.
                command.Parameters.Add("@versionNumber", SqlDbType.NVarChar).Value = file.VersionNumber.ToString();
                command.Parameters.Add("@bytes", SqlDbType.Image).Value = FileMethods.ReadAllBytes(file.FullPath);
                command.Parameters.Add("@versionNumberMainFile", SqlDbType.NVarChar).Value = file.VersionNumberMainFile.ToString();
                command.Connection = dPOfficeConnection;
                command.CommandType = CommandType.StoredProcedure;
                command.ExecuteNonQuery();
            }
        }
        #endregion

        #region Update software update ZalriVia Machine Control files
        public static void UpdateSoftwareUpdateZalriViaMachineControlFiles(FileStruct files, bool updateVersionNumber, SqlConnection dPOfficeConnection)
        {
            SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureUpdateSoftwareUpdateZalriViaMachineControlFiles);
            using (command)
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@updateVersionNumber", SqlDbType.Bit).Value = updateVersionNumber;
                command.Parameters.Add("@versionNumberMainFile", SqlDbType.NVarChar).Value = files.VersionNumberMainFile.ToString();
                command.Parameters.Add("@mainFile", SqlDbType.NVarChar).Value = files.MainFile;
                command.Parameters.Add("@name", SqlDbType.NVarChar).Value = files.Name;
                command.Parameters.Add("@path", SqlDbType.NVarChar).Value = files.LocalPathWithFileName;
                command.Parameters.Add("@versionNumber", SqlDbType.NVarChar).Value = files.VersionNumber.ToString();
                command.Parameters.Add("@bytes", SqlDbType.Image).Value = FileMethods.ReadAllBytes(files.FullPath);

                command.Connection = dPOfficeConnection;

                command.ExecuteNonQuery();
            }
        }
        #endregion

        #region Get all ZalriVia Machine Control files
        /// <summary>
        /// Replaces the caller's array with one FileStruct per returned row, reading columns 0 to 5
        /// as name, path, version, upload time, main-file flag and main-file version. A null column
        /// or a malformed version string makes GetString or the Version constructor throw, and in
        /// that case nothing is assigned to files.
        /// </summary>
        public static void GetAllSoftwareUpdateZalriViaMachineControlFiles(ref FileStruct[] files)
        {
            ArrayList fileList=new ArrayList();

            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                DPOfficeConnection.Open();

                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetAllSoftwareUpdateZalriViaMachineControlFiles, DPOfficeConnection);

                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            FileStruct file=new FileStruct();
                            
                            file.Name=reader.GetString(0);
                            file.LocalPathWithFileName=reader.GetString(1);

                            file.VersionNumber = new Version(reader.GetString(2));
                            file.TimeUploaded = new DateTimeDP(reader.GetDateTime(3));

                            file.MainFile = reader.GetBoolean(4);

                            file.VersionNumberMainFile = new Version(reader.GetString(5));

                            fileList.Add(file);
                        }
                    }
                }
                DPOfficeConnection.Close();
            }

            files = (FileStruct[])fileList.ToArray(typeof(FileStruct));

        }
        #endregion

        #region Check if the files currently being used in ZalriVia Machine Control are updated
        /// <summary>
        /// Returns the version from the last row read, or 0.0 when the procedure returns no rows.
        /// </summary>
        public static Version GetVersionNumberForUsbUpdate()
        {
            Version returnVersion = new Version(0, 0);

            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                DPOfficeConnection.Open();

                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetVersionNumberForUsbUpdate, DPOfficeConnection);

                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            returnVersion = new Version(reader.GetString(0));

                        }
                    }
                }
                DPOfficeConnection.Close();
            }
            return returnVersion;
        }
        /// <summary>
        /// Sets exists[i] for each files[i] by comparing its LocalPathWithFileName with every path
        /// the procedure returns. The caller must allocate exists with at least files.Length
        /// entries, because this method only writes into it.
        /// </summary>
        public static void DoesFilesExistZalriViaMachineControl(FileStruct[] files, ref bool[] exists)
        {
            SqlDataReader reader;

            SqlConnection ZalriViaMachineControlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (ZalriViaMachineControlConnection)
            {
                ZalriViaMachineControlConnection.Open();

                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureDoesFilesExistZalriViaMachineControl, ZalriViaMachineControlConnection);

                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;

                    ArrayList storedPaths = new ArrayList();
                    int i;

                    reader = command.ExecuteReader();
                    using (reader)
                    {
                        while (reader.Read() == true)
                        {
                            storedPaths.Add(reader.GetString(0));
                        }
                        reader.Close();
                    }

                    // Convert and put a value in the exists variable.
                    string[] filesInZalriViaMachineControle;

                    filesInZalriViaMachineControle = (string[])storedPaths.ToArray(typeof(string));

                    for (i = 0; i < files.Length; i++)
                    {
                        // The order of results follows files, not the stored rows, so exists lines
                        // up index by index with the caller's array.
                        exists[i] = StringDP.DoesStringMatchAnyInArray(files[i].LocalPathWithFileName, filesInZalriViaMachineControle);
                    }
                }
                ZalriViaMachineControlConnection.Close();
            }
        }
        #endregion

        #region Insert  and update ZalriVia office files version (ZalriVia Machine Control)
        /// <summary>
        /// When regularWindows is false, the Windows CE variant of the insert procedure is used.
        /// The installation file at filePath is read completely into memory before the connection
        /// opens.
        /// </summary>
        public static void InsertOfficeUpdate(Version mainFileVersion, string filePath, bool regularWindows)
        {
            string storedProcedureInsertNewZalriViaOfficeFilesVersion = RemoteDatabaseStrings.StoredProcedureInsertNewZalriViaOfficeFilesVersion;
            if (!regularWindows)
            {
                storedProcedureInsertNewZalriViaOfficeFilesVersion = RemoteDatabaseStrings.StoredProcedureInsertNewZalriViaOfficeFilesVersionWindowsCE;
            }


            SqlConnection ZalriViaMachineControlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (ZalriViaMachineControlConnection)
            {
                SqlCommand command = new SqlCommand(storedProcedureInsertNewZalriViaOfficeFilesVersion);
                using (command)
                {
                    command.Parameters.Add("@versionNumber", SqlDbType.NVarChar).Value = mainFileVersion.ToString();
                    command.Parameters.Add("@installationFile", SqlDbType.Image).Value = FileMethods.ReadAllBytes(filePath);

                    command.Connection = ZalriViaMachineControlConnection;
                    command.CommandType = CommandType.StoredProcedure;

                    ZalriViaMachineControlConnection.Open();
                    command.ExecuteNonQuery();
                }
                ZalriViaMachineControlConnection.Close();
            }
        }
        #endregion

        #region Get newest version number for ZalriVia Machine Control
        /// <summary>
        /// Scans all rows for the greatest version in column 1 and writes that row's column 0 into
        /// updateID. The comparison is strictly greater, so among equal versions the first row
        /// wins, and updateID is left untouched when no row beats 0.0. Example: rows (5, "1.2"),
        /// (7, "1.10"), (9, "1.10") give 1.10 with updateID 7, since Version compares each part as
        /// a number.
        /// </summary>
        public static Version GetNewestVersionNumberForUpdateThroughDPOffice(ref long updateID, bool regularWindows)
        {
            SqlDataReader reader;

            string StoredProcedureGetNewestVersionNumberForUpdateThroughDPOffice = RemoteDatabaseStrings.StoredProcedureGetNewestVersionNumberForUpdateThroughDPOffice;
            // false selects the Windows CE procedure, whose rows are read the same way.
            if (!regularWindows)
            {
                StoredProcedureGetNewestVersionNumberForUpdateThroughDPOffice = RemoteDatabaseStrings.StoredProcedureGetNewestVersionNumberForUpdateThroughDPOfficeWindowsCE;
            }


            Version returnVersion = new Version(0, 0);

            SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (connection)
            {
                connection.Open();

                SqlCommand command = new SqlCommand(StoredProcedureGetNewestVersionNumberForUpdateThroughDPOffice, connection);

                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;

                    reader = command.ExecuteReader();
                    using (reader)
                    {
                        while (reader.Read())
                        {
                            Version temp = new Version(reader.GetString(1));
                            
                            if (returnVersion < temp)
                            {
                                updateID = reader.GetInt64(0);
                                returnVersion = temp;
                            }
                        }
                    }
                }
                connection.Close();
            }
            return returnVersion;
        }
        #endregion
    }
}
