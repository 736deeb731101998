/*
 * Stores and retrieves office software update content in the office database through named stored
 * procedures: per-file update rows with versions, whole installation files chosen by
 * InstallationFileType, and MSI installer versions. Uploads read a local file entirely into memory
 * and send it as an image parameter. Downloads read path and image columns with SequentialAccess,
 * report per-row progress through ReadImageSQL, and then hand the results to UpdateMethods or
 * write them under a checked folder. UpdateProgram is the one multi-step flow: it picks files
 * newer than a given version, then fetches their contents in comma-joined batches on the same
 * command and connection. Every method opens its own connection and disposes it on exit.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using ClassDefinitions;
using ZalriVia.DatabaseOperationsZalriViaCloud;
using ZalriViaIOMethods;
using ZalriViaStringMethods;
using ZalriViaTimeAndPlace.TimeDP;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    public static class SoftwareUpdateOperationsZalriViaOffice
    {
        #region Insert installation file
        /// <summary>
        /// Runs the get procedure only to learn whether any row exists for installationFileType. It
        /// then sends the file through the update procedure if a row was found and through the
        /// insert procedure otherwise, storing only the file-name part of filepath. All three
        /// commands share one connection, opened before the lookup.
        /// </summary>
        public static void UpdateOrInsertInstallationFile(string filepath, InstallationFileType installationFileType)
        {
            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                bool installationFileWasFound = false;
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetInstallationFile, DPOfficeConnection);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The 1000-second timeout is set on the lookup command only; the update and
                    // insert commands keep the default timeout.
                    command.CommandTimeout = 1000;
                    DPOfficeConnection.Open();
                    command.Parameters.Add("@installationFileType", SqlDbType.SmallInt).Value = (short)installationFileType;
                    SqlDataReader reader = command.ExecuteReader();
                    // The reader must be disposed before the update or insert runs, since an open
                    // reader on this connection blocks the next command unless the connection
                    // string enables multiple active result sets.
                    using (reader)
                    {
                        // Rows are drained only to set the flag; their columns are never read.
                        while (reader.Read())
                        {
                            installationFileWasFound = true;
                        }
                    }
                }

                if (installationFileWasFound)
                {
                    SqlCommand update = new SqlCommand(RemoteDatabaseStrings.StoredProcedureInstallationFileUpdate, DPOfficeConnection);
                    using (update)
                    {
                        update.CommandType = CommandType.StoredProcedure;
                        update.Parameters.Add("@installationFileType", SqlDbType.SmallInt).Value = (short)installationFileType;
                        update.Parameters.Add("@name", SqlDbType.NVarChar).Value = Path.GetFileName(filepath);
                        update.Parameters.Add("@installationFile", SqlDbType.Image).Value = FileMethods.ReadAllBytes(filepath);
                        update.ExecuteNonQuery();
                    }
                }
                else
                {
                    SqlCommand insert = new SqlCommand(RemoteDatabaseStrings.StoredProcedureInstallationFileInsert, DPOfficeConnection);
                    using (insert)
                    {
                        insert.CommandType = CommandType.StoredProcedure;
                        insert.Parameters.Add("@installationFileType", SqlDbType.SmallInt).Value = (short)installationFileType;
                        insert.Parameters.Add("@name", SqlDbType.NVarChar).Value = Path.GetFileName(filepath);
                        insert.Parameters.Add("@installationFile", SqlDbType.Image).Value = FileMethods.ReadAllBytes(filepath);

                        insert.ExecuteNonQuery();
                    }
                }


            }
        }
        #endregion

        #region Update ZalriVia Programs
        /// <summary>
        /// Collects every file path whose version in column 1 is greater than existingVersion,
        /// downloads their contents in batches through DPOfficeRead, then passes paths and contents
        /// to UpdateMethods.WriteFilesInUpdateFolder. A row with an equal version is not
        /// downloaded, and when no file is newer both arrays are empty.
        /// </summary>
        public static void UpdateProgram(Version existingVersion, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            StringBuilder concatedFilePaths;

            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetFileVersionNumbers, DPOfficeConnection);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;

                    DPOfficeConnection.Open();
                    ArrayList filesArrayList = new ArrayList();
                    SqlDataReader reader = command.ExecuteReader();
                    using (reader)
                    {
                        while (reader.Read())
                        {
                            Version temp = new Version(reader.GetString(1));
                            // CompareTo works part by part as numbers: with existingVersion 2.3, a
                            // row at 2.10 is included and a row at 2.3 is not.
                            if (temp.CompareTo(existingVersion) > 0)
                            {
                                filesArrayList.Add(reader.GetString(0));
                            }
                        }
                    }

                    string[] files;
                    files = (string[])filesArrayList.ToArray(typeof(string));
                    // allImages has one slot per path and is filled across all batches through the
                    // shared imageIndex. So files[i] pairs with allImages[i] only if the procedure
                    // returns one row per listed path, in the listed order.
                    byte[][] allImages = new byte[files.Length][];
                    int imageIndex = 0;

                    concatedFilePaths = new StringBuilder();
                    // Paths are joined with commas, and a batch is sent once its text exceeds 3000
                    // characters. Example with 1000-character paths: after the first path the text
                    // is 1001 long with its comma, after the second 2002, and the third brings it
                    // to 3002. Those three go out without a trailing comma, and a fresh builder
                    // starts.
                    for (int i = 0; i < files.Length; i++)
                    {
                        concatedFilePaths.Append(files[i]);

                        // 3000 is to maybe not go over SQL Servers 8000 limit.
                        if (concatedFilePaths.ToString().Length > 3000)
                        {
                            DPOfficeRead(command, ref allImages, ref imageIndex, concatedFilePaths, progressWatcher);
                            concatedFilePaths = new StringBuilder();
                        }
                        else
                        {
                            if (i < files.Length - 1)
                            {
                                concatedFilePaths.Append(',');
                            }
                        }
                    }

                    // Sends whatever paths are left after the loop, which is the whole list when
                    // the text never passed 3000 characters.
                    DPOfficeRead(command, ref allImages, ref imageIndex, concatedFilePaths, progressWatcher);

                    DPOfficeConnection.Close();

                    // Writing happens after the connection closes, while all file contents are
                    // still held in memory.
                    UpdateMethods.WriteFilesInUpdateFolder(files, allImages);
                }
            }
        }
        /// <summary>
        /// Repoints the caller's command at the multiple-files procedure with only the batch
        /// parameter. Each returned image is stored at allImages[imageIndex] and imageIndex
        /// advances, so successive calls append after the previous batch. Because the command is
        /// changed in place, the file-version query that created it cannot be rerun afterwards
        /// without resetting it.
        /// </summary>
        private static void DPOfficeRead(SqlCommand command, ref byte[][] allImages, ref int imageIndex, StringBuilder concatedFilePaths, ZalriViaIOMethods.ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            command.CommandText = RemoteDatabaseStrings.StoredProcedureGetMultipleFiles;
            command.CommandType = CommandType.StoredProcedure;
            // Clearing drops the previous batch's parameter, so each call sends exactly one
            // @concatedFilePaths.
            command.Parameters.Clear();
            command.Parameters.Add("@concatedFilePaths", SqlDbType.NVarChar).Value = concatedFilePaths.ToString();

            SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
            using (reader)
            {
                // batchCounter restarts at 1 for each batch and serves only as the row number
                // given to ReadImageSQL for progress.
                int batchCounter = 0;
                while (reader.Read())
                {
                    batchCounter++;
                    // allImages has one slot per path, so the number of rows returned across all
                    // batches must not exceed the number of paths.
                    allImages[imageIndex] = reader.ReadImageSQL(0, progressWatcher, batchCounter);
                    ++imageIndex;
                }
            }
        }
        #endregion

        #region Delete file from software update
        /// <summary>
        /// Deletes the update row matched by both Name and LocalPathWithFileName.
        /// </summary>
        public static void DeleteFile(FileStruct file)
        {
            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureDeleteFileFromSoftwareUpdateZalriViaOffice);
                using (command)
                {
                    command.Parameters.Add("@name", SqlDbType.NVarChar).Value = file.Name;
                    command.Parameters.Add("@path", SqlDbType.NVarChar).Value = file.LocalPathWithFileName;
                    command.Connection = DPOfficeConnection;
                    command.CommandType = CommandType.StoredProcedure;
                    DPOfficeConnection.Open();
                    command.ExecuteNonQuery();
                }
            }
        }
        #endregion

        #region Insert software update ZalriVia Office files
        public static void InsertSoftwareUpdateZalriViaOfficeFiles(FileStruct file)
        {
            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureInsertSoftwareUpdateToZalriViaOfficeFiles);
                using (command)
                {
                    command.Parameters.Add("@name", SqlDbType.NVarChar).Value = file.Name;
                    command.Parameters.Add("@path", SqlDbType.NVarChar).Value = file.LocalPathWithFileName;
                    command.Parameters.Add("@mainFile", SqlDbType.NVarChar).Value = file.MainFile;
                    command.Parameters.Add("@versionNumber", SqlDbType.NVarChar).Value = file.VersionNumber.ToString();
                    command.Parameters.Add("@bytes", SqlDbType.Image).Value = FileMethods.ReadAllBytes(file.FullPath);
                    command.Parameters.Add("@versionNumberMainFile", SqlDbType.NVarChar).Value = file.VersionNumberMainFile.ToString();
                    command.Connection = DPOfficeConnection;
                    command.CommandType = CommandType.StoredProcedure;
                    DPOfficeConnection.Open();
                    command.ExecuteNonQuery();
                }
                DPOfficeConnection.Close();
            }
        }
        #endregion

        #region Update software update ZalriVia Office files
        public static void UpdateSoftwareUpdateZalriViaOfficeFiles(FileStruct files, bool updateVersionNumber)
        {
            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureUpdateSoftwareUpdateZalriViaOfficeFiles);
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

                    command.Connection = DPOfficeConnection;
                    DPOfficeConnection.Open();

                    command.ExecuteNonQuery();
                }
                DPOfficeConnection.Close();
            }
        }
        #endregion

        #region Get all software update ZalriVia Office files
        /// <summary>
        /// Replaces the caller's array with one FileStruct per returned row, reading columns 0 to 5
        /// as name, path, version, upload time, main-file flag and main-file version. A malformed
        /// version string throws from the Version constructor, and files then keeps its old value.
        /// </summary>
        public static void GetAllSoftwareUpdateZalriViaOfficeFiles(ref FileStruct[] files)
        {
            ArrayList fileList = new ArrayList();

            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                DPOfficeConnection.Open();

                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetAllSoftwareUpdateZalriViaOfficeFiles, DPOfficeConnection);

                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            FileStruct file = new FileStruct();

                            file.Name = reader.GetString(0);
                            file.LocalPathWithFileName = reader.GetString(1);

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

        #region Check if the files currently being used in ZalriVia Office are updated
        /// <summary>
        /// Sets exists[i] for each files[i] by matching its LocalPathWithFileName against the
        /// stored paths from column 0. The caller must pass an exists array at least as long as
        /// files.
        /// </summary>
        public static void DoesFilesExistZalriViaOffice(FileStruct[] files, ref bool[] exists)
        {
            SqlDataReader reader;

            SqlConnection ZalriViaOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (ZalriViaOfficeConnection)
            {
                ZalriViaOfficeConnection.Open();

                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetAllSoftwareUpdateZalriViaOfficeFilesWithoutVersionNumber, ZalriViaOfficeConnection);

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

                    string[] filesInZalriVia;

                    filesInZalriVia = (string[])storedPaths.ToArray(typeof(string));

                    for (i = 0; i < files.Length; i++)
                    {
                        exists[i] = StringDP.DoesStringMatchAnyInArray(files[i].LocalPathWithFileName, filesInZalriVia);
                    }
                }
                ZalriViaOfficeConnection.Close();
            }
        }
        #endregion

        #region Update MSI Installer

        #region Download MSI Updater
        /// <summary>
        /// Reads every MSI-type installation row as path then image, in the column order
        /// SequentialAccess requires. Both lists go to UpdateMethods.WriteFilesInUpdateFolder after
        /// the connection is closed. The lists grow together, so index i of one pairs with index i
        /// of the other.
        /// </summary>
        public static void DownloadMSIUpdater(ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            SqlDataReader reader;

            var allMSIPathsAsStrings = new System.Collections.Generic.List<string>();
            var allMSIFilesInByteArray = new System.Collections.Generic.List<byte[]>();

            SqlConnection DPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (DPOfficeConnection)
            {
                DPOfficeConnection.Open();
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetInstallationFile, DPOfficeConnection);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@installationFileType", SqlDbType.SmallInt).Value = (short)InstallationFileType.MSI;

                    reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
                    using (reader)
                    {
                        int count = 0;

                        while (reader.Read())
                        {
                            count++;

                            var MSIPathString = reader.GetString(0);
                            var MSIFileInByteArray = reader.ReadImageSQL(1, progressWatcher, count);

                            allMSIPathsAsStrings.Add(MSIPathString);
                            allMSIFilesInByteArray.Add(MSIFileInByteArray);
                        }
                    }
                }
            }

            UpdateMethods.WriteFilesInUpdateFolder(allMSIPathsAsStrings.ToArray(), allMSIFilesInByteArray.ToArray());
        }
        #endregion

        #region Export installation file
        /// <summary>
        /// Unlike DownloadMSIUpdater, this writes each row to disk while the reader is still open,
        /// so a failing row leaves the earlier files already written.
        /// </summary>
        public static void ExportInstallationFile(string folderToExportTo, InstallationFileType installationFileType, ProgressbarHelper.ProgressWatcher progressWatcher)
        {
            SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (connection)
            {
                connection.Open();
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetInstallationFile, connection);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@installationFileType", SqlDbType.SmallInt).Value = (short)installationFileType;
                    SqlDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess);
                    using (reader)
                    {
                        int count = 0;
                        while (reader.Read())
                        {
                            count++;
                            string path = reader.GetString(0);
                            // Appending a backslash makes the folder itself the containment
                            // boundary. Example: folder "D:\out" with stored path "setup.msi"
                            // gives "D:\out\setup.msi", while "..\setup.msi" resolves to
                            // "D:\setup.msi" and throws IOException.
                            FileMethods.WriteAllBytes(GetPathInsideFolder(folderToExportTo + "\\", path), reader.ReadImageSQL(1, progressWatcher, count));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns folderPrefix + fileName, or throws IOException when the full path of the result
        /// falls outside the directory of folderPrefix + "_", compared without regard to case. The
        /// "_" keeps a prefix that ends in a separator from losing its last folder to
        /// GetDirectoryName.
        /// </summary>
        private static string GetPathInsideFolder(string folderPrefix, string fileName)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(folderPrefix + "_"));
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            string target = folderPrefix + fileName;
            if (!Path.GetFullPath(target).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("The file name " + fileName + " points outside the folder " + folder + ".");
            }
            return target;
        }
        #endregion

        #region Is there a newer version
        /// <summary>
        /// Returns true when UpdateMethods.VersionGreater returns true for thisVersion and the
        /// version of any returned row, and false when the procedure returns no rows.
        /// </summary>
        public static bool IsThereANewerVersion(Version thisVersion)
        {
            bool newer = false;
            SqlConnection ZalriViaOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (ZalriViaOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetZalriViaOfficeSoftwareUpdateVersionNumberForMSI, ZalriViaOfficeConnection);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    ZalriViaOfficeConnection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    using (reader)
                    {
                        while (reader.Read())
                        {
                            Version remoteVersion = new Version(reader.GetString(0));
                            if (UpdateMethods.VersionGreater(thisVersion, remoteVersion))
                            {
                                newer = true;
                            }
                        }
                    }
                }
            }
            return newer;
        }
        #endregion

        #region Uploading new ZalriVia office MSI update
        /// <summary>
        /// Sends the version as dotted text, the file-name part of msiPath, and the whole MSI read
        /// into memory.
        /// </summary>
        public static void UploadNewZalriViaOfficeMSIUpdate(Version newZalriViaRemoteDataBaseVersion, string msiPath)
        {
            SqlConnection ZalriViaOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (ZalriViaOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureInsertNewVersionOfZalriViaOfficeMSIInstaller);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add("@DPDatabaseOfficeVersion", SqlDbType.NVarChar).Value = newZalriViaRemoteDataBaseVersion.ToString();
                    command.Parameters.Add("@name", SqlDbType.NVarChar).Value = Path.GetFileName(msiPath);
                    command.Parameters.Add("@bytes", SqlDbType.Image).Value = FileMethods.ReadAllBytes(msiPath);
                    command.Connection = ZalriViaOfficeConnection;
                    ZalriViaOfficeConnection.Open();
                    command.ExecuteNonQuery();
                }
                ZalriViaOfficeConnection.Close();
            }
        }
        #endregion

        #region Get version numbers of a new software update
        /// <summary>
        /// Sets the out value to the version in the last returned row, or to new Version(), which
        /// is 0.0, when there is no row.
        /// </summary>
        public static void GetVersionNumbersZalriViaOfficeUpdateMSI(
            out Version previousZalriViaRemoteDatabaseExeVersion)
        {
            previousZalriViaRemoteDatabaseExeVersion = new Version();

            SqlConnection ZalriViaOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (ZalriViaOfficeConnection)
            {
                SqlCommand command = new SqlCommand(RemoteDatabaseStrings.StoredProcedureGetZalriViaOfficeSoftwareUpdateVersionNumberForMSI, ZalriViaOfficeConnection);
                using (command)
                {
                    command.CommandType = CommandType.StoredProcedure;

                    ZalriViaOfficeConnection.Open();
                    SqlDataReader reader = command.ExecuteReader();
                    using (reader)
                    {
                        while (reader.Read())
                        {
                            previousZalriViaRemoteDatabaseExeVersion = new Version(reader.GetString(0));
                        }
                    }
                }
            }
        }
        #endregion

        #endregion Update MSI Installer
    }
}
