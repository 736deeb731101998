/*
 * Static helpers that move user records between a SQL Server database and UserClass objects, each
 * method calling one named stored procedure and mapping its parameters or result columns. Most
 * methods open their own connection from
 * RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase and dispose it through using
 * blocks. IsUsernameAndPasswordOK, GetUserFromID, TryToFindUserFromID and the two-argument
 * GetUserNameFromID instead take a connection that the caller must already have opened, and they
 * leave it open. Result columns are read by position through Indexes, DatabaseColumns or bare
 * ordinals, so each procedure's column order must match those positions. When a procedure returns
 * several rows for a single-value lookup, the last row's values win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using ClassDefinitions;
using System.Windows.Forms;
using ZalriViaTimeAndPlace.TimeDP;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Holds no state: every working member is static and the constructor does nothing, so creating
    /// an instance has no effect.
    /// </summary>
    public class UserOperations
    {
        public UserOperations()
        {
        }

        /// <summary>
        /// Filtere bort alla raderade användare i en lista med användare
        /// </summary>
        public static void FilterOutDeletedUsers(ref UserClass[] users)
        {
            // One connection and one command serve every element of the array, so the procedure
            // runs once per user: an array of N users costs N round trips on a single open
            // connection.
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("GetUser", dPOfficeConnection))
                {
                    // Survivors are collected in input order, so the filtered array keeps the
                    // caller's ordering.
                    ArrayList usersList = new ArrayList();

                    dPOfficeConnection.Open();
                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;

                    for (int i = 0; i < users.Length; i++)
                    {
                        // The parameter is added again on every pass and removed again below.
                        // Without the Clear, the second iteration would attach a second "UserID"
                        // parameter to the same command.
                        dPOfficeCommand.Parameters.Add("UserID", SqlDbType.BigInt).Value = users[i].ID;

                        using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // A user is kept only when a returned row has Deleted false. If no
                                // row comes back for an ID, that user is dropped as well. Example:
                                // input [A active, B deleted, C with no row] yields [A]. Each
                                // matching row adds the user once, so several non-deleted rows for
                                // one ID add it several times.
                                if (dataReader.GetBoolean(Indexes.User.Deleted) == false)
                                    usersList.Add(users[i]);
                            }
                        }

                        dPOfficeCommand.Parameters.Clear();
                    }

                    // The ref argument is pointed at a new array and the caller's original array
                    // is left untouched. An empty input opens the connection, runs no query and
                    // returns an empty array.
                    users = (UserClass[])usersList.ToArray(typeof(UserClass));
                }
            }
        }

        /// <summary>
        /// Hämtar alla användare som användaren har behörighet att adminsirera
        /// </summary>
        public static UserClass[] GetAllUsersWhereUserHaveAccessrights(UserClass userClass, bool filterOutDeleted)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("GetAllUsersInCompany", dPOfficeConnection))
                {
                    ArrayList users = new ArrayList();

                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    // Both the company and the requesting user's ID are passed, so the procedure
                    // decides which users the caller may see; this method only maps and optionally
                    // filters the rows.
                    dPOfficeCommand.Parameters.Add("CompanyID", SqlDbType.BigInt).Value = userClass.CompanyID;
                    dPOfficeCommand.Parameters.Add("UserID", SqlDbType.BigInt).Value = userClass.ID;

                    dPOfficeConnection.Open();

                    using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // The two constructor arguments come from bare ordinals 1 and 0 rather
                            // than from DatabaseColumns, so the result set must carry Int64 values
                            // in those first two columns.
                            UserClass user = new UserClass(dataReader.GetInt64(1), dataReader.GetInt64(0));

                            // GetString throws on a database NULL, so every text column read here
                            // must be non-null in every row, or the whole call fails.
                            user.Username = dataReader.GetString(DatabaseColumns.User.UserName);
                            user.CompanyName = dataReader.GetString(DatabaseColumns.User.CompanyName);

                            user.Country = dataReader.GetString(DatabaseColumns.User.Country);
                            user.FirstName = dataReader.GetString(DatabaseColumns.User.FirstName);
                            user.FamilyName = dataReader.GetString(DatabaseColumns.User.FamilyName);

                            // The smallint is cast straight to UserType without validation, so a
                            // number with no matching enum member still produces a UserType value.
                            // CreateNewUser and UpdateUser write it back with Convert.ToInt16.
                            user.UserType = (UserType)dataReader.GetInt16(DatabaseColumns.User.UserType);

                            user.LastLoggedIn = new DateTimeDP(dataReader.GetDateTime(DatabaseColumns.User.LastLoggedInToCloudDB));

                            // Deleted rows are dropped only when filterOutDeleted is true. With
                            // false, every row the procedure returns is included. Example: a row
                            // with IsDeleted true and filterOutDeleted true is skipped, while the
                            // same row with filterOutDeleted false is added.
                            if (dataReader.GetBoolean(DatabaseColumns.User.IsDeleted) == true && filterOutDeleted == true)
                            {
                            }
                            else
                            {
                                users.Add(user);
                            }
                        }
                    }
                    // The order of the returned array is the order in which the procedure returned
                    // its rows. No matching rows gives an empty array.
                    return (UserClass[])users.ToArray(typeof(UserClass));
                }
            }
        }

        /// <summary>
        /// Kollar om användernamnet och lösenordet finns i databasen och om de stämmer överens
        /// </summary>
        public static bool IsUsernameAndPasswordOK(string username, string password, ref long userID, SqlConnection dPOfficeConnection)
        {
            bool isUsernameAndPasswordOK = false;

            // Runs on the caller's connection, which must be open and must not have another open
            // reader. It is not closed here, so the caller can reuse it, for example for
            // GetUserFromID with the returned ID.
            using (SqlCommand dPOfficeCommand = new SqlCommand("IsUsernameAndPasswordOK", dPOfficeConnection))
            {
                dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                dPOfficeCommand.Parameters.Add("Username", SqlDbType.NVarChar).Value = username;
                dPOfficeCommand.Parameters.Add("Password", SqlDbType.NVarChar).Value = password;

                // Matching the credentials is left entirely to the procedure. The method only
                // checks whether at least one row comes back.
                using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // userID is written only when a row is returned, so after a failed check
                        // the caller's variable keeps whatever value it had. If several rows
                        // match, the ID from the last one is kept.
                        userID = dataReader.GetInt64(0);

                        isUsernameAndPasswordOK = true;
                    }

                    // The reader is closed before the shared connection is handed back, so the
                    // caller can run its next command on that connection.
                    dataReader.Close();
                }
            }
            return isUsernameAndPasswordOK;
        }

        /// <summary>
        /// A convenience overload for callers that only need the yes/no answer; the ID found by the
        /// lookup is discarded.
        /// </summary>
        public static bool IsUserNamePresent(string username)
        {
            long userID = 0;
            return IsUserNamePresent(username, ref userID);
        }

        /// <summary>
        /// Kollar om användernamnet finns i databasen
        /// </summary>
        public static bool IsUserNamePresent(string username, ref long userID)
        {
            // Stays false unless the procedure returns at least one row. An unknown username
            // therefore returns false and leaves userID unchanged.
            bool isUserNamePresent = false;

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("IsUserNamePresent", dPOfficeConnection))
                {
                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    dPOfficeCommand.Parameters.Add("Username", SqlDbType.NVarChar).Value = username;

                    dPOfficeConnection.Open();

                    using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // The ID is taken from column 0 of each row, so with duplicate rows
                            // the last one read is returned.
                            userID = dataReader.GetInt64(0);
                            isUserNamePresent = true;
                        }
                    }
                    dPOfficeConnection.Close();
                }
            }
            return isUserNamePresent;
        }

        /// <summary>
        /// Test if the user ID is in the database
        /// </summary>
        public static bool UserIDExists(long userID)
        {
            // Answers from a count-style scalar rather than by reading a row, unlike
            // IsUserNamePresent.
            bool isPresent = false;

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("IsUserIDInDatabase", dPOfficeConnection))
                {
                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    dPOfficeCommand.Parameters.Add("UserID", SqlDbType.BigInt).Value = userID;

                    dPOfficeConnection.Open();

                    // ExecuteScalar gives the first column of the first row and it is unboxed as
                    // int, so the procedure must return an int there. A bigint or an empty result
                    // throws instead of returning false. Example: a result of 1 gives true and 0
                    // gives false.
                    if ((int)dPOfficeCommand.ExecuteScalar() > 0)
                        isPresent = true;
                }
                dPOfficeConnection.Close();
            }
            return isPresent;
        }

        /// <summary>
        /// Skapar ny användare
        /// </summary>
        public static void CreateNewUser(UserClass userClass)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                // The command is created without a connection and attached on the next line; the
                // effect is the same as passing the connection to the constructor.
                using (SqlCommand dPOfficeCommand = new SqlCommand("CreateNewUser"))
                {
                    dPOfficeCommand.Connection = dPOfficeConnection;

                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    // Parameter names are bound by name to the procedure's parameters, so each
                    // name here must match the procedure exactly, while the order of the Add calls
                    // does not matter.
                    dPOfficeCommand.Parameters.Add("FirstName", SqlDbType.NVarChar).Value = userClass.FirstName;
                    dPOfficeCommand.Parameters.Add("FamilyName", SqlDbType.NVarChar).Value = userClass.FamilyName;

                    dPOfficeCommand.Parameters.Add("Country", SqlDbType.NVarChar).Value = userClass.Country;

                    dPOfficeCommand.Parameters.Add("AddressLineOne", SqlDbType.NVarChar).Value = userClass.AddressLineOne;
                    dPOfficeCommand.Parameters.Add("AddressLineTwo", SqlDbType.NVarChar).Value = userClass.AddressLineTwo;
                    dPOfficeCommand.Parameters.Add("AddressLineThree", SqlDbType.NVarChar).Value = userClass.AddressLineThree;
                    dPOfficeCommand.Parameters.Add("EMailAdress", SqlDbType.NVarChar).Value = userClass.EMailAdress;
                    dPOfficeCommand.Parameters.Add("OfficePhoneNumber", SqlDbType.NVarChar).Value = userClass.OfficePhoneNumber;
                    dPOfficeCommand.Parameters.Add("CellPhoneNumber", SqlDbType.NVarChar).Value = userClass.CellPhoneNumber;

                    dPOfficeCommand.Parameters.Add("Username", SqlDbType.NVarChar).Value = userClass.Username;
                    dPOfficeCommand.Parameters.Add("Password", SqlDbType.NVarChar).Value = userClass.Password;

                    dPOfficeCommand.Parameters.Add("CompanyID", SqlDbType.BigInt).Value = userClass.CompanyID;
                    // The enum is stored by its numeric value as a smallint, the same form the
                    // readers cast back into UserType.
                    dPOfficeCommand.Parameters.Add("UserType", SqlDbType.SmallInt).Value = Convert.ToInt16(userClass.UserType);

                    // Bool properties map to Bit parameters, so true is sent as 1 and false as 0.
                    dPOfficeCommand.Parameters.Add("AdministrativeContactPerson", SqlDbType.Bit).Value = userClass.AdministrativeContactPerson;
                    dPOfficeCommand.Parameters.Add("TechnicalContactPerson", SqlDbType.Bit).Value = userClass.TechnicalContactPerson;

                    // Deleted is taken from the object instead of being forced to false, so a
                    // caller can create a user that is already flagged as deleted.
                    dPOfficeCommand.Parameters.Add("Deleted", SqlDbType.Bit).Value = userClass.Deleted;

                    // The access-right flags are sent in the same call as the user data, so the
                    // procedure receives everything needed to create both at once.
                    dPOfficeCommand.Parameters.Add("SiteAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.SiteAdministration;
                    dPOfficeCommand.Parameters.Add("UpLoadPlanFiles", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.UpLoadPlanFiles;

                    dPOfficeCommand.Parameters.Add("UserAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.UserAdministration;
                    dPOfficeCommand.Parameters.Add("CompanyAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.CompanyAdministration;
                    dPOfficeCommand.Parameters.Add("ProgramUpdateAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.ProgramUpdateAdministration;
                    dPOfficeCommand.Parameters.Add("UpLoadDocumentation", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.UpLoadDocumentation;
                    dPOfficeCommand.Parameters.Add("ReadFiles", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.ReadFiles;

                    // The connection is opened only after all parameters are built, which keeps it
                    // open just for the single execution.
                    dPOfficeConnection.Open();
                    // Nothing is read back: the ID the database assigns is not returned and
                    // userClass is not updated, so a caller that needs the ID has to look the user
                    // up afterwards, for example by username.
                    dPOfficeCommand.ExecuteNonQuery();
                }
                dPOfficeConnection.Close();
            }
        }

        /// <summary>
        /// Raderar en användare
        /// </summary>
        public static void DeleteUser(long userID)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("DeleteUser"))
                {
                    dPOfficeCommand.Connection = dPOfficeConnection;

                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    dPOfficeCommand.Parameters.Add("UserID", SqlDbType.NVarChar).Value = userID;
                    // Deleted is always sent as true together with the ID. This flag is the same
                    // one that FilterOutDeletedUsers and GetAllUsersWhereUserHaveAccessrights
                    // test, and what the procedure does with the row is decided on the database
                    // side.
                    dPOfficeCommand.Parameters.Add("Deleted", SqlDbType.Bit).Value = true;
                    dPOfficeConnection.Open();
                    dPOfficeCommand.ExecuteNonQuery();
                }
                dPOfficeConnection.Close();
            }
        }

        /// <summary>
        /// Uppdaterar en användare
        /// </summary>
        public static void UpdateUser(UserClass userClass)
        {
            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("UpdateUser"))
                {
                    dPOfficeCommand.Connection = dPOfficeConnection;

                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;

                    dPOfficeCommand.Parameters.Add("UserID", SqlDbType.NVarChar).Value = userClass.ID;
                    // Every field of the user, including the password and all access-right flags,
                    // is sent from the object. The caller should therefore start from a fully
                    // loaded UserClass, for example from GetUserFromID, and change only what it
                    // needs; a partly filled object sends its default values.
                    dPOfficeCommand.Parameters.Add("FirstName", SqlDbType.NVarChar).Value = userClass.FirstName;
                    dPOfficeCommand.Parameters.Add("FamilyName", SqlDbType.NVarChar).Value = userClass.FamilyName;

                    dPOfficeCommand.Parameters.Add("Country", SqlDbType.NVarChar).Value = userClass.Country;
                    dPOfficeCommand.Parameters.Add("AddressLineOne", SqlDbType.NVarChar).Value = userClass.AddressLineOne;
                    dPOfficeCommand.Parameters.Add("AddressLineTwo", SqlDbType.NVarChar).Value = userClass.AddressLineTwo;
                    dPOfficeCommand.Parameters.Add("AddressLineThree", SqlDbType.NVarChar).Value = userClass.AddressLineThree;
                    dPOfficeCommand.Parameters.Add("EMailAdress", SqlDbType.NVarChar).Value = userClass.EMailAdress;
                    dPOfficeCommand.Parameters.Add("CellPhoneNumber", SqlDbType.NVarChar).Value = userClass.CellPhoneNumber;
                    dPOfficeCommand.Parameters.Add("OfficePhoneNumber", SqlDbType.NVarChar).Value = userClass.OfficePhoneNumber;

                    dPOfficeCommand.Parameters.Add("Username", SqlDbType.NVarChar).Value = userClass.Username;
                    dPOfficeCommand.Parameters.Add("Password", SqlDbType.NVarChar).Value = userClass.Password;

                    dPOfficeCommand.Parameters.Add("CompanyID", SqlDbType.BigInt).Value = userClass.CompanyID;
                    dPOfficeCommand.Parameters.Add("UserType", SqlDbType.SmallInt).Value = Convert.ToInt16(userClass.UserType);

                    dPOfficeCommand.Parameters.Add("AdministrativeContactPerson", SqlDbType.Bit).Value = userClass.AdministrativeContactPerson;
                    dPOfficeCommand.Parameters.Add("TechnicalContactPerson", SqlDbType.Bit).Value = userClass.TechnicalContactPerson;

                    dPOfficeCommand.Parameters.Add("Deleted", SqlDbType.Bit).Value = userClass.Deleted;

                    dPOfficeCommand.Parameters.Add("SiteAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.SiteAdministration;
                    dPOfficeCommand.Parameters.Add("UpLoadPlanFiles", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.UpLoadPlanFiles;
                    dPOfficeCommand.Parameters.Add("UpLoadDocumentation", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.UpLoadDocumentation;
                    dPOfficeCommand.Parameters.Add("UserAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.UserAdministration;
                    dPOfficeCommand.Parameters.Add("CompanyAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.CompanyAdministration;
                    dPOfficeCommand.Parameters.Add("ProgramUpdateAdministration", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.ProgramUpdateAdministration;
                    dPOfficeCommand.Parameters.Add("ReadFiles", SqlDbType.Bit).Value = userClass.AccessRightsInOwnCompany.ReadFiles;

                    // AccessRightID tells the procedure which access-right row the flags belong
                    // to. GetUserFromID fills it in, which is another reason to update an object
                    // loaded by that method.
                    dPOfficeCommand.Parameters.Add("AccessRightID", SqlDbType.BigInt).Value = userClass.AccessRightsInOwnCompany.ID;

                    // The login counter travels with the rest of the record, so a caller that
                    // increments NumberOfTimesLoggedIn persists it through this method.
                    dPOfficeCommand.Parameters.Add("NumberOfTimesLoggedIn", SqlDbType.BigInt).Value = userClass.NumberOfTimesLoggedIn;

                    dPOfficeConnection.Open();
                    dPOfficeCommand.ExecuteNonQuery();
                }
                dPOfficeConnection.Close();
            }
        }

        /// <summary>
        /// Hämtar användare från ID
        /// </summary>
        public static UserClass GetUserFromID(long userID, SqlConnection dPOfficeConnection)
        {
            // If the procedure returns no row, this default-constructed user is what gets
            // returned. TryToFindUserFromID relies on its ID not being positive in that case.
            UserClass user = new UserClass();

            using (SqlCommand dPOfficeCommand = new SqlCommand("GetUser", dPOfficeConnection))
            {
                dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                dPOfficeCommand.Parameters.Add("UserID", SqlDbType.BigInt).Value = userID;

                // This using has no braces, so its scope is just the while loop. The reader is
                // disposed as soon as the loop ends, before the second command runs, because the
                // shared connection cannot execute a new command while a reader is still open on
                // it.
                using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                
                while (dataReader.Read())
                {
                    user = new UserClass(dataReader.GetInt64(13), dataReader.GetInt64(0));

                    user.FirstName = dataReader.GetString(Indexes.User.FirstName);
                    user.FamilyName = dataReader.GetString(Indexes.User.FamilyName);
                    user.AddressLineOne = dataReader.GetString(Indexes.User.AddressLineOne);
                    user.AddressLineTwo = dataReader.GetString(Indexes.User.AddressLineTwo);
                    user.AddressLineThree = dataReader.GetString(Indexes.User.AddressLineThree);
                    user.Country = dataReader.GetString(Indexes.User.Country);
                    user.EMailAdress = dataReader.GetString(Indexes.User.EMailAdress);
                    user.OfficePhoneNumber = dataReader.GetString(Indexes.User.OfficePhoneNumber);
                    user.CellPhoneNumber = dataReader.GetString(Indexes.User.CellPhoneNumber);

                    user.Username = dataReader.GetString(Indexes.User.Username);
                    user.Password = dataReader.GetString(Indexes.User.Password);

                    // Database DateTime values are wrapped in DateTimeDP here, the same way
                    // LastLoggedIn and LastTimeMessagesRead are wrapped below.
                    user.TimeCreated = new DateTimeDP(dataReader.GetDateTime(Indexes.User.TimeCreated));

                    user.UserType = (UserType)dataReader.GetInt16(Indexes.User.UserType);

                    user.TechnicalContactPerson = dataReader.GetBoolean(Indexes.User.TechnicalContactPerson);
                    user.AdministrativeContactPerson = dataReader.GetBoolean(Indexes.User.AdministrativeContactPerson);

                    user.LastLoggedIn = new DateTimeDP(dataReader.GetDateTime(Indexes.User.LastLoggedIn));

                    user.NumberOfTimesLoggedIn = dataReader.GetInt64(Indexes.User.NumberOfTimesLoggedIn);

                    user.Deleted = dataReader.GetBoolean(Indexes.User.Deleted);

                    // The AccessRightID read here is the key for the second query below. When no
                    // user row was found, the default ID of the new UserClass is sent instead.
                    user.AccessRightsInOwnCompany.ID = dataReader.GetInt64(Indexes.User.AccessRightID);

                    user.LastTimeMessagesRead = new DateTimeDP(dataReader.GetDateTime(Indexes.User.LastTimeMessagesRead));
                }
            }

            // A second procedure fills in the access-right flags on the same open connection, so a
            // user is only complete after both queries have run.
            using (SqlCommand dPOfficeCommand = new SqlCommand("GetAccessRights", dPOfficeConnection))
            {
                dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                dPOfficeCommand.Parameters.Add("AccessRightID", SqlDbType.BigInt).Value = user.AccessRightsInOwnCompany.ID;

                // The same brace-less using pattern: the reader lives only for the loop, so it is
                // closed before the company-name lookup.
                using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())

                while (dataReader.Read())
                {
                    user.AccessRightsInOwnCompany.SiteAdministration = dataReader.GetBoolean(Indexes.AccessRight.SiteAdministration);
                    user.AccessRightsInOwnCompany.UpLoadPlanFiles = dataReader.GetBoolean(Indexes.AccessRight.UpLoadPlans);

                    user.AccessRightsInOwnCompany.UserAdministration = dataReader.GetBoolean(Indexes.AccessRight.UserAdministration);
                    user.AccessRightsInOwnCompany.CompanyAdministration = dataReader.GetBoolean(Indexes.AccessRight.CompanyAdministration);
                    user.AccessRightsInOwnCompany.ProgramUpdateAdministration = dataReader.GetBoolean(Indexes.AccessRight.ProgramUpdateAdministration);
                    user.AccessRightsInOwnCompany.UpLoadDocumentation = dataReader.GetBoolean(Indexes.AccessRight.UpLoadDocumentation);
                    user.AccessRightsInOwnCompany.ReadFiles = dataReader.GetBoolean(Indexes.AccessRight.ReadFiles);
                }
            }
            // The company name is looked up separately by CompanyID, and this happens even when no
            // user row was found.
            user.CompanyName = CompanyOperations.GetCompanyNameFromID(user.CompanyID);

            return user;
        }

        public static UserClass TryToFindUserFromID(long userID, out bool userFound, SqlConnection dPOfficeConnection)
        {
            UserClass user = GetUserFromID(userID, dPOfficeConnection);

            // A user counts as found only when its ID is greater than zero. Example: the default
            // user returned for an unknown ID has an ID that is not positive, so userFound is
            // false, but that user object is still returned.
            if (user.ID > 0)
                userFound = true;
            else
                userFound = false;

            return user;
        }

        /// <summary>
        /// Hämtar användarnamnet för en användare från ID
        /// </summary>
        public static string GetUserNameFromID(long userID)
        {
            // Returns an empty string when the procedure returns no row, so callers cannot tell a
            // missing user from one whose name is empty.
            string userName = string.Empty;

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("GetUserNameFromID", dPOfficeConnection))
                {
                    dPOfficeConnection.Open();
                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    dPOfficeCommand.Parameters.Add("UserID", SqlDbType.BigInt).Value = userID;

                    using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            userName = dataReader.GetString(0);
                        }
                    }
                }
            }
            return userName;
        }

        /// <summary>
        /// Same lookup as the overload above, but it runs on the caller's open connection so it can
        /// be used alongside GetUserFromID without opening another connection.
        /// </summary>
        public static string GetUserNameFromID(long userID, SqlConnection dPOfficeConnection)
        {
            string userName = string.Empty;

            using (SqlCommand dPOfficeCommand = new SqlCommand("GetUserNameFromID", dPOfficeConnection))
            {
                dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                dPOfficeCommand.Parameters.Add("UserID", SqlDbType.BigInt).Value = userID;

                using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        userName = dataReader.GetString(0);
                    }
                }
            }
            return userName;
        }

        /// <summary>
        /// Hämtar alla email-adresser från alla aktiva användare
        /// </summary>
        public static string[] GetEmailAddresses()
        {
            // Addresses are collected in the order the procedure returns them. Duplicates are kept
            // as they are.
            List<string> eMailAddresses = new List<string>();

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("GetEMailAddresses", dPOfficeConnection))
                {
                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;

                    dPOfficeConnection.Open();

                    using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string eMailStr = dataReader.GetString(0);

                            // Empty strings are skipped, so users with no address stored add
                            // nothing to the list. A NULL in the column would make GetString throw
                            // instead.
                            if (eMailStr != string.Empty)
                                eMailAddresses.Add(eMailStr);
                        }
                    }
                }
            }
            // Returns an empty array, never null, when no addresses are found.
            return eMailAddresses.ToArray();
        }

        /// <summary>
        /// Hämtar alla email-adresser från alla aktiva användare i ett land
        /// </summary>
        public static string[] GetEmailAddressesFromCountry(string countryCode)
        {
            List<string> eMailAddresses = new List<string>();

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("GetEMailAddressesFromCountry", dPOfficeConnection))
                {
                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    // The country code is passed through unchanged, so it must use the same format
                    // as the Country values stored by CreateNewUser and UpdateUser.
                    dPOfficeCommand.Parameters.Add("Country", SqlDbType.NVarChar).Value = countryCode;

                    dPOfficeConnection.Open();

                    using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string eMailStr = dataReader.GetString(0);

                            if (eMailStr != string.Empty)
                                eMailAddresses.Add(eMailStr);
                        }
                    }
                }
            }
            return eMailAddresses.ToArray();
        }

        /// <summary>
        /// Same pattern as the other two address lookups, but scoped to one company; empty
        /// addresses are skipped in the same way.
        /// </summary>
        public static string[] GetEmailAddressesForCompany(long companyID)
        {
            List<string> eMailAddresses = new List<string>();

            using (SqlConnection dPOfficeConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand dPOfficeCommand = new SqlCommand("GetEMailAddressesForCompany", dPOfficeConnection))
                {
                    dPOfficeCommand.CommandType = CommandType.StoredProcedure;
                    dPOfficeCommand.Parameters.Add("CompanyID", SqlDbType.NVarChar).Value = companyID;

                    dPOfficeConnection.Open();

                    using (SqlDataReader dataReader = dPOfficeCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            string eMailStr = dataReader.GetString(0);

                            if (eMailStr != string.Empty)
                                eMailAddresses.Add(eMailStr);
                        }
                    }
                }
            }
            // As with the other lookups, the result is an empty array rather than null when the
            // company has no stored addresses.
            return eMailAddresses.ToArray();
        }


    }
}
