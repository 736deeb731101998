/*
 * Stores measuring devices, links them to sites, and checks what site listings and ID lookups
 * return after updates to position, movement counts and documentation sync. It also backs up a
 * machine's files, uploads correction logs tied to a kit's serial, and uploads diagnostics logs,
 * then reads each back byte for byte. Helpers make random serials, files in fresh temp folders and
 * a device linked to a site, and BenchmarkTests reuses NewDevice. Every device is linked to a new
 * site of a new company, so each listing holds only that test's device.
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
    /// Positioning devices on sites, a machine's backed-up file history, correction logs and diagnostics uploads.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// Shared by tests that can run in parallel, so every call locks it, as Random is not
        /// thread-safe.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// A machine serial for one test (in the Int32 range, as machine IDs of debug logs are ints).
        /// </summary>
        internal static int NewSerial()
        {
            lock (random)
            {
                // The lower bound 100000000 keeps serials at nine or ten digits. The upper bound
                // is exclusive, so the result is at most int.MaxValue - 1.
                return random.Next(100000000, int.MaxValue);
            }
        }

        /// <summary>
        /// A file with the given bytes in a folder of its own.
        /// </summary>
        internal static string NewFile(string name, byte[] bytes)
        {
            // A new folder for each call lets two files with the same name exist at once, as the
            // backup test needs.
            string path = Path.Combine(NewFolder(), name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        internal static string NewFolder()
        {
            // TestData.Unique keeps each folder name distinct, and the full path of the created
            // folder is returned. The folders are not removed.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), TestData.Unique("DeviceTests"))).FullName;
        }

        internal static PositionSystemClass NewDevice(SiteClass site, SqlConnection connection)
        {
            // These fields are the ones the read-back tests compare: unit name, LastUnitID 7,
            // Gnss, version 1.2.3 and DualAntenna.
            PositionSystemClass device = new PositionSystemClass();
            device.CurrentDeviceOnUnitName = TestData.Unique("Unit");
            device.LastUnitID = 7;
            device.TypeOfPositionSystem = PositionSystemClass.TypeOfPositionSystemEnum.Gnss;
            device.SoftwareVersion = new Version(1, 2, 3);
            device.GnssType = PositionSystemClass.GNSSTypeEnum.DualAntenna;
            // The returned ID must be on the device before the link is made, because the link call
            // uses it.
            device.ID = SiteOperations.InsertOrUpdateMeasuringDevice(device, connection);
            // Links the device to the site under its unit name. GetAllPositionSystemsOnSite finds
            // the device through this link.
            SiteOperations.InsertLinkSiteMeasuringDevice(site.ID, device.ID, device.CurrentDeviceOnUnitName, connection);
            return device;
        }

        [Fact]
        public void MeasuringDevice_StoredTwiceUnderOneID_IsUpdatedAndListedOnceOnItsSite()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            SiteClass site = TestData.NewSite(company.ID);
            using (SqlConnection connection = TestData.OpenConnection())
            {
                PositionSystemClass device = NewDevice(site, connection);
                device.LastUserID = user.ID;
                device.SoftwareVersion = new Version(1, 2, 4);
                // A device whose ID is already set is expected to update that row and return the
                // same ID, not insert a second device.
                Assert.Equal(device.ID, SiteOperations.InsertOrUpdateMeasuringDevice(device, connection));

                // Single shows the second store added no row.
                PositionSystemClass listed = Assert.Single(SiteOperations.GetAllPositionSystemsOnSite(site, "Standard", connection));
                Assert.Equal(device.ID, listed.ID);
                Assert.Equal(device.CurrentDeviceOnUnitName, listed.CurrentDeviceOnUnitName);
                Assert.Equal(7, listed.LastUnitID);
                // LastUserName is expected to equal the Username of the user set as LastUserID.
                Assert.Equal(user.Username, listed.LastUserName);
                Assert.Equal(site.ID, listed.CurrentSiteID);
                Assert.Equal(PositionSystemClass.TypeOfPositionSystemEnum.Gnss, listed.TypeOfPositionSystem);
                // The version from the second store replaces 1.2.3.
                Assert.Equal(new Version(1, 2, 4), listed.SoftwareVersion);
                Assert.Equal(PositionSystemClass.GNSSTypeEnum.DualAntenna, listed.GnssType);
            }
        }

        [Fact]
        public void GnssPositionAndMovedCounts_SameDayAndNewDay_ComeBackAsStored()
        {
            CompanyClass company = TestData.NewCompany();
            SiteClass site = TestData.NewSite(company.ID);
            using (SqlConnection connection = TestData.OpenConnection())
            {
                PositionSystemClass device = NewDevice(site, connection);
                device.LongitudeGNSS = 11.5;
                device.LatitudeGNSS = 57.75;
                device.EllipsoidalHeightGNSS = 42.25;
                device.FixType = PositionSystemClass.FixTypeEnum.RtkFixed;
                device.MovedSinceRestart = 3;
                device.MovedThisDate = 10;
                device.NumberOfMovedAddedToday = 2;
                device.MovedLastSyncPeriod = 4;
                // The minute-by-minute list gets two timestamps here, and the later update adds a
                // third.
                device.MovedMinuteByMinuteSinceRestart.AddRange(new[] { DateTime.UtcNow, DateTime.UtcNow });
                SiteOperations.UpdateMeasuringDeviceGNSSPosition(device, false, connection);

                PositionSystemClass stored = PositionSystemOperations.GetPositionSystemFromID(device.ID, connection);
                Assert.Equal(device.CurrentDeviceOnUnitName, stored.CurrentDeviceOnUnitName);
                Assert.Equal(new double[] { 11.5, 57.75, 42.25 }, new[] { stored.LongitudeGNSS, stored.LatitudeGNSS, stored.EllipsoidalHeightGNSS });
                Assert.Equal(PositionSystemClass.FixTypeEnum.RtkFixed, stored.FixType);
                // The GNSS update leaves the software version at 1.2.3 from NewDevice.
                Assert.Equal(new Version(1, 2, 3), stored.SoftwareVersion);
                // MovedThisDate comes back as 12, which is 10 plus the 2 in
                // NumberOfMovedAddedToday. The other two counts come back as set.
                Assert.Equal(new byte[] { 3, 12, 4 }, new[] { stored.MovedSinceRestart, stored.MovedThisDate, stored.MovedLastSyncPeriod });
                Assert.Equal(2, stored.NumberOfMovedAddedToday);

                device.LongitudeGNSS = 11.625;
                device.FixType = PositionSystemClass.FixTypeEnum.RtkFloat;
                device.NumberOfMovedAddedToday = 0;
                device.MovedMinuteByMinuteSinceRestart.Add(DateTime.UtcNow);
                // The second update runs with true, after NumberOfMovedAddedToday was set to 0.
                SiteOperations.UpdateMeasuringDeviceGNSSPosition(device, true, connection);

                PositionSystemClass listed = Assert.Single(SiteOperations.GetAllPositionSystemsOnSite(site, "Standard", connection));
                // Only longitude changed, so latitude and height stay as the first update stored
                // them.
                Assert.Equal(new double[] { 11.625, 57.75, 42.25 }, new[] { listed.LongitudeGNSS, listed.LatitudeGNSS, listed.EllipsoidalHeightGNSS });
                Assert.Equal(PositionSystemClass.FixTypeEnum.RtkFloat, listed.FixType);
                // MovedThisDate stays 12 with 0 added this time. MovedToday is expected to be 3,
                // the number of entries now in MovedMinuteByMinuteSinceRestart.
                Assert.Equal(12, listed.MovedThisDate);
                Assert.Equal(3, listed.MovedToday);
            }
        }

        [Fact]
        public void SetPositionSystemDocumentationSynced_StampsTheSyncTime()
        {
            CompanyClass company = TestData.NewCompany();
            SiteClass site = TestData.NewSite(company.ID);
            using (SqlConnection connection = TestData.OpenConnection())
            {
                PositionSystemClass device = NewDevice(site, connection);
                // A device that was never synced has LastSyncedDocumentation at the default
                // DateTime.
                Assert.Equal(new DateTime(), PositionSystemOperations.GetPositionSystemFromID(device.ID, connection).LastSyncedDocumentation.UtcDateTime);

                SiteOperations.SetPositionSystemDocumentationSynced(device, connection);

                DateTime synced = PositionSystemOperations.GetPositionSystemFromID(device.ID, connection).LastSyncedDocumentation.UtcDateTime;
                // Duration makes the check symmetric, so the stamp may be up to a minute before or
                // after the local clock.
                Assert.InRange((synced - DateTime.UtcNow).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));
            }
        }

        [Fact]
        public void DocumentationChanged_IsTheLatestUploadOfThePlansAndDocumentationFiles()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            SiteClass site = TestData.NewSite(company.ID);
            using (SqlConnection connection = TestData.OpenConnection())
            {
                PositionSystemClass device = NewDevice(site, connection);
                // Before any plan or document upload, the site's creation time counts as the last
                // documentation change.
                Assert.Equal(site.TimeCreated.UtcDateTime, SiteOperations.GetAllPositionSystemsOnSite(site, "Standard", connection)[0].LastDocumentationChanged.UtcDateTime);
                // Syncing first lets the check below show that a later upload moves the change
                // time past the sync time.
                SiteOperations.SetPositionSystemDocumentationSynced(device, connection);

                // A plan uploaded through PlanTests' helper moves the change time to the plan's
                // upload time.
                PlanClass plan = PlanTests.UploadPlan(site, user.ID, new byte[] { 1 });
                PositionSystemClass stored = PositionSystemOperations.GetPositionSystemFromID(device.ID, connection);
                Assert.Equal(plan.TimeUploaded.UtcDateTime, stored.LastDocumentationChanged.UtcDateTime);
                Assert.True(stored.LastDocumentationChanged.UtcDateTime > stored.LastSyncedDocumentation.UtcDateTime);

                // Uploading a document moves it again, to the document's upload time.
                SiteOperations.CreateDocumentation(new[] { NewFile("report.pdf", new byte[] { 2 }) }, site, user);
                DocumentationClass documentation = SiteOperations.GetAllDocumentations(site.ID)[0];
                Assert.Equal(documentation.TimeUploaded.UtcDateTime, SiteOperations.GetAllPositionSystemsOnSite(site, "Standard", connection)[0].LastDocumentationChanged.UtcDateTime);
            }
        }

        [Fact]
        public void FileHistoryMachine_ListsEachBackupOfTheFileWithItsBytes()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            int serial = NewSerial();
            // Both backups are stored under this Windows-style relative name, and the history
            // lookup uses the same string.
            string name = @"Config\machine.cfg";
            using (SqlConnection connection = TestData.OpenConnection())
            {
                foreach (string content in new[] { "first", "second" })
                {
                    // Each content goes into its own new file, but both are backed up under one
                    // name and serial, giving a history of two.
                    string path = NewFile("machine.cfg", Encoding.UTF8.GetBytes(content));
                    BackupOperations.TakeBackup(company.ID, user.ID, serial, new[] { path }, new[] { name }, connection, false);
                }

                // The history comes back oldest first, so index 0 holds "first".
                FileInfoClass[] history = PositionSystemOperations.GetFileHistoryMachine(serial, name, connection);

                Assert.Equal(2, history.Length);
                Assert.All(history, h => Assert.Equal(user.ID, h.UserIDOfUploader));
                // Passes the array element by ref, so the call may change that entry in place.
                Assert.Equal("second", Encoding.UTF8.GetString(PositionSystemOperations.GetByteArrayBackUpFile(ref history[1], connection)));
                Assert.Equal("first", Encoding.UTF8.GetString(PositionSystemOperations.GetByteArrayBackUpFile(ref history[0], connection)));
            }
        }

        [Fact]
        public void CorrectionLog_UploadedGivesBackItsBytesAndIsExportedAsSerialDotDplf()
        {
            CompanyClass company = TestData.NewCompany();
            int serial = NewSerial();
            // Registers a kit with this serial for the company. The uploaded log is then expected
            // to carry that company's ID and name.
            BackupOperations.InsertZalriViaKitIfNeeded(new KitStruct { CompanyID = company.ID, CoordinatorSerialNumber = serial, Comments = "" });
            // Includes 0 and 255, so byte values at both ends must survive the round trip.
            byte[] bytes = { 1, 2, 3, 0, 255 };

            SiteOperations.UpLoadCorrectionLog(NewFile("log.dplf", bytes), serial);

            CorrectionLogClass log = Assert.Single(SiteOperations.GetCorrectionLogs(serial));
            Assert.Equal(company.ID, log.CompanyID);
            Assert.Equal(company.Name, log.CompanyName);
            Assert.Equal(bytes, SiteOperations.GetCorrectionLog(log, new ProgressbarHelper.ProgressWatcher()));
            string folder = NewFolder();
            // The export is expected under the coordinator serial with a .dplf extension, not
            // under the uploaded name log.dplf.
            SiteOperations.ExportCorrectionLog(folder, log, new ProgressbarHelper.ProgressWatcher());
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, serial + ".dplf")));
        }

        [Fact]
        public void CorrectionLogs_AreSeenByTheMachinesCompanyAndNotByAnother()
        {
            CompanyClass company = TestData.NewCompany();
            CompanyClass other = TestData.NewCompany();
            int serial = NewSerial();
            BackupOperations.InsertZalriViaKitIfNeeded(new KitStruct { CompanyID = company.ID, CoordinatorSerialNumber = serial, Comments = "" });
            byte[] bytes = { 9, 8, 7 };
            SiteOperations.UpLoadCorrectionLog(NewFile("log.dplf", bytes), serial);

            // The machine's company sees exactly one log, with the physical file loaded.
            CorrectionLogClass log = Assert.Single(SiteOperations.GetAllCorrectionLogsWhereCompanyHaveAccessRights(company.ID));
            Assert.Equal(serial, log.CoordinatorSerial);
            Assert.Equal(bytes, log.PhysicalFile);
            Assert.Equal(company.Name, log.CompanyName);
            // A company with no kit for this serial sees no logs.
            Assert.Empty(SiteOperations.GetAllCorrectionLogsWhereCompanyHaveAccessRights(other.ID));
        }

        [Fact]
        public void DiagnosticsUploads_GiveBackTheirBytes()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            int machineID = NewSerial();
            string name = TestData.Unique("Log");

            // The SBF is uploaded under a path with a folder, yet only name.sbf is expected as its
            // file name in the list.
            SiteOperations.UpLoadSBF(user.ID, machineID, Path.Combine("logs", name + ".sbf"), Encoding.UTF8.GetBytes("sbf data"), "1.0.2", "R-17");
            // The text log ends up in the same debug log list as the SBF.
            AdministratorOperations.AddDebugLog(machineID, name + ".txt", Encoding.UTF8.GetBytes("debug text"));
            long harvesterLogID = SiteOperations.InsertDebugLogsHarvester(machineID, "harvester text");

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // Debug logs of all machines are read, so filtering by this test's machine ID
                // leaves its two uploads, expected in upload order.
                DebugLogStruct[] logs = AdministratorOperations.GetDebugLogs(new ProgressbarHelper.ProgressWatcher(), connection)
                    .Where(l => l.MachineID == machineID).ToArray();
                Assert.Equal(new[] { name + ".sbf", name + ".txt" }, logs.Select(l => l.FileName));
                // Message is expected to hold the uploaded bytes as text.
                Assert.Equal(new[] { "sbf data", "debug text" }, logs.Select(l => l.Message));

                // Harvester logs are read from their own list, and the ID returned by the insert
                // picks out this test's entry.
                DebugLogStruct harvesterLog = Assert.Single(AdministratorOperations.GetDebugLogsHarvester(new ProgressbarHelper.ProgressWatcher(), connection),
                    l => l.ID == harvesterLogID);
                Assert.Equal(machineID, harvesterLog.MachineID);
                Assert.Equal("harvester text", harvesterLog.Message);
            }
        }
    }
}
