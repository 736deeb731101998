/*
 * Covers site records, the users linked to a site, and the code lists that a company owns and a
 * site points to, all against the live database. Each test makes its own company through TestData,
 * so the site, user and code-list lookups it runs only see its own rows. Code lists are built in
 * memory with SetCodes, saved with InsertOrUpdateCodeList and read back through several readers,
 * which differ in whether they include the code rows. Time checks compare change times with a time
 * read from the database server, not with the local clock.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using ClassDefinitions;
using Xunit;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Sites, the users on them, and the code lists of companies and sites.
    /// </summary>
    public class SiteTests
    {
        /// <summary>
        /// Builds and saves a code list with one row per code. True is passed on this first save,
        /// while later saves in the tests pass false. After the call, codeList.ID holds the stored
        /// ID, which the tests compare against.
        /// </summary>
        static CodeListClass NewCodeList(long companyID, params string[] codes)
        {
            CodeListClass codeList = new CodeListClass(CodeListClass.IdWhenNotSet);
            codeList.Name = TestData.Unique("CodeList");
            SetCodes(codeList, codes);
            DocumentationOperations.InsertOrUpdateCodeList(companyID, codeList, true);
            return codeList;
        }

        static void SetCodes(CodeListClass codeList, string[] codes)
        {
            // Clearing first makes the list hold exactly the given codes, so a re-save sends the
            // new set and not the old one with the new added.
            codeList.CodeLists.Clear();
            foreach (string code in codes)
            {
                // Every text field is derived from the code: code A1 gives Category A1,
                // Description A1 and Comment A1, so a row read back can be checked from its code
                // alone.
                codeList.Add(new CodeListClass.SingleCodeList { Category = "Category " + code, Description = "Description " + code,
                    Code = code, TypeOfDocumentation = CodeListClass.TypeOfDocumentation.Line, UserComments = "Comment " + code });
            }
        }

        static string[] Codes(CodeListClass codeList)
        {
            // Codes are returned in list order, so the comparisons also check that order is kept.
            return codeList.CodeLists.Select(c => c.Code).ToArray();
        }

        [Fact]
        public void CreateAndEditSite()
        {
            CompanyClass company = TestData.NewCompany();
            SiteClass site = TestData.NewSite(company.ID);
            // One benchmark is added so the count read back with the site is 1 and not 0.
            DocumentationOperations.InsertBenchMark(new BenchmarkClass { SiteID = site.ID, Name = "Benchmark" });

            site.Name = TestData.Unique("Edited");
            site.SiteStatus = SiteStatus.Finished;
            site.HowOftenToCheckBenchmarks = SiteClass.HowOftenToCheckBenchmarksEnum.Weekly;
            site.HowOftenToAutoSyncDocumentation = SiteClass.HowOftenToAutoSyncDocumentationEnum.Daily;
            site.DocumentationFormatToExport = SiteClass.DocumentationFormatToExportEnum.Csv;
            site.NorthIsX = false;
            // The code list passed here has the not-set ID and no codes.
            SiteOperations.UpdateSiteWithCode(site, new CodeListClass(CodeListClass.IdWhenNotSet));

            // Filled through ref by the read below.
            int numberOfBenchmarks = 0;
            SiteClass stored;
            using (SqlConnection connection = TestData.OpenConnection())
                stored = SiteOperations.GetSiteWithNumberOfBenchmarks(site.ID, ref numberOfBenchmarks, connection);

            // The fields are compared as arrays so that one failure shows all of them.
            // UseFolderStructure is never set in this test and is expected false.
            Assert.Equal(new object[] { site.ID, company.ID, site.Name, SiteStatus.Finished,
                    SiteClass.HowOftenToCheckBenchmarksEnum.Weekly, SiteClass.HowOftenToAutoSyncDocumentationEnum.Daily,
                    SiteClass.DocumentationFormatToExportEnum.Csv, false, false },
                new object[] { stored.ID, stored.CompanyID, stored.Name, stored.SiteStatus, stored.HowOftenToCheckBenchmarks,
                    stored.HowOftenToAutoSyncDocumentation, stored.DocumentationFormatToExport, stored.NorthIsX,
                    stored.UseFolderStructure });
            Assert.Equal(1, numberOfBenchmarks);
        }

        [Fact]
        public void SiteNameUsedInCompanyIsReportedAsExisting()
        {
            CompanyClass company = TestData.NewCompany();
            SiteClass site = TestData.NewSite(company.ID);

            Assert.True(SiteOperations.DoesSiteNameExist(site.Name, company.ID));
            Assert.False(SiteOperations.DoesSiteNameExist(TestData.Unique("Site"), company.ID));
            // The same name in another company counts as free, so the check is made per company.
            Assert.False(SiteOperations.DoesSiteNameExist(site.Name, TestData.NewCompany().ID));
        }

        [Fact]
        public void CountryIndicatesNorthIsX()
        {
            CompanyClass company = TestData.NewCompany();
            // A company from TestData reports true; once its country is set to Denmark and saved,
            // the answer turns false, so the result follows the stored country.
            Assert.True(SiteOperations.CountryIndicatesNorthIsX(company.ID));

            company.Country = "Denmark";
            CompanyOperations.UpdateCompany(company);
            Assert.False(SiteOperations.CountryIndicatesNorthIsX(company.ID));
        }

        /// <summary>
        /// Runs once for each listing method, and both must give the same single site.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UserSeesSitesOfOwnCompanyAndNotOfUnrelatedCompany(bool inMachineControl)
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);
            SiteClass own = TestData.NewSite(company.ID);
            // The second site belongs to another company that the user has no link to.
            SiteClass unrelated = TestData.NewSite(TestData.NewCompany().ID);

            SiteClass[] sites;
            using (SqlConnection connection = TestData.OpenConnection())
                sites = inMachineControl
                    ? SiteOperations.GetAllSitesWhereUserHaveAccessrightsInMachineControl(user, connection)
                    : SiteOperations.GetAllSitesWhereUserHaveAccessrights(user, connection);

            // Assert.Single returns the only site and fails if the user sees none or more than
            // one.
            SiteClass found = Assert.Single(sites);
            // The listing also fills the company name and NorthIsX. A new site is expected Active,
            // with NorthIsX true.
            Assert.Equal(new object[] { own.ID, own.Name, company.ID, company.Name, SiteStatus.Active, true },
                new object[] { found.ID, found.Name, found.CompanyID, found.CompanyName, found.SiteStatus, found.NorthIsX });
            Assert.DoesNotContain(sites, s => s.ID == unrelated.ID);
        }

        [Fact]
        public void UsersOnSite_RemovedUserIsNoLongerListed()
        {
            CompanyClass company = TestData.NewCompany();
            SiteClass site = TestData.NewSite(company.ID);
            UserClass first = TestData.NewUser(company.ID);
            UserClass second = TestData.NewUser(company.ID);

            // Both users are linked in one call; sorting the result by ID fixes its order for the
            // asserts.
            SiteOperations.SetUsersForSite(new[] { first, second }, site.ID);
            UserClass[] users = SiteOperations.GetAllUsersOnSite(site.ID).OrderBy(u => u.ID).ToArray();
            Assert.Equal(new[] { first.ID, second.ID }, users.Select(u => u.ID));
            // Username, names and country must match the user, and company name and ID must match
            // the company.
            Assert.Equal(new object[] { first.Username, first.FirstName, first.FamilyName, company.Name, first.Country, company.ID },
                new object[] { users[0].Username, users[0].FirstName, users[0].FamilyName, users[0].CompanyName, users[0].Country,
                    users[0].CompanyID });

            // Only the first user is removed, so the second must still be listed.
            SiteOperations.DeleteUsersFromSite(new[] { first }, site.ID);
            Assert.Equal(new[] { second.ID }, SiteOperations.GetAllUsersOnSite(site.ID).Select(u => u.ID));
        }

        [Fact]
        public void CompanyCodeLists_SavedAgainKeepsOneSetOfContents()
        {
            CompanyClass company = TestData.NewCompany();
            string name = TestData.Unique("CodeList");
            // Before the save, the fresh company has no list under this name.
            Assert.False(DocumentationOperations.DoesNameExist(company.ID, name));

            CodeListClass codeList = new CodeListClass(CodeListClass.IdWhenNotSet);
            codeList.Name = name;
            SetCodes(codeList, new[] { "A1", "A2" });
            DocumentationOperations.InsertOrUpdateCodeList(company.ID, codeList, true);
            Assert.True(DocumentationOperations.DoesNameExist(company.ID, name));

            CodeListClass header;
            using (SqlConnection connection = TestData.OpenConnection())
                header = Assert.Single(DocumentationOperations.GetAllCodeLists(company.ID, connection));
            Assert.Equal(new object[] { codeList.ID, name, company.ID, 0 },
                new object[] { header.ID, header.Name, header.CompanyIDOwner, header.CodeLists.Count });

            // The reader without a connection returns the code rows as well.
            CodeListClass full = Assert.Single(DocumentationOperations.GetAllCodeLists(company.ID));
            Assert.Equal(new[] { "A1", "A2" }, Codes(full));
            CodeListClass.SingleCodeList code = full.CodeLists[0];
            Assert.Equal(new object[] { "Category A1", "Description A1", CodeListClass.TypeOfDocumentation.Line, "Comment A1" },
                new object[] { code.Category, code.Description, code.TypeOfDocumentation, code.UserComments });

            // B1 and B3 are new, A2 stays and A1 is dropped. Saving with false must keep the ID
            // and name, and the rows must be exactly the new set, in this order.
            SetCodes(codeList, new[] { "B1", "A2", "B3" });
            DocumentationOperations.InsertOrUpdateCodeList(company.ID, codeList, false);
            using (SqlConnection connection = TestData.OpenConnection())
            {
                CodeListClass saved = DocumentationOperations.GetCodeListFromID(codeList.ID, connection);
                Assert.Equal(new object[] { codeList.ID, name }, new object[] { saved.ID, saved.Name });
                Assert.Equal(new[] { "B1", "A2", "B3" }, Codes(saved));
            }
        }

        [Fact]
        public void SiteCodeList_ChangedAfterGivenTimeIsNewer()
        {
            CompanyClass company = TestData.NewCompany();
            CodeListClass codeList = NewCodeList(company.ID, "C1", "C2");
            // The site is built here and not through TestData, so it can be created with the code
            // list attached.
            SiteClass site = new SiteClass();
            site.Name = TestData.Unique("Site");
            site.CompanyID = company.ID;
            SiteOperations.CreateNewSiteWithCode(site, codeList);

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // Reassigning site from the listing picks up the ID the database gave it; the
                // unique name picks the right row.
                site = SiteOperations.GetAllSitesWhereUserHaveAccessrights(new UserClass(company.ID, 0), connection)
                    .Single(s => s.Name == site.Name);
                Assert.True(DocumentationOperations.UseCodeList(site.ID, connection));
                Assert.Equal(codeList.ID, DocumentationOperations.GetCodeListID(site.ID, connection));
                CodeListClass fromSite = DocumentationOperations.GetCodeListFromSite(site.ID, connection);
                Assert.Equal(new object[] { codeList.ID, codeList.Name }, new object[] { fromSite.ID, fromSite.Name });
                Assert.Equal(new[] { "C1", "C2" }, Codes(fromSite));

                // The time is read from the database server, so the comparisons do not depend on
                // the test machine's clock.
                DateTime now = GeneralOperations.GetSystemUTCTime(connection);
                // A minute before the read, the list counts as newer; a minute after, it does not.
                Assert.True(DocumentationOperations.IsThereANewerCodeList(site.ID, now.AddMinutes(-1), connection));
                Assert.False(DocumentationOperations.IsThereANewerCodeList(site.ID, now.AddMinutes(1), connection));

                // A change a moment after the read, mostly in the same second, is newer; the time read, handed in
                // again, is not.
                DocumentationOperations.InsertOrUpdateCodeList(company.ID, codeList, false);
                // The stored change time becomes the baseline. Handing it back in must report not
                // newer, so only a strictly later change counts.
                DateTime read = DocumentationOperations.GetCodeListFromID(codeList.ID, connection).LastChanged.UtcDateTime;
                Assert.False(DocumentationOperations.IsThereANewerCodeList(site.ID, read, connection));
                // A short pause, so the next save gets a change time later than the baseline.
                Thread.Sleep(100);
                DocumentationOperations.InsertOrUpdateCodeList(company.ID, codeList, false);
                Assert.True(DocumentationOperations.IsThereANewerCodeList(site.ID, read, connection));
            }
        }

        [Fact]
        public void SiteWithoutCodeListReportsNone()
        {
            SiteClass site = TestData.NewSite(TestData.NewCompany().ID);

            using (SqlConnection connection = TestData.OpenConnection())
            {
                Assert.False(DocumentationOperations.UseCodeList(site.ID, connection));
                // Without a code list, GetCodeListFromSite returns a list with the not-set ID,
                // while GetCodeListID returns 0, so each result has its own empty value.
                Assert.Equal(CodeListClass.IdWhenNotSet, DocumentationOperations.GetCodeListFromSite(site.ID, connection).ID);
                Assert.Equal(0, DocumentationOperations.GetCodeListID(site.ID, connection));
            }
        }
    }
}
