/*
 * Integration tests that drive BackupOperations and AdministratorOperations through SqlConnection
 * against the test database. Backups are taken from files written into fresh folders, and the
 * tests then check several things: how backups and kits are listed for a company and for a parent
 * company with access rights; that files come back byte for byte and export into their relative
 * paths; that a kit is stored once and follows a coordinator change; that a machine scan links a
 * backup to the machine names in its XML; and that a machine error log keeps its fields. Every
 * test makes its own company, user and serial, so its assertions only see the rows it created.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using ClassDefinitions;
using ClassDefinitions.CommonStructs;
using Xunit;
using ZalriViaIOMethods;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Backups, kits, the machines named in backups and machine error logs.
    /// </summary>
    public class BackupTests
    {
        /// <summary>
        /// Stored name of the XML file; the export test expects this backslash path to become a
        /// Config subfolder holding machines.xml.
        /// </summary>
        private const string XmlName = @"Config\machines.xml";
        private const string DataName = "data.bin";

        /// <summary>
        /// Takes a backup of two files on disk, a machine XML of the form XMLBackupImportClass reads and a data file,
        /// and gives back its XML.
        /// </summary>
        private static byte[] TakeBackup(long companyID, long userID, int serial, string machineName)
        {
            // Two machines and a sensor: the scan test expects the backup to be linked to the
            // first machine's name but not to the one named Unused.
            byte[] xml = Encoding.UTF8.GetBytes("<Backup><Machine Name=\"" + machineName + "\" Type=\"Dozer\"/>"
                + "<Machine Name=\"Unused\" Type=\"None\"/><Sensor Name=\"Blade\" Type=\"Angle\"/></Backup>");
            string folder = DeviceTests.NewFolder();
            File.WriteAllBytes(Path.Combine(folder, "machines.xml"), xml);
            File.WriteAllBytes(Path.Combine(folder, DataName), new byte[] { 0, 1, 2, 250 });
            using (SqlConnection connection = TestData.OpenConnection())
            {
                // The paths on disk and the names stored for them are parallel arrays in the same
                // order; the first test expects files and names back in this order.
                BackupOperations.TakeBackup(companyID, userID, serial, new[] { Path.Combine(folder, "machines.xml"), Path.Combine(folder, DataName) },
                    new[] { XmlName, DataName }, connection, true);
            }
            return xml;
        }

        [Fact]
        public void TakeBackup_GivesBackTheFilesAndExportBackupWritesThemIntoTheFolder()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            int serial = DeviceTests.NewSerial();
            byte[] xml = TakeBackup(company.ID, user.ID, serial, TestData.Unique("Dozer"));

            // Single also proves that one TakeBackup call creates exactly one backup and, further
            // down, exactly one kit for the company.
            BackupStruct backup = Assert.Single(BackupOperations.GetAllBackupsForCompany(company.ID));
            Assert.Equal(serial, backup.CoordinatorSerialNumber);
            Assert.Equal(2, backup.NumberOfFiles);
            Assert.True(backup.OfficialBackup);
            Assert.Equal(user.ID, backup.UserIDUploader);
            Assert.Equal(user.Username, backup.UserNameUploader);
            Assert.Equal(company.Name, backup.CompanyName);
            Assert.Equal(Assert.Single(BackupOperations.GetAllKitsForCompany(company.ID)).ID, backup.KitID);

            string[] fileNames;
            byte[][] files = BackupOperations.GetBackup(backup.ID, out fileNames, new ProgressbarHelper.ProgressWatcher());
            Assert.Equal(new[] { XmlName, DataName }, fileNames);
            Assert.Equal(new[] { xml, new byte[] { 0, 1, 2, 250 } }, files);
            // Only the XML file is picked out of the backup; the data file is not returned.
            Assert.Equal(xml, Assert.Single(BackupOperations.GetXMLFromBackUp(backup)));

            string exportFolder = DeviceTests.NewFolder();
            BackupOperations.ExportBackup(exportFolder, backup.ID, new ProgressbarHelper.ProgressWatcher());
            // ExportBackup writes each file under its stored name relative to the target folder,
            // so the XML ends up one folder down.
            Assert.Equal(xml, File.ReadAllBytes(Path.Combine(exportFolder, "Config", "machines.xml")));
            Assert.Equal(new byte[] { 0, 1, 2, 250 }, File.ReadAllBytes(Path.Combine(exportFolder, DataName)));
        }

        [Fact]
        public void BackupAndKitLists_ShowSubCompaniesOnlyWhereTheCompanyHasAccessRights()
        {
            CompanyClass parent = TestData.NewCompany();
            CompanyClass sub = TestData.NewCompany(parent.ID);
            CompanyClass other = TestData.NewCompany();
            UserClass user = TestData.NewUser(sub.ID);
            int serial = DeviceTests.NewSerial();
            TakeBackup(sub.ID, user.ID, serial, TestData.Unique("Dozer"));

            // The backup belongs to the sub-company, so the parent's own list is empty while its
            // access-rights list includes it; an unrelated company sees nothing in either.
            Assert.Empty(BackupOperations.GetAllBackupsForCompany(parent.ID));
            Assert.Equal(serial, Assert.Single(BackupOperations.GetAllBackupsWhereCompanyHaveAccessRights(parent.ID)).CoordinatorSerialNumber);
            Assert.Empty(BackupOperations.GetAllBackupsWhereCompanyHaveAccessRights(other.ID));

            Assert.Empty(BackupOperations.GetAllKitsForCompany(parent.ID));
            KitStruct kit = Assert.Single(BackupOperations.GetAllKitsWhereCompanyHaveAccessRights(parent.ID));
            Assert.Equal(serial, kit.CoordinatorSerialNumber);
            // The kit is listed under the sub-company's name, not the parent's.
            Assert.Equal(sub.Name, kit.CompanyName);
            Assert.Empty(BackupOperations.GetAllKitsWhereCompanyHaveAccessRights(other.ID));
        }

        [Fact]
        public void Kit_AddedTwiceIsStoredOnceAndIsListedUnderTheNewSerialAfterCoordinatorChanged()
        {
            CompanyClass company = TestData.NewCompany();
            int serial = DeviceTests.NewSerial();
            int newSerial = DeviceTests.NewSerial();
            KitStruct kit = new KitStruct { CompanyID = company.ID, CoordinatorSerialNumber = serial, Comments = "Excavator kit" };

            BackupOperations.InsertZalriViaKitIfNeeded(kit);
            // A second call with the same company and serial must not add another row, as the
            // Single below checks.
            BackupOperations.InsertZalriViaKitIfNeeded(kit);

            KitStruct stored = Assert.Single(BackupOperations.GetAllKitsForCompany(company.ID));
            Assert.Equal(serial, stored.CoordinatorSerialNumber);
            Assert.Equal("Excavator kit", stored.Comments);
            Assert.Equal(company.Name, stored.CompanyName);

            // Kits follow the coordinator: afterwards the same kit ID carries the new serial and
            // no second kit appears.
            BackupOperations.CoordinatorChanged(serial, newSerial);

            KitStruct changed = Assert.Single(BackupOperations.GetAllKitsForCompany(company.ID));
            Assert.Equal(stored.ID, changed.ID);
            Assert.Equal(newSerial, changed.CoordinatorSerialNumber);
        }

        [Fact]
        public void ScanForNewMachines_GivesAnUnnamedBackupTheMachineNamesOfItsXml()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            string machineName = TestData.Unique("Dozer");
            TakeBackup(company.ID, user.ID, DeviceTests.NewSerial(), machineName);
            BackupStruct backup = Assert.Single(BackupOperations.GetAllBackupsForCompany(company.ID));
            // Before the scan, no machine by this unique name is linked to any backup.
            Assert.Empty(BackupOperations.GetAllBackupsForMachine(machineName));

            BackupOperations.ScanForNewMachines();

            Assert.Equal(backup.ID, Assert.Single(BackupOperations.GetAllBackupsForMachine(machineName)).ID);
            Assert.DoesNotContain(BackupOperations.GetAllBackupsForMachine("Unused"), b => b.ID == backup.ID);
            // Machines come back as list-view items whose Text is the machine name and whose
            // second subitem is the Type attribute from the XML.
            Assert.Contains(BackupOperations.GetAllMachines(), m => m.Text == machineName && m.SubItems[1].Text == "Dozer");
        }

        [Fact]
        public void ErrorLogMachineControl_ComesBackWithItsFields()
        {
            int serial = DeviceTests.NewSerial();
            ErrorLogClass errorLog = new ErrorLogClass { CoordinatorSerial = serial, Version = "2.1.0", Message = TestData.Unique("Message"),
                StackTrace = "at Main()", Type = "System.IO.IOException" };

            BackupOperations.AddErrorLogMachineControl(errorLog);

            // The error-log list is shared with other tests, so the new entry is picked out by its
            // unique serial.
            ErrorLogClass stored = Assert.Single(AdministratorOperations.GetAllErrorLogs(), e => e.CoordinatorSerial == serial);
            Assert.Equal(new[] { "2.1.0", errorLog.Message, "at Main()", "System.IO.IOException" },
                new[] { stored.Version, stored.Message, stored.StackTrace, stored.Type });
            // InnerExceptionMessage was never set, so it must come back as null rather than as an
            // empty string.
            Assert.Null(stored.InnerExceptionMessage);
            // The upload time is set on storing and must lie within a minute of the current time,
            // compared in UTC.
            Assert.InRange((stored.TimeUpLoaded.UtcDateTime - DateTime.UtcNow).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
        }
    }
}
