/*
 * Tests HardwareOperations against the database: hardware setups with their culture names, field
 * computers when first seen, their serials and statistics, licence changes with payment and owner
 * history, and sensors. Each test instance gets a new company and a user in it. Field computers
 * are keyed by a unique text used as the MAC, so tests don't see each other's rows.
 * SeeFieldComputer reports a computer and FindLicense looks up its licence row. Most licence tests
 * call SeeFieldComputer first, so that FindLicense has a row to find.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using ClassDefinitions;
using Xunit;
using ZalriVia.Settings;
using ComputerType = HardwareMethods.HardwareMethods.ComputerType;
using LicenseTypes = ClassDefinitions.PositionSystemComputerLicenseClass.LicenseTypes;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    public class HardwareTests
    {
        /// <summary>
        /// Field initializers run before the constructor body, so company is already set when the
        /// constructor makes the user with its ID.
        /// </summary>
        private readonly CompanyClass company = TestData.NewCompany();
        private readonly UserClass user;

        public HardwareTests()
        {
            user = TestData.NewUser(company.ID);
        }

        /// <summary>
        /// Builds and stores a Kit setup owned by the test's company. It has English and Norwegian
        /// names, one part number, one sub-unit, the user as contact and one new supporting
        /// document. InsertOrUpdateHardwareSetup gives it its ID.
        /// </summary>
        private HardwareSetupClass NewSetup()
        {
            HardwareSetupClass setup = new HardwareSetupClass();
            setup.HardwareSetupType = HardwareSetupClass.HardwareSetupTypeEnum.Kit;
            setup.CompanyOwner = company;
            setup.CreatedByUserID = user.ID;
            setup.NameCulture.Add(ZalriViaProgramSettings.English, "Kit");
            setup.NameCulture.Add("nb-NO", "Sett");
            setup.PartNumbers.Add(7, "PN-7");
            setup.SubUnits = new[] { new HardwareSetupClass { ID = 14 } };
            setup.ContactPersons = new[] { user };
            setup.SupportingDocuments = new[] { new FileInfoClass { IsNew = true, FileName = @"C:\docs\manual.pdf", ByteArray = new byte[] { 1, 2 } } };
            HardwareOperations.InsertOrUpdateHardwareSetup(setup);
            return setup;
        }

        private static HardwareSetupClass FindSetup(long id)
        {
            // Searches every setup listed with "en" as the language argument; it returns null when
            // the ID is missing, so a later property access fails the test.
            return Array.Find(HardwareOperations.GetAllHardwareSetups("en"), s => s.ID == id);
        }

        private LicenseTypes SeeFieldComputer(string mac, ComputerType computerType, long coordinatorSerial)
        {
            using (SqlConnection connection = TestData.OpenConnection())
            {
                // Reports the computer as the test's user under the given coordinator serial and
                // returns the licence type the call answers with.
                return HardwareOperations.GetComputerLicenseFromFieldComputer(mac, computerType, connection, user, coordinatorSerial);
            }
        }

        private static PositionSystemComputerLicenseClass FindLicense(long companyID, string mac)
        {
            // Array.Find returns the first licence, among those listed for that company, whose
            // Uniqueidentifier is the MAC, or null.
            return Array.Find(HardwareOperations.GetLicensesForCompany(companyID), l => l.Uniqueidentifier == mac);
        }

        [Fact]
        public void HardwareSetup_NewIsReadBackWithDetails_AndExistingIsUpdated()
        {
            HardwareSetupClass setup = NewSetup();
            Assert.NotEqual(0, setup.ID);

            HardwareSetupClass stored = FindSetup(setup.ID);
            Assert.Equal(HardwareSetupClass.HardwareSetupTypeEnum.Kit, stored.HardwareSetupType);
            Assert.Equal(company.Name, stored.CompanyOwner.Name);
            Assert.Equal(user.ID, stored.CreatedByUserID);
            Assert.Equal("Sett", stored.NameCulture["nb-NO"]);

            using (SqlConnection connection = TestData.OpenConnection())
            {
                HardwareSetupClass visible = Assert.Single(HardwareOperations.GetAllHardwareSetupsWhereCompanyHaveAccessrights("en", company.ID, connection));
                Assert.Equal(setup.ID, visible.ID);
                Assert.Equal(company.ID, visible.CompanyOwner.ID);
                Assert.Equal("Kit", visible.NameCulture[ZalriViaProgramSettings.English]);
            }

            // Only the ID is set, so the part number and owner name read here must come from the
            // database.
            HardwareSetupClass details = HardwareOperations.AddAllHardwareSetupDetails(new HardwareSetupClass { ID = setup.ID });
            Assert.Equal("PN-7", details.PartNumbers[7]);
            Assert.Equal(company.Name, details.CompanyOwner.Name);

            setup.HardwareSetupType = HardwareSetupClass.HardwareSetupTypeEnum.Accessory;
            // Calling the insert again with the ID now set changes the stored row rather than
            // adding one, as the reread type shows.
            HardwareOperations.InsertOrUpdateHardwareSetup(setup);
            Assert.Equal(HardwareSetupClass.HardwareSetupTypeEnum.Accessory, HardwareOperations.AddAllHardwareSetupDetails(new HardwareSetupClass { ID = setup.ID }).HardwareSetupType);
        }

        [Fact]
        public void HardwareSetupName_ComesInTheUICulture_ElseInEnglish()
        {
            HardwareSetupClass setup = NewSetup();
            // The UI culture belongs to the thread and is restored in finally, so a failing
            // assertion does not leave Norwegian or German set for later tests on that thread.
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("nb-NO");
                Assert.Equal("Sett", FindSetup(setup.ID).DisplayName);
                // No de-DE name was stored, so DisplayName falls back to the English "Kit".
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.Equal("Kit", FindSetup(setup.ID).DisplayName);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }

        [Fact]
        public void FieldComputer_SerialAndNMEAStatisticsAreStored()
        {
            string mac = TestData.Unique("MAC");
            SeeFieldComputer(mac, ComputerType.DesktopIndustrial, 1);
            string serial = TestData.Unique("SN");
            HardwareOperations.SetComputerSerial(mac, serial);

            HardwareClass hardware = Array.Find(HardwareOperations.GetAllHardware("en"), h => h.UniqueID == mac);
            Assert.Equal(serial, hardware.SerialNumber);
            // The test expects setup 14 and sensor status for a computer just seen as an
            // industrial desktop.
            Assert.Equal(14, hardware.HardwareSetup.ID);
            Assert.Equal(HardwareClass.StatusEnum.Sensor, hardware.Status);

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // 4242 is passed as the coordinator, and the licence row then shows it as
                // LastCoordinator in place of the 1 given when the computer was seen.
                HardwareOperations.SetNoNMEAStatistics(mac, connection, 4242, new[] { 12.5, 30.0 }, "1.2.3", "Rover1");
            }
            Assert.Equal(4242, FindLicense(company.ID, mac).LastCoordinator);
        }

        [Fact]
        public void FieldComputer_FirstSeenStaysUnlicensed_UntilItsLicenceIsChanged()
        {
            string mac = TestData.Unique("MAC");
            Assert.Equal(LicenseTypes.ZalriViaUnLicensed, SeeFieldComputer(mac, ComputerType.Tablet, 100));
            // A second sighting of the same MAC must not grant a licence by itself.
            Assert.Equal(LicenseTypes.ZalriViaUnLicensed, SeeFieldComputer(mac, ComputerType.Tablet, 100));

            PositionSystemComputerLicenseClass license = FindLicense(company.ID, mac);
            license.CurrentLicense = LicenseTypes.ZalriViaBasic;
            HardwareOperations.ChangeLicense(license, user);

            // Only after ChangeLicense does the next sighting answer Basic.
            Assert.Equal(LicenseTypes.ZalriViaBasic, SeeFieldComputer(mac, ComputerType.Tablet, 100));
        }

        [Fact]
        public void ChangedLicence_IsReadBackWithItsLevelPaymentAndNewOwner()
        {
            string mac = TestData.Unique("MAC");
            SeeFieldComputer(mac, ComputerType.LaptopSetUpToDG, 100);
            PositionSystemComputerLicenseClass license = FindLicense(company.ID, mac);
            Assert.Equal(LicenseTypes.ZalriViaUnLicensed, license.CurrentLicense);
            Assert.Equal(company.Name, license.CompanyOwnerName);
            Assert.Equal(company.ID, license.CompanyRenter);
            // The coordinator serial given when the computer was seen is read back as
            // LastCoordinator.
            Assert.Equal(100, license.LastCoordinator);

            license.CurrentLicense = LicenseTypes.ZalriViaProfessional;
            license.RentalKit = true;
            HardwareOperations.ChangeLicense(license, user);
            CompanyClass newOwner = TestData.NewCompany();
            // The licence is then looked up under the new owner's ID, so the owner change must
            // move it to that company.
            HardwareOperations.InsertOwnerChangeWhenChaningLicense(newOwner.ID, license, user);

            PositionSystemComputerLicenseClass changed = FindLicense(newOwner.ID, mac);
            Assert.Equal(LicenseTypes.ZalriViaProfessional, changed.CurrentLicense);
            Assert.True(changed.RentalKit);
            Assert.Equal(newOwner.ID, changed.CompanyOwner);
            Assert.Equal(newOwner.Name, changed.CompanyOwnerName);
            // Exactly one payment row must exist: the change to Professional, together with the
            // user who made it.
            PositionSystemComputerLicenseClass.PaymentHistory payment = Assert.Single(changed.PaymentHistories);
            Assert.Equal(LicenseTypes.ZalriViaProfessional, payment.LevelPaidFor);
            Assert.Equal(user.ID, payment.ChangedByUserID);
            Assert.Equal(user.Username, payment.UserNameChanged);
        }

        [Fact]
        public void ChangedLicence_OfAComputerThatDoesNotExist_RecordsNoPayment()
        {
            PositionSystemComputerLicenseClass license = new PositionSystemComputerLicenseClass();
            // The ID is at least 10^12 plus a random int. The test counts on no hardware row
            // having it, then checks the payment history table directly.
            license.HardwareID = 1000000000000L + new Random().Next();
            license.CurrentLicense = LicenseTypes.ZalriViaBasic;
            HardwareOperations.ChangeLicense(license, user);

            using (SqlConnection connection = TestData.OpenConnection())
            using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM LicensePayHistory WHERE HardwareID = @hardwareID", connection))
            {
                command.Parameters.AddWithValue("@hardwareID", license.HardwareID);
                Assert.Equal(0L, (long)command.ExecuteScalar());
            }
        }

        [Fact]
        public void Sensor_StoredTwiceUnderOneSerial_IsUpdatedNotDoubled_AndShowsItsFinalControl()
        {
            // Random.Next(1, int.MaxValue) keeps the serial positive and unlikely to clash with
            // other runs.
            int serial = new Random().Next(1, int.MaxValue);
            HardwareOperations.InsertOrUpdateSensor(serial, new DateTime(2024, 1, 2, 3, 4, 5), (short)SensorClass.SensorTypeEnum.Boom);
            // Before any final control, the sensor shows -1 as its case number.
            Assert.Equal(-1, HardwareOperations.GetAllSensors().Find(s => s.SerialNumber == serial).CaseNumber);

            HardwareOperations.InsertOrUpdateSensor(serial, new DateTime(2024, 2, 2), (short)SensorClass.SensorTypeEnum.Arm);
            // The L suffix makes the sum long, so a serial near int.MaxValue, such as
            // 2,000,000,000, gives 3,000,000,000 without overflow.
            long caseNumber = serial + 1000000000L;
            HardwareOperations.InsertZalriViaFinalControl(caseNumber, 1, serial, 2, 3, 4, "PC-1");

            // Single proves the second InsertOrUpdateSensor updated the row under this serial,
            // taking the Arm type, instead of adding a second sensor.
            SensorClass sensor = Assert.Single(HardwareOperations.GetAllSensors().FindAll(s => s.SerialNumber == serial));
            Assert.Equal(SensorClass.SensorTypeEnum.Arm, sensor.SensorType);
            Assert.Equal(caseNumber, sensor.CaseNumber);
        }
    }
}
