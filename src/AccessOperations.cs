/*
 * Reads and writes access rights through stored procedures on the office database, using the
 * connection string in RemoteDatabaseStrings. The two create methods each write one grant, made by
 * a company to a user or to another company. GetAccessRightsCompany returns two result sets for a
 * company: users first, then companies. One reader handles them for a single company, and another
 * loops over a company and its sub-companies on one connection, recording which company each row
 * came from. GetAccessRightsOfUserOnParticularSite merges those rows with the user's own-company
 * rights. Results return through ref arrays, where the same index links a user or company to its
 * rights.
 */
using System.Text;
using System.Data.SqlClient;
using ClassDefinitions;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Holds no fields. Each method that reaches the database opens and disposes its own connection
    /// in using blocks, so calls share no state.
    /// </summary>
    public class AccessOperations
    {
        public static void GetUsersAndCompaniesThatHaveDirectAccessToSite(long siteID, ref UserClass[] users, ref AccessRightsClass[] accessRightsUsers,
            ref CompanyClass[] companies, ref AccessRightsClass[] accessRightsCompanies)
        {
        }

        public static CompanyClass[] GetAllCompaniesWhereUserCanGiveSiteAccessrights(ClassDefinitions.UserClass userClass)
        {

            return new CompanyClass[0];
        }

        /// <summary>
        /// Works out a user's effective SiteAdministration and UpLoadPlanFiles on a site, starting
        /// from a base set of rights and adding grants found on the site's company tree. It only
        /// ever switches flags on. The other five flags stay as they are in the base rights.
        /// </summary>
        public static AccessRightsClass GetAccessRightsOfUserOnParticularSite(ClassDefinitions.UserClass userGettingRights, ClassDefinitions.SiteClass siteToGetRightsOn)
        {
            AccessRightsClass userAccessRights = new AccessRightsClass();

            // The site's company counts as the user's own when it is the user's company or one of
            // its sub-companies. The user then starts from a copy of the rights held in their own
            // company, so the grants below leave the user's own rights as they were. Otherwise the
            // user starts from a new AccessRightsClass.
            foreach (CompanyClass company in CompanyOperations.GetCompanyAndSubCompanies(userGettingRights.CompanyID))
            {
                if (company.ID == siteToGetRightsOn.CompanyID)
                {
                    AccessRightsClass own = userGettingRights.AccessRightsInOwnCompany;
                    userAccessRights = new AccessRightsClass { ID = own.ID, SiteAdministration = own.SiteAdministration,
                        UpLoadPlanFiles = own.UpLoadPlanFiles, UserAdministration = own.UserAdministration,
                        CompanyAdministration = own.CompanyAdministration, UpdatesAdministration = own.UpdatesAdministration,
                        UpLoadDocumentation = own.UpLoadDocumentation, ReadFiles = own.ReadFiles };
                    break;
                }
            }

            // The six arrays start empty only so they are definitely assigned before being passed
            // by ref; the call below replaces all of them.
            UserClass[] usersWithRightsSitesAndCompany = new UserClass[0];
            AccessRightsClass[] accessRightsUsers = new AccessRightsClass[0];
            CompanyClass[] companiesWithRightsSitesAndCompany = new CompanyClass[0];
            AccessRightsClass[] companyAccessRights = new AccessRightsClass[0];
            CompanyClass[] companyGivingRightsUsers = new CompanyClass[0];
            CompanyClass[] companyGivingRightsCompanies = new CompanyClass[0];

            // Gathers grants from the site's company and every sub-company of it. A user can
            // appear once per granting company, so the same user may show up in several rows.
            GetUsersAndCompaniesThatHaveAccessToCompanyAndSubCompanies(siteToGetRightsOn.CompanyID, ref usersWithRightsSitesAndCompany,
             ref accessRightsUsers, ref companiesWithRightsSitesAndCompany, ref companyAccessRights,
             ref companyGivingRightsUsers, ref companyGivingRightsCompanies);

            // The same counter serves both loops and is reset by each for header.
            int count;

            // first check whether the user has rights directly
            for (count = 0; count < usersWithRightsSitesAndCompany.Length; count++)
            {
                // There is no break here, so every row for this user is applied. Rights from
                // several granting companies add up, because no step switches a flag off.
                if (usersWithRightsSitesAndCompany[count].ID == userGettingRights.ID)
                {
                    // accessRightsUsers is filled in step with usersWithRightsSitesAndCompany, so
                    // the same index gives this row's rights.
                    if (accessRightsUsers[count].UpLoadPlanFiles)
                    {
                        userAccessRights.UpLoadPlanFiles = true;
                    }

                    // Site administration brings plan-file upload with it. Both steps only set
                    // true, so the order of these two checks does not change the result.
                    if (accessRightsUsers[count].SiteAdministration)
                    {
                        userAccessRights.SiteAdministration = true;
                        userAccessRights.UpLoadPlanFiles = true;
                    }
                }
            }

            // then check whether the user's company has rights
            for (count = 0; count < companiesWithRightsSitesAndCompany.Length; count++)
            {
                // Company grants reach a user through the user's own company only. Rows granted to
                // other companies in the tree are ignored.
                if (companiesWithRightsSitesAndCompany[count].ID == userGettingRights.CompanyID)
                {
                    // A company grant passes to the user only when the user also holds that right
                    // in their own company. For example, a company row with UpLoadPlanFiles true
                    // and a user whose own-company UpLoadPlanFiles is false adds nothing. This
                    // reads the original AccessRightsInOwnCompany, not the copy, so it applies
                    // whether or not the site lies in the user's company tree.
                    if (companyAccessRights[count].UpLoadPlanFiles && userGettingRights.AccessRightsInOwnCompany.UpLoadPlanFiles)
                    {
                        userAccessRights.UpLoadPlanFiles = true;
                    }

                    // Same double gate as above. For example, company SiteAdministration true and
                    // own SiteAdministration true set both SiteAdministration and UpLoadPlanFiles.
                    if (companyAccessRights[count].SiteAdministration && userGettingRights.AccessRightsInOwnCompany.SiteAdministration)
                    {
                        userAccessRights.SiteAdministration = true;
                        userAccessRights.UpLoadPlanFiles = true;
                    }
                }
            }

            // With base rights all false, one direct row with SiteAdministration true returns
            // SiteAdministration and UpLoadPlanFiles true and the rest false.
            return userAccessRights;

        }

        /// <summary>
        /// Writes one grant from a company to a user through CreateAccessRightsUser. It sends the
        /// two IDs and the seven flags, but not accessRights.ID.
        /// </summary>
        public static void CreateNewAccessRightsUser(long companyIDGivingAccess, long userIDGettingAccess,
         AccessRightsClass accessRights)
        {

            using (SqlConnection companyDatabase = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            using (SqlCommand giveUserAccess = new SqlCommand("CreateAccessRightsUser", companyDatabase))
            {
                // The command text is a stored procedure name, so without this type it would be
                // sent as plain SQL text.
                giveUserAccess.CommandType = System.Data.CommandType.StoredProcedure;
                giveUserAccess.Parameters.Add("@CompanyIDGivingAccess", System.Data.SqlDbType.BigInt).Value = companyIDGivingAccess;
                giveUserAccess.Parameters.Add("@UserIDGettingAccess", System.Data.SqlDbType.BigInt).Value = userIDGettingAccess;
                giveUserAccess.Parameters.Add("@SiteAdministration", System.Data.SqlDbType.Bit).Value = accessRights.SiteAdministration;

                giveUserAccess.Parameters.Add("@UpLoadPlanFiles", System.Data.SqlDbType.Bit).Value = accessRights.UpLoadPlanFiles;
                giveUserAccess.Parameters.Add("@UserAdministration", System.Data.SqlDbType.Bit).Value = accessRights.UserAdministration;
                giveUserAccess.Parameters.Add("@CompanyAdministration", System.Data.SqlDbType.Bit).Value = accessRights.CompanyAdministration;

                giveUserAccess.Parameters.Add("@UpdatesAdministration", System.Data.SqlDbType.Bit).Value = accessRights.UpdatesAdministration;
                giveUserAccess.Parameters.Add("@UpLoadDocumentation", System.Data.SqlDbType.Bit).Value = accessRights.UpLoadDocumentation;
                giveUserAccess.Parameters.Add("@ReadFiles", System.Data.SqlDbType.Bit).Value = accessRights.ReadFiles;

                // The connection opens only after all parameters are set. The using blocks close
                // it even if ExecuteNonQuery throws.
                companyDatabase.Open();

                // The affected-row count is discarded, so a call that changes nothing gives the
                // caller no sign.
                giveUserAccess.ExecuteNonQuery();
            }

        }


        /// <summary>
        /// Same as the user grant above, but calls CreateAccessRightsCompany and sends the
        /// receiving company's ID in place of a user ID.
        /// </summary>
        public static void CreateNewAccessRightsCompany(long companyIDGivingAccess, long companyIDGettingAccess,
         AccessRightsClass accessRights)
        {

            using (SqlConnection companyDatabase = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            using (SqlCommand giveUserAccess = new SqlCommand("CreateAccessRightsCompany", companyDatabase))
            {
                giveUserAccess.CommandType = System.Data.CommandType.StoredProcedure;
                giveUserAccess.Parameters.Add("@CompanyIDGivingAccess", System.Data.SqlDbType.BigInt).Value = companyIDGivingAccess;
                giveUserAccess.Parameters.Add("@CompanyIDGettingAccess", System.Data.SqlDbType.BigInt).Value = companyIDGettingAccess;
                giveUserAccess.Parameters.Add("@SiteAdministration", System.Data.SqlDbType.Bit).Value = accessRights.SiteAdministration;


                giveUserAccess.Parameters.Add("@UpLoadPlanFiles", System.Data.SqlDbType.Bit).Value = accessRights.UpLoadPlanFiles;
                giveUserAccess.Parameters.Add("@UserAdministration", System.Data.SqlDbType.Bit).Value = accessRights.UserAdministration;
                giveUserAccess.Parameters.Add("@CompanyAdministration", System.Data.SqlDbType.Bit).Value = accessRights.CompanyAdministration;
                giveUserAccess.Parameters.Add("@UpdatesAdministration", System.Data.SqlDbType.Bit).Value = accessRights.UpdatesAdministration;
                giveUserAccess.Parameters.Add("@UpLoadDocumentation", System.Data.SqlDbType.Bit).Value = accessRights.UpLoadDocumentation;
                giveUserAccess.Parameters.Add("@ReadFiles", System.Data.SqlDbType.Bit).Value = accessRights.ReadFiles;

                // Opened as late as possible and released by the using blocks on every exit path.
                companyDatabase.Open();

                giveUserAccess.ExecuteNonQuery();
            }

        }

        /// <summary>
        /// Reads the grants made by one company, not its sub-companies. It fills two pairs of
        /// parallel ref arrays: users with their rights, and companies with their rights.
        /// </summary>
        public static void GetUsersAndCompaniesThatHaveAccessToCompany(long companyID,
            ref UserClass[] users, ref AccessRightsClass[] companyAccessRightsUser, ref CompanyClass[] companies,
            ref AccessRightsClass[] companyAccessRightsCompany)
        {
            using (SqlConnection companyDatabase = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            using (SqlCommand getAccess = new SqlCommand("GetAccessRightsCompany", companyDatabase))
            {
                getAccess.CommandType = System.Data.CommandType.StoredProcedure;

                System.Collections.ArrayList usersArray = new System.Collections.ArrayList();
                System.Collections.ArrayList companiesArray = new System.Collections.ArrayList();
                System.Collections.ArrayList companyAccessRightsArrayUser = new System.Collections.ArrayList();
                System.Collections.ArrayList companyAccessRightsArrayCompany = new System.Collections.ArrayList();


                // The procedure takes just the company ID. The reader below expects it to return a
                // user result set and then a company result set.
                getAccess.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;

                companyDatabase.Open();

                using (SqlDataReader dataReader = getAccess.ExecuteReader())
                {
                    AccessRightsClass accessRightsMember;

                    while (dataReader.Read())
                    {
                        // User rows: column 2 is the first constructor argument, column 0 the
                        // second, and column 1 the first name. Columns 3 to 9 hold the seven flags
                        // in the order set below.
                        UserClass userMember = new UserClass(dataReader.GetInt64(2),dataReader.GetInt64(0));
                        userMember.FirstName = dataReader.GetString(1);
                        usersArray.Add(userMember);

                        accessRightsMember = new AccessRightsClass();

                        accessRightsMember.SiteAdministration = dataReader.GetBoolean(3);
                        accessRightsMember.UpLoadPlanFiles = dataReader.GetBoolean(4);
                        accessRightsMember.UserAdministration = dataReader.GetBoolean(5);
                        accessRightsMember.CompanyAdministration = dataReader.GetBoolean(6);
                        accessRightsMember.UpdatesAdministration = dataReader.GetBoolean(7);
                        accessRightsMember.UpLoadDocumentation = dataReader.GetBoolean(8);
                        accessRightsMember.ReadFiles = dataReader.GetBoolean(9);

                        // Adding in the same loop keeps companyAccessRightsArrayUser aligned index
                        // for index with usersArray.
                        companyAccessRightsArrayUser.Add(accessRightsMember);
                    }

                    // The ref arrays are assigned only here and below. If reading fails earlier,
                    // the caller keeps its old arrays, and a failure in the company part leaves
                    // users updated but companies not.
                    users = (UserClass[])usersArray.ToArray(typeof(UserClass));
                    companyAccessRightsUser = (AccessRightsClass[])companyAccessRightsArrayUser.ToArray(typeof(AccessRightsClass));

                    // Moves to the company result set. Its return value is not checked.
                    dataReader.NextResult();

                    while (dataReader.Read())
                    {
                        // Company rows: column 0 is the ID and column 1 the name. The seven flags
                        // start at column 2, one column earlier than in user rows.
                        CompanyClass companyMember = new CompanyClass(dataReader.GetInt64(0));
                        companyMember.Name = dataReader.GetString(1);

                        companiesArray.Add(companyMember);

                        accessRightsMember = new AccessRightsClass();

                        accessRightsMember.SiteAdministration = dataReader.GetBoolean(2);
                        accessRightsMember.UpLoadPlanFiles = dataReader.GetBoolean(3);
                        accessRightsMember.UserAdministration = dataReader.GetBoolean(4);
                        accessRightsMember.CompanyAdministration = dataReader.GetBoolean(5);
                        accessRightsMember.UpdatesAdministration = dataReader.GetBoolean(6);
                        accessRightsMember.UpLoadDocumentation = dataReader.GetBoolean(7);
                        accessRightsMember.ReadFiles = dataReader.GetBoolean(8);

                        companyAccessRightsArrayCompany.Add(accessRightsMember);
                    }

                    // Both company arrays come from lists filled in step, so they have equal
                    // length.
                    companies = (CompanyClass[])companiesArray.ToArray(typeof(CompanyClass));
                    companyAccessRightsCompany = (AccessRightsClass[])companyAccessRightsArrayCompany.ToArray(typeof(AccessRightsClass));
                }
            }

        }

        ///Needed by GetAccessRightsOfUserOnParticularSite
        /// get all users and companies that have right on own company and sub companies

        public static void GetUsersAndCompaniesThatHaveAccessToCompanyAndSubCompanies(long companyID, 
            ref UserClass[] users, ref AccessRightsClass[] companyAccessRightsUser ,ref CompanyClass[] companies, 
            ref AccessRightsClass[] companyAccessRightsCompany, ref CompanyClass[] companyGivingAccessRightsUser,
            ref CompanyClass[] companyGivingAccessRightsCompany)
        {
            
            // Loads the company and its sub-companies first. Each company in that list is queried
            // in turn, and all rows are gathered into one set of arrays. An empty list opens the
            // connection anyway and returns six empty arrays.
            CompanyClass[] companiesWithAccessRights=CompanyOperations.GetCompanyAndSubCompanies(companyID);

            using (SqlConnection companyDatabase = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                // One connection serves every query in the loop. Each reader is disposed before
                // the next command runs, because a SqlConnection without multiple active result
                // sets allows only one open reader at a time.
                companyDatabase.Open();

                System.Collections.ArrayList usersArray = new System.Collections.ArrayList();
                System.Collections.ArrayList companiesArray = new System.Collections.ArrayList();
                System.Collections.ArrayList companyAccessRightsArrayUser = new System.Collections.ArrayList();
                System.Collections.ArrayList companyAccessRightsArrayCompany = new System.Collections.ArrayList();
                System.Collections.ArrayList companyGivingAccessRightsUserArray = new System.Collections.ArrayList();
                System.Collections.ArrayList companyGivingAccessRightsCompanyArray= new System.Collections.ArrayList();

                AccessRightsClass accessRightsMember;

                // Example: company A grants two users and one company, and its sub-company B
                // grants one user. The result is three users with givers [A, A, B] and one company
                // with giver [A].
                for(int companyCount=0;companyCount<companiesWithAccessRights.Length;companyCount++)
                {

                    using (SqlCommand getAccess = new SqlCommand("GetAccessRightsCompany", companyDatabase))
                    {
                        getAccess.CommandType = System.Data.CommandType.StoredProcedure;

                        getAccess.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companiesWithAccessRights[companyCount].ID;

                        using (SqlDataReader dataReader = getAccess.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Same column layout as the single-company reader above, so a
                                // change to the procedure's result shape must be made in both
                                // places.
                                UserClass userMember = new UserClass(dataReader.GetInt64(2),dataReader.GetInt64(0));
                                userMember.FirstName = dataReader.GetString(1);
                                usersArray.Add(userMember);

                                accessRightsMember = new AccessRightsClass();

                                accessRightsMember.SiteAdministration = dataReader.GetBoolean(3);
                                accessRightsMember.UpLoadPlanFiles = dataReader.GetBoolean(4);
                                accessRightsMember.UserAdministration = dataReader.GetBoolean(5);
                                accessRightsMember.CompanyAdministration = dataReader.GetBoolean(6);
                                accessRightsMember.UpdatesAdministration = dataReader.GetBoolean(7);
                                accessRightsMember.UpLoadDocumentation = dataReader.GetBoolean(8);
                                accessRightsMember.ReadFiles = dataReader.GetBoolean(9);

                                companyAccessRightsArrayUser.Add(accessRightsMember);
                                // Records the list company that returned this row. The same index
                                // then links a user, their rights and the company granting them.
                                companyGivingAccessRightsUserArray.Add(companiesWithAccessRights[companyCount]);

                            }

                            // Without this step, the company rows below would never be reached.
                            dataReader.NextResult();

                            while (dataReader.Read())
                            {
                                CompanyClass companyMember = new CompanyClass(dataReader.GetInt64(0));
                                companyMember.Name = dataReader.GetString(1);

                                companiesArray.Add(companyMember);

                                accessRightsMember = new AccessRightsClass();

                                accessRightsMember.SiteAdministration = dataReader.GetBoolean(2);
                                accessRightsMember.UpLoadPlanFiles = dataReader.GetBoolean(3);
                                accessRightsMember.UserAdministration = dataReader.GetBoolean(4);
                                accessRightsMember.CompanyAdministration = dataReader.GetBoolean(5);
                                accessRightsMember.UpdatesAdministration = dataReader.GetBoolean(6);
                                accessRightsMember.UpLoadDocumentation = dataReader.GetBoolean(7);
                                accessRightsMember.ReadFiles=dataReader.GetBoolean(8);

                                companyAccessRightsArrayCompany.Add(accessRightsMember);
                                // Keeps the company-side giver list aligned with companiesArray
                                // and companyAccessRightsArrayCompany.
                                companyGivingAccessRightsCompanyArray.Add(companiesWithAccessRights[companyCount]);

                            }
                        }
                    }
                }

                // All six ref arrays are assigned together only after every company has been
                // queried, so a failure partway leaves the caller's arrays unchanged.
                users = (UserClass[])usersArray.ToArray(typeof(UserClass));

                companyAccessRightsUser = (AccessRightsClass[])companyAccessRightsArrayUser.ToArray(typeof(AccessRightsClass));

                companies = (CompanyClass[])companiesArray.ToArray(typeof(CompanyClass));

                companyAccessRightsCompany = (AccessRightsClass[])companyAccessRightsArrayCompany.ToArray(typeof(AccessRightsClass));
                // The giver arrays have the same lengths as users and companies, which is what
                // lets callers index them in step.
                companyGivingAccessRightsUser = (CompanyClass[])companyGivingAccessRightsUserArray.ToArray(typeof(CompanyClass));

                companyGivingAccessRightsCompany = (CompanyClass[])companyGivingAccessRightsCompanyArray.ToArray(typeof(CompanyClass));
            }

        }

        public AccessOperations()
        {
        }
    }
}
