/*
 * Adds firmware versions with their files, lists them by model, writes their files to disk in
 * sequence, and records a rover's firmware upgrades. It also checks per-country statistics and the
 * download of stored machine installers. Firmware rows are shared with other tests, so each test
 * finds its own by a unique version string or ID rather than counting the whole list. Files are
 * written to temp folders, and files written back are deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using ClassDefinitions;
using Xunit;
using ZalriVia.GnssPositioning;
using ZalriViaIOMethods;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Firmware, administrator statistics and the machine-installer download of
    /// AdministratorOperations. In the collection of the other tests that store machine
    /// installers, as each of them needs its own installer to be the newest for a moment.
    /// </summary>
    [Collection("Machine installers")]
    public class FirmwareAdminTests
    {
        /// <summary>
        /// Writes the bytes under a unique .bin name, so the test can match the written file to
        /// this one. NumberInSequence decides the file's place in the output.
        /// </summary>
        private static FileStruct NewFirmwareFile(string folder, short numberInSequence, byte[] bytes)
        {
            FileStruct file = new FileStruct();
            file.Name = TestData.Unique("Firmware") + ".bin";
            file.NumberInSequence = numberInSequence;
            file.FullPath = Path.Combine(folder, file.Name);
            File.WriteAllBytes(file.FullPath, bytes);
            return file;
        }

        /// <summary>
        /// Adds a firmware with the given files and gives back its ID.
        /// </summary>
        private static long AddFirmware(GnssRoverComponentId model, string version, params FileStruct[] files)
        {
            AdministratorOperations.AddNewFirmwareUpgrade(model, version, files, FirmwareClass.ImportanceEnum.Critical);
            // Single relies on the version being unique, which every caller gets from
            // TestData.Unique.
            return AdministratorOperations.GetAllFirmwares().Single(f => f.VersionNumber == version).ID;
        }

        [Fact]
        public void AddedFirmwareIsListed()
        {
            string version = TestData.Unique("1.0.");
            // No files are needed for a firmware to be listed.
            long id = AddFirmware(GnssRoverComponentId.Antenna, version);

            FirmwareClass firmware = AdministratorOperations.GetAllFirmwares().Single(f => f.ID == id);
            Assert.Equal(GnssRoverComponentId.Antenna, firmware.HardwareModel);
            Assert.Equal(FirmwareClass.ImportanceEnum.Critical, firmware.Importance);
            // The upload time must lie within five minutes of now, in either direction.
            Assert.True((DateTime.UtcNow - firmware.TimeUpLoaded.UtcDateTime).Duration() < TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void FirmwareListForOneModelLeavesOutTheOthers()
        {
            long receiver = AddFirmware(GnssRoverComponentId.Receiver, TestData.Unique("2.0."));
            long modem = AddFirmware(GnssRoverComponentId.Modem, TestData.Unique("3.0."));

            // Both models were just added, and the modem firmware must be left out of the receiver
            // list.
            FirmwareClass[] forReceiver = AdministratorOperations.GetAllFirmwaresForModel(GnssRoverComponentId.Receiver);

            Assert.Contains(forReceiver, f => f.ID == receiver && f.HardwareModel == GnssRoverComponentId.Receiver);
            Assert.DoesNotContain(forReceiver, f => f.ID == modem);
        }

        [Fact]
        public void FirmwareFilesAreWrittenInSequenceWithTheirBytes()
        {
            string folder = PlanTests.NewFolder();
            FileStruct second = NewFirmwareFile(folder, 2, new byte[] { 2, 2 });
            // The files are added second first, so the sorted output below shows that sequence,
            // not the order of adding, decides the order.
            FileStruct first = NewFirmwareFile(folder, 1, new byte[] { 1 });
            FirmwareClass firmware = new FirmwareClass();
            firmware.HardwareModel = GnssRoverComponentId.Modem;
            firmware.ID = AddFirmware(firmware.HardwareModel, TestData.Unique("4.0."), second, first);

            // Only ID and HardwareModel are set on this firmware object before its files are
            // written.
            FileStruct[] written = AdministratorOperations.GetFirmwareFiles(firmware, new ProgressbarHelper.ProgressWatcher());

            Assert.Equal(new[] { first.Name, second.Name }, written.Select(f => f.Name));
            Assert.Equal(new short[] { 1, 2 }, written.Select(f => f.NumberInSequence));
            // Each written file must hold exactly the bytes of the file with the same sequence
            // number.
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(written[0].FullPath));
            Assert.Equal(new byte[] { 2, 2 }, File.ReadAllBytes(written[1].FullPath));
            // Removes the written files from disk.
            foreach (FileStruct file in written)
            {
                File.Delete(file.FullPath);
            }
        }

        [Fact]
        public void FirmwareUpgradeOfARoverIsRecorded()
        {
            // Two components with their current versions describe the upgraded rover.
            Dictionary<GnssRoverComponent, GnssRoverComponentInformation> information = new Dictionary<GnssRoverComponent, GnssRoverComponentInformation>();
            information[GnssRoverComponent.Receiver] = new GnssRoverComponentInformation { ComponentId = GnssRoverComponentId.Receiver, CurrentFirmwareVersion = "5.1" };
            information[GnssRoverComponent.Modem] = new GnssRoverComponentInformation { ComponentId = GnssRoverComponentId.Modem, CurrentFirmwareVersion = "5.2" };

            string rover = TestData.Unique("Rover");
            // A unique rover serial lets the query below find only this upgrade.
            AdministratorOperations.FirmwareUpgraded(rover, information);

            using (SqlConnection connection = TestData.OpenConnection())
            using (SqlCommand command = new SqlCommand("SELECT l.HardwareModel, l.FirmwareVersionNumber, u.TimeUpgraded FROM FirmwareUpgrades u " +
                "JOIN FirmwareUpgradeList l ON l.FirmwareUpgradeID = u.ID WHERE u.RoverSerialNumber = @rover ORDER BY l.HardwareModel", connection))
            {
                command.Parameters.AddWithValue("@rover", rover);
                List<string> rows = new List<string>();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(reader.GetInt16(0) + " " + reader.GetString(1));
                        // The upgrade time must be within a minute of the local UTC clock.
                        Assert.InRange(reader.GetDateTime(2), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                    }
                }
                // Rows are ordered by HardwareModel, which is read as a 16-bit integer. The
                // receiver's 5.1 row is expected before the modem's 5.2.
                Assert.Equal(new[] { "1 5.1", "2 5.2" }, rows);
            }
        }

        [Fact]
        public void StatisticsCountTheRowsOfACountry()
        {
            CompanyClass company = TestData.NewCompany();
            // A unique country keeps this company's counts apart from every other company's in the
            // statistics.
            company.Country = TestData.Unique("Country");
            CompanyOperations.UpdateCompany(company);
            UserClass user = TestData.NewUser(company.ID);
            SiteClass site = TestData.NewSite(company.ID);
            PlanTests.UploadPlan(site, user.ID, new byte[] { 1 });

            using (SqlConnection connection = TestData.OpenConnection())
            {
                Assert.Contains(company.Country, AdministratorOperations.GetAllCountryCodesListedInCompanies(connection));

                string[][] info = AdministratorOperations.GetDataBaseAndServerInfo(connection);
                // The info must also contain a database size row.
                Assert.Contains(info, row => row[1] == "Database ZalriViaOfficeDatabase" && row[2].StartsWith("Size "));
                string[] counts = info.Where(row => row[0] == company.Country).Select(row => row[2]).ToArray();
                // Users, average seconds, companies, sites, plans, documentations, backups, kits.
                Assert.Equal(8, counts.Length);
                // Index 1, the average seconds, is skipped because this test doesn't control it.
                // The rest expect one user, company, site and plan, and no documentations, backups
                // or kits.
                Assert.Equal(new[] { "1", "1", "1", "1", "0", "0", "0" }, counts.Where((c, i) => i != 1));
            }
        }

        [Fact]
        public void MachineInstallerIsWrittenToTheUpdateFile()
        {
            string folder = PlanTests.NewFolder();
            // Runs once for each installer kind, regular Windows and the other.
            foreach (bool regularWindows in new[] { true, false })
            {
                long updateID = 0;
                Version newest = SoftwareUpdateOperationsZalriViaMachines.GetNewestVersionNumberForUpdateThroughDPOffice(ref updateID, regularWindows);
                // Just above the newest stored one, so that it becomes the newest.
                Version version = new Version(newest.Major, newest.Minor, Math.Max(newest.Build, 0), Math.Max(newest.Revision, 0) + 1);
                // A new GUID gives bytes unique to this run to compare with the download.
                byte[] bytes = Guid.NewGuid().ToByteArray();
                string file = Path.Combine(folder, "installer.zip");
                File.WriteAllBytes(file, bytes);
                SoftwareUpdateOperationsZalriViaMachines.InsertOfficeUpdate(version, file, regularWindows);
                // updateID is passed by ref. The download below uses the value it holds after this
                // call, and the bytes written must be this installer's.
                Assert.Equal(version, SoftwareUpdateOperationsZalriViaMachines.GetNewestVersionNumberForUpdateThroughDPOffice(ref updateID, regularWindows));

                FileStruct[] written = AdministratorOperations.GetZalriViaSoftwareUpdateFiles(updateID, 1, new ProgressbarHelper.ProgressWatcher(), regularWindows);

                Assert.Equal(bytes, File.ReadAllBytes(written.Single().FullPath));
                // Deletes the written installer file.
                File.Delete(written.Single().FullPath);
            }
        }
    }
}
