/*
 * Runs the library from the command line with a company name, user name, password and plan file.
 * It prints the server's UTC time, creates a company, reads it back by name taking the first
 * match, and adds a user there with site administration, plan upload and file reading rights. With
 * one open SqlConnection, used by the login check, the user lookup and the site search, the user
 * logs in, a site is created and found again among that user's sites, and the plan file is
 * uploaded to it. Each stored plan is then downloaded and checked against the file.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using ClassDefinitions;
using ZalriVia.DatabaseOperationsZalriViaCloud;
using ZalriViaIOMethods;

namespace Example
{
    /// <summary>
    /// Uses the library as the office program does: creates a company and a user, logs the user in,
    /// creates a site, stores a plan file on it and reads it back.
    /// Usage: Example.exe companyName userName password planFile
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: Example.exe companyName userName password planFile");
                // Exit code 1 means a wrong argument count or a refused login; 0 is returned only
                // after the whole run.
                return 1;
            }
            string companyName = args[0], userName = args[1], password = args[2], planFile = args[3];

            Console.WriteLine("Server UTC time: " + GeneralOperations.GetSystemUTCTime().ToString("u"));

            CompanyOperations.CreateNewCompany(new CompanyClass(0) { Name = companyName, Country = "SE", CompanyType = CompanyType.Customer });
            CompanyClass company = CompanyOperations.GetCompaniesFromName(companyName)[0];
            Console.WriteLine("Company: " + company.Name + " (ID " + company.ID + ")");

            UserClass newUser = new UserClass(company.ID, 0) { Username = userName, Password = password, FirstName = userName, FamilyName = companyName, Country = "SE" };
            newUser.AccessRightsInOwnCompany.SiteAdministration = true;
            newUser.AccessRightsInOwnCompany.UpLoadPlanFiles = true;
            newUser.AccessRightsInOwnCompany.ReadFiles = true;
            UserOperations.CreateNewUser(newUser);

            using (SqlConnection connection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                connection.Open();
                long userID = 0;
                // userID starts at 0 and is set through ref by the login check; it is printed only
                // when the login is accepted.
                bool loggedIn = UserOperations.IsUsernameAndPasswordOK(userName, password, ref userID, connection);
                Console.WriteLine("Log in as " + userName + ": " + (loggedIn ? "accepted, user ID " + userID : "refused"));
                if (!loggedIn)
                {
                    return 1;
                }
                UserClass user = UserOperations.GetUserFromID(userID, connection);

                string siteName = companyName + " site";
                SiteOperations.CreateNewSite(new SiteClass(company.ID, 0) { Name = siteName });
                // Array.Find gives the first site whose name equals siteName exactly, or null when
                // the user can see no such site.
                SiteClass site = Array.Find(SiteOperations.GetAllSitesWhereUserHaveAccessrights(user, connection), s => s.Name == siteName);
                Console.WriteLine("Site: " + site.Name + " (ID " + site.ID + ")");

                PlanClass plan = new PlanClass(site.ID, 0, user.ID) { Name = Path.GetFileNameWithoutExtension(planFile), FileExtension = Path.GetExtension(planFile) };
                // The four arrays are parallel: element 0 of each belongs to the one plan uploaded
                // here.
                SiteOperations.UpdateAndInsertPlans(new[] { plan }, new[] { planFile }, new[] { false }, new[] { true }, user.ID);

                foreach (PlanClass stored in SiteOperations.GetAllPlans(site.ID, false))
                {
                    byte[] bytes = SiteOperations.GetPlanFileByteArray(stored.ID, new ProgressbarHelper.ProgressWatcher());
                    // Comparing the Base64 forms compares the bytes: equal arrays give equal
                    // strings, and any difference in length or content gives different ones.
                    Console.WriteLine("Plan: " + stored.Name + stored.FileExtension + " (ID " + stored.ID + "), uploaded by " + stored.UsernameOfUploader
                        + " at " + stored.TimeUploaded.UtcDateTime.ToString("u") + ", " + bytes.Length + " bytes, same as the file: "
                        + (Convert.ToBase64String(bytes) == Convert.ToBase64String(File.ReadAllBytes(planFile))));
                }
            }
            return 0;
        }
    }
}
