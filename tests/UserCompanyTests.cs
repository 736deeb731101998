/*
 * Integration tests that run user, company and access-rights operations against a live database
 * and check the results read back. Each test builds its own companies, users and sites through
 * TestData and gives names that must be unique through TestData.Unique, so tests do not depend on
 * each other or on rows already present. Some calls take a SqlConnection from
 * TestData.OpenConnection and others open their own. The IDs and Rights helpers turn query results
 * into sorted ID arrays and fixed-order flag arrays, so each check is a single equality.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using ClassDefinitions;
using Xunit;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Users, companies and access rights.
    /// </summary>
    public class UserCompanyTests
    {
        /// <summary>
        /// Sorts the IDs so a comparison ignores the order in which a query returns its rows.
        /// </summary>
        static long[] IDs(UserClass[] users)
        {
            return users.Select(u => u.ID).OrderBy(id => id).ToArray();
        }

        static long[] IDs(CompanyClass[] companies)
        {
            return companies.Select(c => c.ID).OrderBy(id => id).ToArray();
        }

        /// <summary>
        /// Takes the expected IDs loose and sorts them the same way, so both sides of an
        /// Assert.Equal line up.
        /// </summary>
        static long[] IDs(params long[] ids)
        {
            return ids.OrderBy(id => id).ToArray();
        }

        /// <summary>
        /// The flags always come in this order: SiteAdministration, UpLoadPlanFiles,
        /// UserAdministration, CompanyAdministration, UpdatesAdministration, UpLoadDocumentation,
        /// ReadFiles. Every expected bool array in these tests is read against this order.
        /// </summary>
        static bool[] Rights(AccessRightsClass a)
        {
            return new[] { a.SiteAdministration, a.UpLoadPlanFiles, a.UserAdministration, a.CompanyAdministration,
                a.UpdatesAdministration, a.UpLoadDocumentation, a.ReadFiles };
        }

        /// <summary>
        /// Swaps the user's own-company rights for a fresh AccessRightsClass and saves it. Later
        /// tests expect this to leave SiteAdministration false, so any right the user has comes
        /// only from grants.
        /// </summary>
        static UserClass NewUserWithoutRights(long companyID)
        {
            UserClass user = TestData.NewUser(companyID);
            user.AccessRightsInOwnCompany = new AccessRightsClass();
            UserOperations.UpdateUser(user);
            return user;
        }

        [Fact]
        public void LogInAndCheckExistence()
        {
            UserClass user = TestData.NewUser(TestData.NewCompany().ID);
            long userID = 0;
            bool found;

            Assert.True(UserOperations.IsUserNamePresent(user.Username));
            Assert.True(UserOperations.UserIDExists(user.ID));
            Assert.False(UserOperations.UserIDExists(long.MaxValue));

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // The user ID comes back through the ref parameter, and a successful login is
                // expected to stamp LastLoggedIn.
                Assert.True(UserOperations.IsUsernameAndPasswordOK(user.Username, user.Password, ref userID, connection));
                Assert.Equal(user.ID, userID);
                DateTime lastLoggedIn = UserOperations.GetUserFromID(user.ID, connection).LastLoggedIn.UtcDateTime;
                // Duration takes the absolute difference, so clock skew in either direction within
                // a minute still passes.
                Assert.InRange((lastLoggedIn - DateTime.UtcNow).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(1));

                Assert.Equal(user.Username, UserOperations.TryToFindUserFromID(user.ID, out found, connection).Username);
                Assert.True(found);
                // An ID that no user has must set found to false rather than throw.
                UserOperations.TryToFindUserFromID(long.MaxValue, out found, connection);
                Assert.False(found);
            }
        }

        [Fact]
        public void WrongPasswordAndUnknownNameAreRefused()
        {
            UserClass user = TestData.NewUser(TestData.NewCompany().ID);
            string unknownName = TestData.Unique("Nobody");
            long userID = 0;

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // ToUpper gives a wrong password only if the stored one has lower-case letters.
                Assert.False(UserOperations.IsUsernameAndPasswordOK(user.Username, user.Password.ToUpper(), ref userID, connection));
                Assert.False(UserOperations.IsUsernameAndPasswordOK(unknownName, user.Password, ref userID, connection));
                // Refused logins must not stamp LastLoggedIn, so its year is expected to stay 1753
                // rather than the current one.
                Assert.Equal(1753, UserOperations.GetUserFromID(user.ID, connection).LastLoggedIn.UtcDateTime.Year);
            }
            // After refused logins userID must still hold the 0 it started with.
            Assert.Equal(0, userID);
            Assert.False(UserOperations.IsUserNamePresent(unknownName));
        }

        [Fact]
        public void CreateUpdateAndDeleteUser()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass user = TestData.NewUser(company.ID);

            using (SqlConnection connection = TestData.OpenConnection())
            {
                UserClass stored = UserOperations.GetUserFromID(user.ID, connection);
                // Comparing object arrays checks every stored field in one assertion. The expected
                // "First" and "SE" are the values TestData gives a new user.
                Assert.Equal(new object[] { company.ID, company.Name, user.Username, user.Password, "First", "SE", user.EMailAdress, false },
                    new object[] { stored.CompanyID, stored.CompanyName, stored.Username, stored.Password, stored.FirstName, stored.Country, stored.EMailAdress, stored.Deleted });
                // A newly created user is expected to hold every right in its own company.
                Assert.DoesNotContain(false, Rights(stored.AccessRightsInOwnCompany));

                stored.FamilyName = "Changed";
                stored.OfficePhoneNumber = "+46 8 123";
                stored.UserType = UserType.Administrator;
                stored.NumberOfTimesLoggedIn = 3;
                stored.AccessRightsInOwnCompany.SiteAdministration = false;
                stored.AccessRightsInOwnCompany.ProgramUpdateAdministration = false;
                UserOperations.UpdateUser(stored);

                UserClass updated = UserOperations.GetUserFromID(user.ID, connection);
                // 3L is written as a long because boxed values are compared with Equals, and a
                // boxed int 3 would not equal a boxed long 3.
                Assert.Equal(new object[] { "Changed", "+46 8 123", UserType.Administrator, 3L },
                    new object[] { updated.FamilyName, updated.OfficePhoneNumber, updated.UserType, updated.NumberOfTimesLoggedIn });
                // After SiteAdministration and ProgramUpdateAdministration are cleared, the test
                // expects the first and fifth entries (SiteAdministration and
                // UpdatesAdministration) to read false.
                Assert.Equal(new[] { false, true, true, true, false, true, true }, Rights(updated.AccessRightsInOwnCompany));

                UserOperations.DeleteUser(user.ID);
                // Deleting keeps the row: it can still be read, with Deleted set.
                Assert.True(UserOperations.GetUserFromID(user.ID, connection).Deleted);
            }
        }

        [Fact]
        public void ReadUsers()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass admin = TestData.NewUser(company.ID);
            UserClass other = TestData.NewUser(company.ID);
            UserClass inSubCompany = TestData.NewUser(TestData.NewCompany(company.ID).ID);

            Assert.Equal(admin.Username, UserOperations.GetUserNameFromID(admin.ID));

            using (SqlConnection connection = TestData.OpenConnection())
            {
                Assert.Equal(other.Username, UserOperations.GetUserNameFromID(other.ID, connection));

                // The false argument keeps deleted users in the result. Only users directly in the
                // company come back, not those of its sub-company.
                UserClass[] inCompany = CompanyOperations.GetAllUsersInCompany(company.ID, false, connection);
                Assert.Equal(IDs(admin.ID, other.ID), IDs(inCompany));
                Assert.All(inCompany, u => Assert.Equal(company.Name, u.CompanyName));
            }

            UserClass[] administered = UserOperations.GetAllUsersWhereUserHaveAccessrights(admin, false);
            Assert.Equal(IDs(admin.ID, other.ID, inSubCompany.ID), IDs(administered));
            Assert.Contains(administered, u => u.ID == other.ID && u.Username == other.Username && u.FamilyName == "Family");
        }

        [Fact]
        public void DeletedUserIsFilteredOut()
        {
            CompanyClass company = TestData.NewCompany();
            UserClass kept = TestData.NewUser(company.ID);
            UserClass deleted = TestData.NewUser(company.ID);
            // DeleteUser receives only the ID, so the in-memory copy in the array below is not
            // changed by this call.
            UserOperations.DeleteUser(deleted.ID);

            UserClass[] users = { kept, deleted };
            // The array is replaced through ref. The test expects the deleted user to be dropped
            // even though its local object was never changed.
            UserOperations.FilterOutDeletedUsers(ref users);
            Assert.Equal(IDs(kept.ID), IDs(users));

            // Passing true excludes deleted users, leaving only kept.
            Assert.Equal(IDs(kept.ID), IDs(UserOperations.GetAllUsersWhereUserHaveAccessrights(kept, true)));
            using (SqlConnection connection = TestData.OpenConnection())
                Assert.Equal(IDs(kept.ID), IDs(CompanyOperations.GetAllUsersInCompany(company.ID, true, connection)));
            Assert.DoesNotContain(deleted.EMailAdress, UserOperations.GetEmailAddressesForCompany(company.ID));
        }

        [Fact]
        public void MailingLists()
        {
            UserClass user = TestData.NewUser(TestData.NewCompany().ID);

            Assert.Contains(user.EMailAdress, UserOperations.GetEmailAddresses());
            Assert.Contains(user.EMailAdress, UserOperations.GetEmailAddressesFromCountry("SE"));
            Assert.DoesNotContain(user.EMailAdress, UserOperations.GetEmailAddressesFromCountry("NO"));
            // The company has only this one user, so its list must be exactly that one address.
            Assert.Equal(new[] { user.EMailAdress }, UserOperations.GetEmailAddressesForCompany(user.CompanyID));
        }

        [Fact]
        public void CreateReadAndUpdateCompany()
        {
            CompanyClass company = TestData.NewCompany();
            // The name is unique, so exactly one company must match. A new company is expected to
            // be a Customer.
            Assert.Equal(CompanyType.Customer, Assert.Single(CompanyOperations.GetCompaniesFromName(company.Name)).CompanyType);

            company.Name = TestData.Unique("Renamed");
            company.AddressLineOne = "Storgatan 1";
            company.HomePage = "www.example.com";
            company.CompanyType = CompanyType.Dealer;
            CompanyOperations.UpdateCompany(company);

            CompanyClass stored = CompanyOperations.GetCompanyFromID(company.ID);
            Assert.Equal(new object[] { company.Name, "Storgatan 1", "www.example.com", "SE", false, 0L, CompanyType.Dealer },
                new object[] { stored.Name, stored.AddressLineOne, stored.HomePage, stored.Country, stored.Deleted, stored.CreatedByCompanyID, stored.CompanyType });
            Assert.Equal(company.Name, CompanyOperations.GetCompanyNameFromID(company.ID));
            Assert.Equal(CompanyType.Dealer, CompanyOperations.GetCompanyTypeFromID(company.ID));
            Assert.True(CompanyOperations.CompanyIDExists(company.ID));
            Assert.False(CompanyOperations.CompanyIDExists(long.MaxValue));
            Assert.True(CompanyOperations.IsCompanyNamePresentInCountry(company.Name, "SE"));
            Assert.False(CompanyOperations.IsCompanyNamePresentInCountry(company.Name, "NO"));

            using (SqlConnection connection = TestData.OpenConnection())
            {
                SiteClass[] sites = { TestData.NewSite(company.ID) };
                // Yields one company name per site: the name of the company that owns it.
                Assert.Equal(new[] { company.Name }, CompanyOperations.GetCompanyNamesFromID(sites, connection));
            }
        }

        [Fact]
        public void SubCompanyIsListedUnderItsParent()
        {
            CompanyClass parent = TestData.NewCompany();
            CompanyClass sub = TestData.NewCompany(parent.ID);
            CompanyClass subOfSub = TestData.NewCompany(sub.ID);

            // The walk is recursive, so the grandchild subOfSub is included. Starting from sub
            // leaves out the parent above it.
            Assert.Equal(IDs(parent.ID, sub.ID, subOfSub.ID), IDs(CompanyOperations.GetCompanyAndSubCompanies(parent.ID)));
            Assert.Equal(IDs(sub.ID, subOfSub.ID), IDs(CompanyOperations.GetCompanyAndSubCompanies(sub.ID)));
        }

        [Fact]
        public void CompaniesWithAccessAndStats()
        {
            CompanyClass company = TestData.NewCompany();
            CompanyClass sub = TestData.NewCompany(company.ID);
            CompanyClass dealer = TestData.NewCompany();
            dealer.CompanyType = CompanyType.Dealer;
            CompanyOperations.UpdateCompany(dealer);
            CompanyClass customer = TestData.NewCompany();
            AccessOperations.CreateNewAccessRightsCompany(dealer.ID, company.ID, new AccessRightsClass { ReadFiles = true });
            AccessOperations.CreateNewAccessRightsCompany(customer.ID, company.ID, new AccessRightsClass { ReadFiles = true });

            using (SqlConnection connection = TestData.OpenConnection())
            {
                // The result is the company itself, its sub-company, and every company that
                // granted it rights, of any type.
                Assert.Equal(IDs(company.ID, sub.ID, dealer.ID, customer.ID),
                    IDs(CompanyOperations.GetAllCompaniesWhereCompanyHaveAccessrights(company.ID, connection)));
                // The same set is narrowed to Dealer companies. Only dealer was switched to that
                // type, and new companies default to Customer.
                Assert.Equal(IDs(dealer.ID), IDs(CompanyOperations.GetAllDealerCompaniesWhereCompanyHaveAccessrights(company.ID, connection)));
            }

            UserClass user = TestData.NewUser(company.ID);
            AccessOperations.CreateNewAccessRightsUser(customer.ID, user.ID, new AccessRightsClass { UserAdministration = true });
            // The user's UserAdministration grant adds customer. Dealer is absent, because the
            // company's grant from it carries only ReadFiles.
            Assert.Equal(IDs(company.ID, sub.ID, customer.ID), IDs(CompanyOperations.GetAllCompaniesWhereUserCanGiveAccessrights(user)));

            TestData.NewUser(company.ID);
            TestData.NewSite(sub.ID);
            CompanyClass[] companies = { company, sub };
            CompanyOperations.GetCompanyStats(ref companies);
            Assert.Equal(new[] { 2, 0 }, companies.Select(c => c.CompanyStats.NumberOfUsers));
            Assert.Equal(new[] { 0, 1 }, companies.Select(c => c.CompanyStats.NumberOfSites));
        }

        [Fact]
        public void GrantAndReadAccessRights()
        {
            CompanyClass giver = TestData.NewCompany();
            CompanyClass giverSub = TestData.NewCompany(giver.ID);
            CompanyClass taker = TestData.NewCompany();
            UserClass user = TestData.NewUser(taker.ID);
            AccessOperations.CreateNewAccessRightsUser(giver.ID, user.ID, new AccessRightsClass { UpLoadPlanFiles = true, ReadFiles = true });
            AccessOperations.CreateNewAccessRightsCompany(giverSub.ID, taker.ID, new AccessRightsClass { SiteAdministration = true });

            UserClass[] users = null;
            CompanyClass[] companies = null, givingUsers = null, givingCompanies = null;
            AccessRightsClass[] userRights = null, companyRights = null;

            // The ref arrays start null and are filled by the call. users and userRights run in
            // parallel, as do companies and companyRights.
            AccessOperations.GetUsersAndCompaniesThatHaveAccessToCompany(giver.ID, ref users, ref userRights, ref companies, ref companyRights);
            UserClass granted = Assert.Single(users);
            Assert.Equal(new object[] { user.ID, taker.ID, "First" }, new object[] { granted.ID, granted.CompanyID, granted.FirstName });
            Assert.Equal(new[] { false, true, false, false, false, false, true }, Rights(userRights[0]));
            // The company grant went to giverSub, not giver, so looking only at giver finds no
            // companies.
            Assert.Empty(companies);

            AccessOperations.GetUsersAndCompaniesThatHaveAccessToCompanyAndSubCompanies(giver.ID, ref users, ref userRights,
                ref companies, ref companyRights, ref givingUsers, ref givingCompanies);
            Assert.Equal(IDs(user.ID), IDs(users));
            // givingUsers and givingCompanies run in parallel with users and companies. Each entry
            // names the company that gave that grant: giver for the user and giverSub for taker.
            Assert.Equal(giver.ID, givingUsers[0].ID);
            Assert.Equal(new object[] { taker.ID, taker.Name, giverSub.ID }, new object[] { Assert.Single(companies).ID, companies[0].Name, givingCompanies[0].ID });
            Assert.Equal(new[] { true, false, false, false, false, false, false }, Rights(companyRights[0]));
        }

        [Fact]
        public void DirectGrantGivesTheRightOnASiteOfTheGrantingCompany()
        {
            CompanyClass owner = TestData.NewCompany();
            SiteClass site = TestData.NewSite(owner.ID);
            UserClass user = NewUserWithoutRights(TestData.NewCompany().ID);
            AccessOperations.CreateNewAccessRightsUser(owner.ID, user.ID, new AccessRightsClass { UpLoadPlanFiles = true });

            // The user has no own-company rights, so only the direct grant from owner applies. It
            // gives UpLoadPlanFiles but not the ungranted SiteAdministration.
            AccessRightsClass onSite = AccessOperations.GetAccessRightsOfUserOnParticularSite(user, site);
            Assert.True(onSite.UpLoadPlanFiles);
            Assert.False(onSite.SiteAdministration);

            SiteClass otherSite = TestData.NewSite(TestData.NewCompany().ID);
            // A site of a company that granted nothing gives the user no rights.
            Assert.False(AccessOperations.GetAccessRightsOfUserOnParticularSite(user, otherSite).UpLoadPlanFiles);
        }

        [Fact]
        public void CompanyGrantPassesOnlyRightsTheUserHoldsInTheOwnCompany()
        {
            CompanyClass owner = TestData.NewCompany();
            SiteClass site = TestData.NewSite(owner.ID);
            CompanyClass userCompany = TestData.NewCompany();
            AccessOperations.CreateNewAccessRightsCompany(owner.ID, userCompany.ID, new AccessRightsClass { SiteAdministration = true, UpLoadPlanFiles = true });

            UserClass withRights = TestData.NewUser(userCompany.ID);
            Assert.True(AccessOperations.GetAccessRightsOfUserOnParticularSite(withRights, site).SiteAdministration);

            // The company grant is limited by the user's own-company rights, and this user has
            // none.
            UserClass withoutRights = NewUserWithoutRights(userCompany.ID);
            // A direct grant on a site of the user's own company leaves the user's own rights as they were.
            AccessOperations.CreateNewAccessRightsUser(userCompany.ID, withoutRights.ID, new AccessRightsClass { SiteAdministration = true });
            Assert.True(AccessOperations.GetAccessRightsOfUserOnParticularSite(withoutRights, TestData.NewSite(userCompany.ID)).SiteAdministration);
            Assert.False(withoutRights.AccessRightsInOwnCompany.SiteAdministration);
            AccessRightsClass onSite = AccessOperations.GetAccessRightsOfUserOnParticularSite(withoutRights, site);
            Assert.False(onSite.SiteAdministration);
            Assert.False(onSite.UpLoadPlanFiles);
        }
    }
}
