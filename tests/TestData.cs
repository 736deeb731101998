using System;
using System.Linq;
using System.Data.SqlClient;
using ClassDefinitions;

namespace ZalriVia.DatabaseOperationsZalriViaCloud.Tests
{
    /// <summary>
    /// Rows for the tests, made through the library's own insert calls. Every name is unique, so
    /// tests may share one database.
    /// </summary>
    public static class TestData
    {
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// An open connection for the methods that take one; the caller disposes it.
        /// </summary>
        public static SqlConnection OpenConnection()
        {
            SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            connection.Open();
            return connection;
        }

        public static CompanyClass NewCompany()
        {
            return NewCompany(0);
        }

        /// <summary>
        /// A company created by the given company, that is a sub-company of it (0: none).
        /// </summary>
        public static CompanyClass NewCompany(long parentCompanyID)
        {
            CompanyClass company = new CompanyClass(0);
            company.Name = Unique("Company");
            company.Country = "SE";
            company.CreatedByCompanyID = parentCompanyID;

            CompanyOperations.CreateNewCompany(company);
            company.ID = CompanyOperations.GetCompaniesFromName(company.Name)[0].ID;
            return company;
        }

        /// <summary>
        /// A user with all seven rights in the own company.
        /// </summary>
        public static UserClass NewUser(long companyID)
        {
            UserClass user = new UserClass(companyID, 0);
            user.Username = Unique("User");
            user.Password = Unique("Password");
            user.FirstName = "First";
            user.FamilyName = "Family";
            user.Country = "SE";
            user.EMailAdress = user.Username + "@example.com";

            AccessRightsClass rights = user.AccessRightsInOwnCompany;
            rights.SiteAdministration = rights.UpLoadPlanFiles = rights.UserAdministration = rights.CompanyAdministration =
                rights.UpdatesAdministration = rights.UpLoadDocumentation = rights.ReadFiles = true;

            UserOperations.CreateNewUser(user);

            long userID = 0;
            UserOperations.IsUserNamePresent(user.Username, ref userID);
            user.ID = userID;
            return user;
        }

        /// <summary>
        /// A site of the company with the class's default settings, its ID found through the list of
        /// sites the company's users may open.
        /// </summary>
        public static SiteClass NewSite(long companyID)
        {
            SiteClass site = new SiteClass();
            site.Name = Unique("Site");
            site.CompanyID = companyID;
            SiteOperations.CreateNewSite(site);

            using (SqlConnection connection = OpenConnection())
            {
                return SiteOperations.GetAllSitesWhereUserHaveAccessrights(new UserClass(companyID, 0), connection)
                    .Single(s => s.Name == site.Name);
            }
        }
    }
}
