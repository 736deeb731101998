/*
 * Tests the software update store for the office and machine-control programs. Update files,
 * installation files and installer packages are written to a temp folder for each test, stored
 * through the Office and Machines operations, then read, updated, exported, downloaded or deleted
 * and compared with the bytes written. The constructor creates that folder and Dispose removes it
 * after each test. UpdateProgram and DownloadMSIUpdater write into the shared update folder
 * instead, so those tests delete their files in finally blocks. Versions are kept unique per run
 * through UniqueMajor, so rows left from earlier runs never decide which version is newest.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using ClassDefinitions;
using Xunit;
using ZalriViaIOMethods;
using Machines = ZalriVia.DatabaseOperationsZalriViaCloud.SoftwareUpdateOperationsZalriViaMachines;
using Office = ZalriVia.DatabaseOperationsZalriViaCloud.SoftwareUpdateOperationsZalriViaOffice;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    public class UpdateTests : IDisposable
    {
        // Where UpdateProgram and DownloadMSIUpdater write (UpdateMethods.WriteFilesInUpdateFolder).
        private static readonly string UpdateFolder = PathsZalriViaOffice.ApplicationProgramSettingsFolder + "Update" + Path.DirectorySeparatorChar;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), TestData.Unique("UpdateTests"));

        public UpdateTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes export subfolders. The update folder lies outside
            // this folder, and the tests that write there clean it up themselves.
            Directory.Delete(folder, true);
        }

        private string WriteFile(string name, params byte[] bytes)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Builds a main-file entry whose stored path equals its unique name, with file version and
        /// main-file version the same. The bytes are written where FullPath points, and later tests
        /// rewrite that file to change what an update sends.
        /// </summary>
        private FileStruct NewUpdateFile(Version version, params byte[] bytes)
        {
            FileStruct file = new FileStruct();
            file.Name = TestData.Unique("File") + ".dll";
            file.LocalPathWithFileName = file.Name;
            file.FullPath = WriteFile(file.Name, bytes);
            file.MainFile = true;
            file.VersionNumber = version;
            file.VersionNumberMainFile = version;
            return file;
        }

        private static FileStruct FindOfficeFile(FileStruct file)
        {
            // Filled through ref by the call; the entry is matched by LocalPathWithFileName, which
            // is unique per file here.
            FileStruct[] all = null;
            Office.GetAllSoftwareUpdateZalriViaOfficeFiles(ref all);
            return Array.Find(all, f => f.LocalPathWithFileName == file.LocalPathWithFileName);
        }

        private static bool ExistsInOffice(FileStruct file)
        {
            // One slot per file handed in, filled through ref.
            bool[] exists = new bool[1];
            Office.DoesFilesExistZalriViaOffice(new[] { file }, ref exists);
            return exists[0];
        }

        private static bool ExistsInMachineControl(FileStruct file)
        {
            bool[] exists = new bool[1];
            Machines.DoesFilesExistZalriViaMachineControl(new[] { file }, ref exists);
            return exists[0];
        }

        // A major version above those of earlier runs.
        private static int UniqueMajor()
        {
            // Counts whole seconds from a fixed start, so two runs ten seconds apart get majors
            // that differ by 10. The cast fits the int parts of Version.
            return (int)(DateTime.UtcNow - new DateTime(2020, 1, 1)).TotalSeconds;
        }

        [Fact]
        public void OfficeUpdateFile_IsStoredUpdatedAndDeleted()
        {
            FileStruct file = NewUpdateFile(new Version(1, 2, 3, 4), 1, 2);
            Office.InsertSoftwareUpdateZalriViaOfficeFiles(file);

            FileStruct stored = FindOfficeFile(file);
            Assert.Equal(file.Name, stored.Name);
            Assert.True(stored.MainFile);
            Assert.Equal(new Version(1, 2, 3, 4), stored.VersionNumber);
            Assert.True(ExistsInOffice(file));

            file.VersionNumber = new Version(1, 3);
            Office.UpdateSoftwareUpdateZalriViaOfficeFiles(file, true);
            Assert.Equal(new Version(1, 3), FindOfficeFile(file).VersionNumber);

            Office.DeleteFile(file);
            Assert.False(ExistsInOffice(file));
        }

        [Fact]
        public void UpdateProgram_WritesOnlyTheNewerFiles_WithTheirBytes()
        {
            int major = UniqueMajor();
            // With a current version of major.5, only the major.6 file is newer. The major.5 file
            // is equal and must not be written.
            FileStruct newer = NewUpdateFile(new Version(major, 6), 1, 2, 3);
            FileStruct same = NewUpdateFile(new Version(major, 5), 4);
            Office.InsertSoftwareUpdateZalriViaOfficeFiles(newer);
            Office.InsertSoftwareUpdateZalriViaOfficeFiles(same);
            try
            {
                Office.UpdateProgram(new Version(major, 5), new ProgressbarHelper.ProgressWatcher());

                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(UpdateFolder + newer.LocalPathWithFileName));
                Assert.False(File.Exists(UpdateFolder + same.LocalPathWithFileName));
            }
            finally
            {
                // Rows and the written file are removed even when an assert fails, because the
                // update folder is shared between runs.
                Office.DeleteFile(newer);
                Office.DeleteFile(same);
                File.Delete(UpdateFolder + newer.LocalPathWithFileName);
            }
        }

        [Fact]
        public void InstallationFile_Replaced_ExportsItsNewBytes()
        {
            Office.UpdateOrInsertInstallationFile(WriteFile(TestData.Unique("Driver") + ".exe", 1), InstallationFileType.Driver);
            string replacement = WriteFile(TestData.Unique("Driver") + ".exe", 2, 2);
            // Storing a second driver installer must replace the first, so the export yields one
            // file with the replacement's name and bytes.
            Office.UpdateOrInsertInstallationFile(replacement, InstallationFileType.Driver);

            string exportFolder = Path.Combine(folder, "Export");
            Directory.CreateDirectory(exportFolder);
            Office.ExportInstallationFile(exportFolder, InstallationFileType.Driver, new ProgressbarHelper.ProgressWatcher());

            string exported = Assert.Single(Directory.GetFiles(exportFolder));
            Assert.Equal(Path.GetFileName(replacement), Path.GetFileName(exported));
            Assert.Equal(new byte[] { 2, 2 }, File.ReadAllBytes(exported));
        }

        [Fact]
        public void MSIInstaller_NewerVersionIsSeen_AndIsDownloaded()
        {
            Version stored = new Version(UniqueMajor(), 1);
            // Over MariaDB's default packet limit of 16 MB.
            byte[] bytes = new byte[17 * 1024 * 1024];
            // A fixed seed gives the same bytes on every run.
            new Random(17).NextBytes(bytes);
            string msi = WriteFile(TestData.Unique("Office") + ".msi", bytes);
            Office.UploadNewZalriViaOfficeMSIUpdate(stored, msi);

            // A lower minor of the stored major counts as older than the stored version; the
            // stored version itself does not.
            Assert.True(Office.IsThereANewerVersion(new Version(stored.Major, 0)));
            Assert.False(Office.IsThereANewerVersion(stored));
            Version read;
            Office.GetVersionNumbersZalriViaOfficeUpdateMSI(out read);
            Assert.Equal(stored, read);

            // The installer is downloaded under the uploaded file's name, into the update folder.
            string downloaded = UpdateFolder + Path.GetFileName(msi);
            try
            {
                Office.DownloadMSIUpdater(new ProgressbarHelper.ProgressWatcher());
                Assert.Equal(bytes, File.ReadAllBytes(downloaded));
            }
            finally
            {
                File.Delete(downloaded);
            }
        }

        [Fact]
        public void MachineControlFile_IsStoredUpdatedExportedAndDeleted()
        {
            FileStruct file = NewUpdateFile(new Version(UniqueMajor(), 0), 1);
            using (SqlConnection connection = TestData.OpenConnection())
            {
                // Insert and update share the caller's connection. The readers after the block
                // take no connection.
                Machines.InsertSoftwareUpdateMachineControlFiles(file, connection);
                // The version read back is this file's main-file version, which is the newest
                // because its major is unique.
                Assert.Equal(file.VersionNumberMainFile, Machines.GetVersionNumberForUsbUpdate());

                file.VersionNumber = new Version(2, 1);
                // The file version changes while the main-file version stays, and new bytes at
                // FullPath are sent by the update with true.
                File.WriteAllBytes(file.FullPath, new byte[] { 9, 9 });
                Machines.UpdateSoftwareUpdateZalriViaMachineControlFiles(file, true, connection);
            }

            FileStruct[] all = null;
            Machines.GetAllSoftwareUpdateZalriViaMachineControlFiles(ref all);
            FileStruct stored = Array.Find(all, f => f.LocalPathWithFileName == file.LocalPathWithFileName);
            Assert.Equal(new Version(2, 1), stored.VersionNumber);
            // VersionNumberMainFile keeps its inserted value after the update.
            Assert.Equal(file.VersionNumberMainFile, stored.VersionNumberMainFile);
            Assert.True(ExistsInMachineControl(file));

            // The path ends in a separator because the file name is joined to it by plain
            // concatenation below.
            string exportFolder = Path.Combine(folder, "Usb") + Path.DirectorySeparatorChar;
            Machines.ExportMachineControlUpdate(exportFolder, new ProgressbarHelper.ProgressWatcher());
            Assert.Equal(new byte[] { 9, 9 }, File.ReadAllBytes(exportFolder + file.Name));

            Machines.DeleteFileFromSoftwareUpdateMachineControl(file);
            Assert.False(ExistsInMachineControl(file));
        }

        [Fact]
        public void MachineInstaller_ThroughTheOfficeProgram_NewestVersionAndIDAreRead()
        {
            string installer = WriteFile("Setup.exe", 3);
            // Both installer kinds are checked. Each loop reads the newest version and ID, inserts
            // one major above it, and expects that version back with a larger ID.
            foreach (bool regularWindows in new[] { true, false })
            {
                long updateID = 0;
                Version newest = Machines.GetNewestVersionNumberForUpdateThroughDPOffice(ref updateID, regularWindows);
                Version version = new Version(newest.Major + 1, 0);
                Machines.InsertOfficeUpdate(version, installer, regularWindows);

                // A copy, so updateID keeps the earlier ID for the comparison.
                long newestID = updateID;
                Assert.Equal(version, Machines.GetNewestVersionNumberForUpdateThroughDPOffice(ref newestID, regularWindows));
                Assert.True(newestID > updateID);
            }
        }
    }
}
