/*
 * Exercises benchmark storage, accuracy standards, device-to-standard links, accuracy tests and
 * per-site report rules against a live database through DocumentationOperations and
 * SiteOperations. Each test makes its own company and site through TestData, so its queries never
 * pick up rows written by other tests. It then checks what the read methods return after the write
 * methods ran. Small helpers derive every stored value from one number and flatten objects into
 * arrays, so one Assert.Equal compares all columns and a swapped column shows as a mismatch.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using ClassDefinitions;
using Xunit;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Benchmarks, accuracy standards, accuracy tests and report rules.
    /// </summary>
    public class BenchmarkTests
    {
        /// <summary>
        /// Used by helpers that may run while other test classes run in parallel, so every use is
        /// under a lock, as Random is not thread-safe.
        /// </summary>
        static readonly Random random = new Random();

        /// <summary>
        /// Easting and Height are derived from Northing by +1 and +2, so 100.5 gives 101.5 and
        /// 102.5. CreatedByUserID is always 7 and Official always true, which the read-back
        /// assertions expect.
        /// </summary>
        static BenchmarkClass Benchmark(string name, double northing, bool active)
        {
            return new BenchmarkClass { Name = name, Northing = northing, Easting = northing + 1, Height = northing + 2,
                CreatedByUserID = 7, Official = true, Active = active };
        }

        /// <summary>
        /// The expected arrays in the tests must follow this column order. ID is left out, so a
        /// comparison does not depend on the key the database assigned.
        /// </summary>
        static object[] Values(BenchmarkClass b)
        {
            return new object[] { b.SiteID, b.Name, b.Northing, b.Easting, b.Height, b.CreatedByUserID, b.Official, b.Active };
        }

        /// <summary>
        /// Each limit is offset from approved by a different amount, so 0.02 gives 0.021, 0.03 and
        /// 0.031. A read-back that swapped horizontal and vertical, or approved and questionable,
        /// would then not match. The insert's return value becomes the ID that later reads compare
        /// against.
        /// </summary>
        static BenchmarkAccuracyClass NewStandard(long companyID, string name, double approved)
        {
            BenchmarkAccuracyClass standard = new BenchmarkAccuracyClass(name);
            standard.CompanyID = companyID;
            standard.ApprovedHorisontal = approved;
            standard.ApprovedVertical = approved + 0.001;
            standard.QuestionableHorisontal = approved + 0.01;
            standard.QuestionableVertical = approved + 0.011;
            standard.ID = DocumentationOperations.InsertBenchMarkAccuracy(standard);
            return standard;
        }

        static object[] Values(BenchmarkAccuracyClass a)
        {
            return new object[] { a.ID, a.CompanyID, a.Name, a.ApprovedHorisontal, a.ApprovedVertical, a.QuestionableHorisontal,
                a.QuestionableVertical };
        }

        /// <summary>
        /// Adds the random int to one billion in long arithmetic, giving values from 1000000000 to
        /// 1000000000 + int.MaxValue - 1, a range that needs a long.
        /// </summary>
        static long NewDeviceID()
        {
            lock (random) return 1000000000L + random.Next();
        }

        /// <summary>
        /// Opens and disposes a connection for each lookup. It always passes "Machine" and a fresh
        /// unique name, and StandardOfDeviceOnSite shows a newly made standard is created under
        /// that name.
        /// </summary>
        static BenchmarkAccuracyClass StandardOfDevice(long deviceID, SiteClass site)
        {
            using (SqlConnection connection = TestData.OpenConnection())
                return DocumentationOperations.GetBenchmarkAccuracyFromMachineIDNameAndSiteID("Machine", site, deviceID,
                    TestData.Unique("Standard"), connection);
        }

        [Fact]
        public void InsertAndReadBenchmarks()
        {
            SiteClass site = TestData.NewSite(TestData.NewCompany().ID);
            // Uses the insert paths in turn: a batch with a site ID, a single benchmark carrying
            // its own SiteID, and InsertOrUpdateBenchMarkAccuracy with true and a site ID. The
            // test expects that last call to insert a new row.
            DocumentationOperations.InsertBenchmarks(new[] { Benchmark("First", 100.5, true), Benchmark("Second", 200, false) }, site.ID);
            BenchmarkClass third = Benchmark("Third", 300, true);
            third.SiteID = site.ID;
            DocumentationOperations.InsertBenchMark(third);
            DocumentationOperations.InsertOrUpdateBenchMarkAccuracy(Benchmark("Fourth", 400, true), true, site.ID);

            // false asks for inactive benchmarks as well, so "Second" is listed. The four names
            // come back in insertion order.
            BenchmarkClass[] all = SiteOperations.GetAllBenchmarks(site.ID, false);
            Assert.Equal(new[] { "First", "Second", "Third", "Fourth" }, all.Select(b => b.Name));
            // Traces the helper: northing 100.5 is stored with easting 101.5, height 102.5 and
            // creator 7 as a long.
            Assert.Equal(new object[] { site.ID, "First", 100.5, 101.5, 102.5, 7L, true, true }, Values(all[0]));
            Assert.False(all[1].Active);

            // GetOneBenchmark is expected to return the site's first benchmark.
            using (SqlConnection connection = TestData.OpenConnection())
                Assert.Equal(all[0].ID, SiteOperations.GetOneBenchmark(site.ID, connection).ID);
        }

        [Fact]
        public void UpdateBenchmarks()
        {
            SiteClass site = TestData.NewSite(TestData.NewCompany().ID);
            SiteClass otherSite = TestData.NewSite(site.CompanyID);
            DocumentationOperations.InsertBenchmarks(new[] { Benchmark("One", 1, true), Benchmark("Two", 2, true) }, site.ID);
            BenchmarkClass[] stored = SiteOperations.GetAllBenchmarks(site.ID, false);

            BenchmarkClass edited = Benchmark("One edited", 11, false);
            edited.ID = stored[0].ID;
            // With false and site ID 0, the call is expected to update the row found by its ID.
            // The benchmark therefore stays on its original site, although edited.SiteID was never
            // set.
            DocumentationOperations.InsertOrUpdateBenchMarkAccuracy(edited, false, 0);
            BenchmarkClass moved = Benchmark("Two moved", 22, true);
            moved.ID = stored[1].ID;
            moved.SiteID = otherSite.ID;
            // The benchmark's SiteID moves it to otherSite. The second argument shows up as
            // CreatedByUserID 9 instead of the helper's 7.
            DocumentationOperations.UpdateBenchMark(moved, 9);

            // Assert.Single shows the update changed the row in place rather than adding one. The
            // move took the second benchmark away from this site instead of copying it.
            BenchmarkClass one = Assert.Single(SiteOperations.GetAllBenchmarks(site.ID, false));
            Assert.Equal(new object[] { site.ID, "One edited", 11.0, 12.0, 13.0, 7L, true, false }, Values(one));
            BenchmarkClass two = Assert.Single(SiteOperations.GetAllBenchmarks(otherSite.ID, false));
            Assert.Equal(new object[] { otherSite.ID, "Two moved", 22.0, 23.0, 24.0, 9L, true, true }, Values(two));
        }

        [Fact]
        public void DeletedBenchmarkIsNoLongerListedAndInactiveIsLeftOutWhenOnlyActiveAsked()
        {
            SiteClass site = TestData.NewSite(TestData.NewCompany().ID);
            DocumentationOperations.InsertBenchmarks(new[] { Benchmark("Kept", 1, true), Benchmark("Inactive", 2, false),
                Benchmark("Deleted", 3, true) }, site.ID);

            // Index 2 is "Deleted", because the list keeps insertion order.
            SiteOperations.DeleteBenchmark(new[] { SiteOperations.GetAllBenchmarks(site.ID, false)[2] });

            Assert.Equal(new[] { "Kept", "Inactive" }, SiteOperations.GetAllBenchmarks(site.ID, false).Select(b => b.Name));
            // true leaves out the inactive benchmark as well as the deleted one.
            Assert.Equal(new[] { "Kept" }, SiteOperations.GetAllBenchmarks(site.ID, true).Select(b => b.Name));
        }

        [Fact]
        public void AccuracyStandards_UpdatedStandardGivesBackItsNewValues()
        {
            CompanyClass company = TestData.NewCompany();
            BenchmarkAccuracyClass standard = NewStandard(company.ID, TestData.Unique("Standard"), 0.02);

            // A new company has only this standard, so Single holds. The list read and the read by
            // ID must both agree with the inserted values.
            Assert.Equal(Values(standard), Values(Assert.Single(DocumentationOperations.GetBenchmarkAccuracys(company.ID))));
            Assert.Equal(Values(standard), Values(DocumentationOperations.GetBenchmarkAccuracyFromID(standard.ID)));

            standard.Name = TestData.Unique("Renamed");
            standard.ApprovedHorisontal = 0.1;
            standard.ApprovedVertical = 0.2;
            standard.QuestionableHorisontal = 0.3;
            standard.QuestionableVertical = 0.4;
            // The name and all four limits change, so every column of the update is checked.
            DocumentationOperations.UpdateBenchMarkAccuracy(standard);

            Assert.Equal(Values(standard), Values(DocumentationOperations.GetBenchmarkAccuracyFromID(standard.ID)));
            Assert.Equal(Values(standard), Values(Assert.Single(DocumentationOperations.GetBenchmarkAccuracys(company.ID))));
        }

        [Fact]
        public void StandardOfDeviceOnSite()
        {
            SiteClass site = TestData.NewSite(TestData.NewCompany().ID);
            long deviceID = NewDeviceID();

            // A company with no standard gets one, made under the given name.
            BenchmarkAccuracyClass made = StandardOfDevice(deviceID, site);
            // The standard just made is the company's only one. Its values, including the
            // generated ID, must match the list entry.
            Assert.Equal(Values(made), Values(Assert.Single(DocumentationOperations.GetBenchmarkAccuracys(site.CompanyID))));

            // Now a second standard exists, so the device's result depends on the link rather than
            // on what the company has.
            BenchmarkAccuracyClass linked = NewStandard(site.CompanyID, TestData.Unique("Linked"), 0.04);
            DocumentationOperations.InsertLinkMeasuringDeviceBenchmarkAccuracy("Machine", site.ID, linked.ID, deviceID);
            Assert.Equal(Values(linked), Values(StandardOfDevice(deviceID, site)));
            // On another site with no link of its own, the device keeps the standard linked elsewhere.
            Assert.Equal(linked.ID, StandardOfDevice(deviceID, TestData.NewSite(site.CompanyID)).ID);
        }

        [Fact]
        public void DeviceWithNoLinkedStandardGetsOneOfTheCompanysAndTheLinkIsStored()
        {
            SiteClass site = TestData.NewSite(TestData.NewCompany().ID);
            // The B and A prefixes make the later standard's name sort before this one's.
            // Insertion order and name order therefore differ here.
            BenchmarkAccuracyClass only = NewStandard(site.CompanyID, "B" + TestData.Unique("Standard"), 0.03);
            long deviceID = NewDeviceID();

            // The first lookup for an unlinked device returns the company's only standard, and the
            // test title says the link is stored.
            Assert.Equal(Values(only), Values(StandardOfDevice(deviceID, site)));

            // A standard that comes first in the company's list now is what a device with no link gets.
            BenchmarkAccuracyClass first = NewStandard(site.CompanyID, "A" + TestData.Unique("Standard"), 0.05);
            // A new device ID has no link, so it gets the standard that now comes first in the
            // list.
            Assert.Equal(first.ID, StandardOfDevice(NewDeviceID(), site).ID);
            // The earlier device still gets its stored standard, not the new first one.
            Assert.Equal(only.ID, StandardOfDevice(deviceID, site).ID);
        }

        [Fact]
        public void AccuracyTests()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            SiteClass site = TestData.NewSite(company.ID);
            DocumentationOperations.InsertBenchmarks(new[] { Benchmark("Benchmark", 10, true) }, site.ID);
            BenchmarkClass benchmark = SiteOperations.GetAllBenchmarks(site.ID, false)[0];
            BenchmarkAccuracyClass standard = NewStandard(company.ID, TestData.Unique("Standard"), 0.02);
            long deviceID;
            // A real device row is needed, so this borrows DeviceTests.NewDevice. That helper also
            // sets LastUnitID to 7, the value expected on the stored test.
            using (SqlConnection connection = TestData.OpenConnection())
                deviceID = DeviceTests.NewDevice(site, connection).ID;
            // Linking the device to the standard makes the inserted test carry this standard's ID.
            DocumentationOperations.InsertLinkMeasuringDeviceBenchmarkAccuracy("Machine", site.ID, standard.ID, deviceID);

            BenchmarkTestClass test = new BenchmarkTestClass { BenchMarkID = benchmark.ID, PositionSystemID = deviceID, UserID = user.ID,
                OffsetVerticalInMeters = 0.025, OffsetHorisontalInMeters = -0.01, MachineControlMachineName = "Excavator",
                MachineControlBucketName = "Bucket" };
            // Taken from GeneralOperations' clock one second back, so a stamp made just after
            // cannot fall below the range checked at the end.
            DateTime before = GeneralOperations.GetSystemUTCTime().AddSeconds(-1);
            using (SqlConnection connection = TestData.OpenConnection())
                SiteOperations.InsertBenchMarkAccuracyTest(test, connection);

            BenchmarkTestClass stored = Assert.Single(SiteOperations.GetAllBenchMarkTest(site));
            // The vertical offset 0.025 lies above ApprovedVertical 0.021 and below
            // QuestionableVertical 0.031, matching the expected Questionable. The standard is
            // expected both as the stored ID and as the loaded object.
            Assert.Equal(new object[] { benchmark.ID, deviceID, user.ID, 0.025, -0.01, "Excavator", "Bucket", standard.ID, standard.ID,
                    benchmark.ID, BenchmarkTestClass.AccuracyResultEnum.Questionable, 7L },
                new object[] { stored.BenchMarkID, stored.PositionSystemID, stored.UserID, stored.OffsetVerticalInMeters,
                    stored.OffsetHorisontalInMeters, stored.MachineControlMachineName, stored.MachineControlBucketName,
                    stored.BenchMarkAccuracyID, stored.BenchMarkAccuracy.ID, stored.Benchmark.ID, stored.AccuracyResult, stored.LastUnitID });
            // Allows one minute after the lower bound for the insert and the read.
            Assert.InRange(stored.TimeTaken.UtcDateTime, before, before.AddMinutes(1));
        }

        [Fact]
        public void SavingReportRulesReplacesTheEarlierOnes()
        {
            CompanyClass company = TestData.NewCompany();
            SiteClass site = TestData.NewSite(company.ID);
            UserClass first = TestData.NewUser(company.ID);
            UserClass second = TestData.NewUser(company.ID);
            // Both users must be on the site, since the rules read back list every site user.
            SiteOperations.SetUsersForSite(new[] { first, second }, site.ID);

            // Only the first user gets a rule here.
            SiteOperations.SaveAccuracyReportRules(site.ID, new[] { new AccuracyReportRules { UserIDToReceive = first.ID, SendByEmail = true,
                WhenToSendReport = AccuracyReportRules.WhenToSendReportEnum.Weekly, WarnIfFailed = false } });
            AccuracyReportRules[] rules = SiteOperations.GetAccuracyReportRules(site.ID);
            // UserName comes back filled from the user and SiteID from the site.
            // SendByZalriViaOffice keeps its default of false.
            Assert.Equal(new object[] { first.ID, first.Username, site.ID, true, false, AccuracyReportRules.WhenToSendReportEnum.Weekly, false },
                new object[] { rules[0].UserIDToReceive, rules[0].UserName, rules[0].SiteID, rules[0].SendByEmail,
                    rules[0].SendByZalriViaOffice, rules[0].WhenToSendReport, rules[0].WarnIfFailed });
            // The second user has no saved rule and is listed with WhenToSendReport Never.
            Assert.Equal(new object[] { second.ID, AccuracyReportRules.WhenToSendReportEnum.Never },
                new object[] { rules[1].UserIDToReceive, rules[1].WhenToSendReport });

            // A list for the second user alone replaces the first user's rule rather than adding
            // to it.
            SiteOperations.SaveAccuracyReportRules(site.ID, new[] { new AccuracyReportRules { UserIDToReceive = second.ID,
                SendByZalriViaOffice = true, WhenToSendReport = AccuracyReportRules.WhenToSendReportEnum.Daily } });
            rules = SiteOperations.GetAccuracyReportRules(site.ID);
            // In both reads the user with a saved rule comes first. The first user drops back to
            // Never with SendByEmail false.
            Assert.Equal(new object[] { second.ID, true, AccuracyReportRules.WhenToSendReportEnum.Daily, first.ID,
                    AccuracyReportRules.WhenToSendReportEnum.Never, false },
                new object[] { rules[0].UserIDToReceive, rules[0].SendByZalriViaOffice, rules[0].WhenToSendReport,
                    rules[1].UserIDToReceive, rules[1].WhenToSendReport, rules[1].SendByEmail });
            // There is still one entry per site user, so the earlier rule was not left as an extra
            // row.
            Assert.Equal(2, rules.Length);
        }
    }
}
