/*
 * Reads and writes company records, and reads a company's users, through stored procedures on the
 * office database. Two connection styles are used. Most methods build their own SqlConnection from
 * RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase, open it and dispose it before
 * returning. GetCompanyNamesFromID, GetAllCompaniesWhereCompanyHaveAccessrights,
 * GetAllDealerCompaniesWhereCompanyHaveAccessrights and GetAllUsersInCompany run on a connection
 * the caller passes in and never open it, so the caller must open it first and keep it open. The
 * list methods collect rows in turn and, apart from the two name and user readers, return them
 * through CompanyClass.SortByName.
 */
using System;
using System.Data.SqlClient;
using ClassDefinitions;

namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Stateless set of static methods; no field is shared between calls, so each call stands on
    /// its own apart from the caller-owned connection some of them take.
    /// </summary>
    public class CompanyOperations
    {



        /// <summary>
        /// Returns column 0 of the row the procedure yields, or an empty string when it yields no
        /// row; if several rows come back, each overwrites the last, so the final row wins.
        /// </summary>
        public static string GetCompanyNameFromID(long companyID)
        {

            string name = string.Empty;
            

            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyNameFromCompanyIDGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;


                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;



                    // The connection is opened only after the command and its parameter are built,
                    // and ExecuteReader below needs it open.
                    sqlConnection.Open();

                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {

                            name = sqlReader.GetString(0);

                        }
                    }
                }


                sqlConnection.Close();
            }


            return name;
        }

        /// <summary>
        /// Runs the same command once per site on the caller's connection, appending every name
        /// each query returns. The result is not index-aligned with sites: with site IDs 5 and 7,
        /// if 5 returns no row and 7 returns "A", the result is just ["A"], and a site returning
        /// two rows adds two names.
        /// </summary>
        public static string[] GetCompanyNamesFromID(SiteClass[] sites, SqlConnection dPOfficeConnection)
        {

            System.Collections.Generic.List<string> nameList = new System.Collections.Generic.List<string>();


            using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyNameFromCompanyIDGet", dPOfficeConnection))
            {
                sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                // The parameter must exist before the loop can set it by name; this first value is
                // only a starting point that the loop overwrites, and for an empty sites array no
                // query runs and an empty array is returned.
                sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = sites.Length > 0 ? sites[0].CompanyID : 0;


                for (int i = 0; i < sites.Length; i++)
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;
                    sqlCommand.Parameters["@CompanyID"].Value = sites[i].CompanyID;

                    // Each reader is disposed before the next ExecuteReader on the same command,
                    // because a connection without multiple active result sets allows only one
                    // open reader at a time.
                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {

                            nameList.Add(sqlReader.GetString(0));

                        }
                    }
                }
            }

            return nameList.ToArray();
        }

        /// <summary>
        /// Starts from CompanyType.Dealer, so a company ID with no matching row comes back as
        /// Dealer rather than failing.
        /// </summary>
        public static CompanyType GetCompanyTypeFromID(long companyID)
        {
            CompanyType type = CompanyType.Dealer;

            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyTypeFromCompanyIDGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;


                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;



                    sqlConnection.Open();

                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {

                            // GetInt16 requires the column to be a SQL smallint; any other column
                            // type makes it throw InvalidCastException before the cast to
                            // CompanyType happens.
                            type = (CompanyType)sqlReader.GetInt16(0);

                        }
                    }


                    sqlConnection.Close();
                }
            }


            return type;
        }


        /// <summary>
        /// Treats the scalar result as a count: any value above zero means the name already exists
        /// in that country, zero or less means it does not.
        /// </summary>
        public static bool IsCompanyNamePresentInCountry(string companyName, string companyCountryID)
        {
            bool isNamePresent = false;

            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyNameFromNameAndCountryGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    sqlCommand.Parameters.Add("@CompanyName", System.Data.SqlDbType.NVarChar).Value = companyName;
                    sqlCommand.Parameters.Add("@CompanyCountryID", System.Data.SqlDbType.NVarChar).Value = companyCountryID;

                    sqlConnection.Open();

                    // ExecuteScalar returns the first column of the first row, so the procedure
                    // must return an int there; with no row it yields null, and unboxing null to
                    // int throws instead of returning false.
                    int valueFromQuerry = (int)sqlCommand.ExecuteScalar();


                    if (valueFromQuerry > 0)
                    {
                        isNamePresent = true;
                    }
                    else
                    {
                        isNamePresent = false;
                    }

                    sqlConnection.Close();
                }
            }


            return isNamePresent;
        }


        /// <summary>
        /// Inserts a new company row; no company ID is sent, so the ID comes from the database side
        /// and is not written back into companyClass.
        /// </summary>
        public static void CreateNewCompany(CompanyClass companyClass)
        {


            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyAdd"))
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;


                    sqlCommand.Parameters.Add("@CompanyName", System.Data.SqlDbType.NVarChar).Value = companyClass.Name;
                    sqlCommand.Parameters.Add("@CountryID", System.Data.SqlDbType.NVarChar).Value = companyClass.Country;
                    sqlCommand.Parameters.Add("@AddressLineOne", System.Data.SqlDbType.NVarChar).Value = companyClass.AddressLineOne;
                    sqlCommand.Parameters.Add("@AddressLineTwo", System.Data.SqlDbType.NVarChar).Value = companyClass.AddressLineTwo;
                    sqlCommand.Parameters.Add("@AddressLineThree", System.Data.SqlDbType.NVarChar).Value = companyClass.AddressLineThree;
                    sqlCommand.Parameters.Add("@EMailAddress", System.Data.SqlDbType.NVarChar).Value = companyClass.EMailAddress;
                    sqlCommand.Parameters.Add("@PhoneNumber", System.Data.SqlDbType.NVarChar).Value = companyClass.PhoneNumber;
                    sqlCommand.Parameters.Add("@Deleted", System.Data.SqlDbType.Bit).Value = companyClass.Deleted;
                    sqlCommand.Parameters.Add("@CreatedByCompanyID", System.Data.SqlDbType.BigInt).Value = companyClass.CreatedByCompanyID;
                    // Convert.ToInt16 turns the enum into its numeric value for the smallint
                    // parameter, matching the GetInt16 reads elsewhere in this class; an enum
                    // value outside the Int16 range makes it throw OverflowException.
                    sqlCommand.Parameters.Add("@CompanyType", System.Data.SqlDbType.SmallInt).Value = System.Convert.ToInt16(companyClass.CompanyType);
                    sqlCommand.Parameters.Add("@HomePage", System.Data.SqlDbType.NVarChar).Value = companyClass.HomePage;

                    sqlConnection.Open();

                    sqlCommand.ExecuteNonQuery();
                }

                sqlConnection.Close();
            }
        }




        public static void UpdateCompany(CompanyClass companyClass)
        {


            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyUpdate"))
                {
                    sqlCommand.Connection = sqlConnection;
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.NVarChar).Value = companyClass.ID;
                    sqlCommand.Parameters.Add("@CompanyName", System.Data.SqlDbType.NVarChar).Value = companyClass.Name;
                    sqlCommand.Parameters.Add("@CountryID", System.Data.SqlDbType.NVarChar).Value = companyClass.Country;
                    sqlCommand.Parameters.Add("@AddressLineOne", System.Data.SqlDbType.NVarChar).Value = companyClass.AddressLineOne;
                    sqlCommand.Parameters.Add("@AddressLineTwo", System.Data.SqlDbType.NVarChar).Value = companyClass.AddressLineTwo;
                    sqlCommand.Parameters.Add("@AddressLineThree", System.Data.SqlDbType.NVarChar).Value = companyClass.AddressLineThree;
                    sqlCommand.Parameters.Add("@EMailAddress", System.Data.SqlDbType.NVarChar).Value = companyClass.EMailAddress;
                    sqlCommand.Parameters.Add("@HomePage", System.Data.SqlDbType.NVarChar).Value = companyClass.HomePage;
                    sqlCommand.Parameters.Add("@PhoneNumber", System.Data.SqlDbType.NVarChar).Value = companyClass.PhoneNumber;
                    sqlCommand.Parameters.Add("@Deleted", System.Data.SqlDbType.Bit).Value = companyClass.Deleted;
                    sqlCommand.Parameters.Add("@CompanyType", System.Data.SqlDbType.SmallInt).Value = System.Convert.ToInt16(companyClass.CompanyType);

                    sqlConnection.Open();

                    sqlCommand.ExecuteNonQuery();
                }

                sqlConnection.Close();
            }
        }


        /// <summary>
        /// Builds partial CompanyClass objects from four columns in fixed order: ID as bigint,
        /// name, country and type as smallint. Every other property keeps whatever the constructor
        /// gives it, so these results are not full records; GetCompanyFromID loads a full one.
        /// </summary>
        public static CompanyClass[] GetCompaniesFromName(string companyName)
        {
            System.Collections.ArrayList companyArray = new System.Collections.ArrayList();

            // Placeholder only; it is replaced by the array built from the reader before it is
            // ever returned.
            CompanyClass[] companyArrayToReturn = new CompanyClass[0];

            SqlDataReader sqlReader;
            SqlConnection sqlConnection;

           


            sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (sqlConnection)
            {

                // Here the connection is opened before the command is created, unlike the
                // single-value lookups; either order works as long as it is open before
                // ExecuteReader.
                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompaniesNameFromNameGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    sqlCommand.Parameters.Add("@CompanyName", System.Data.SqlDbType.NVarChar).Value = companyName;


                    using (sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            CompanyClass currentCompany = new CompanyClass(sqlReader.GetInt64(0));

                            currentCompany.Name = sqlReader.GetString(1);

                            currentCompany.Country = sqlReader.GetString(2);

                            currentCompany.CompanyType = (CompanyType)sqlReader.GetInt16(3);


                            companyArray.Add(currentCompany);
                        }
                    }
                }


                // ArrayList.ToArray(Type) returns a plain Array, so the cast is needed to get a
                // typed CompanyClass[]; with no rows this gives an empty array.
                companyArrayToReturn = (CompanyClass[])companyArray.ToArray(typeof(CompanyClass));

                sqlConnection.Close();
            }

            return CompanyClass.SortByName(companyArrayToReturn);
        }




        /// <summary>
        /// Same four-column mapping as GetCompaniesFromName, but on the caller's connection, which
        /// must already be open because nothing here opens it.
        /// </summary>
        public static CompanyClass[] GetAllCompaniesWhereCompanyHaveAccessrights(long companyID, SqlConnection dPOfficeConnection)
        {
            System.Collections.ArrayList companyArray = new System.Collections.ArrayList();
            CompanyClass[] companyArrayToReturn = new CompanyClass[0];

            SqlDataReader sqlReader;
          

            using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompaniesAllThatCompanyIDCanSeeGet", dPOfficeConnection))
            {
                sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;

                using (sqlReader = sqlCommand.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        CompanyClass currentCompany = new CompanyClass(sqlReader.GetInt64(0));

                        currentCompany.Name = sqlReader.GetString(1);

                        currentCompany.Country = sqlReader.GetString(2);

                        currentCompany.CompanyType = (CompanyType)sqlReader.GetInt16(3);


                        companyArray.Add(currentCompany);
                    }
                }

            }

            companyArrayToReturn = (CompanyClass[])companyArray.ToArray(typeof(CompanyClass));


            return CompanyClass.SortByName(companyArrayToReturn);
        }


        /// <summary>
        /// Reads only ID, name and country; column 3 is not read, so CompanyType on each result
        /// stays at the value the CompanyClass constructor sets.
        /// </summary>
        public static CompanyClass[] GetAllDealerCompaniesWhereCompanyHaveAccessrights(long companyID, SqlConnection dPOfficeConnection)
        {
            System.Collections.ArrayList companyArray = new System.Collections.ArrayList();
            CompanyClass[] companyArrayToReturn = new CompanyClass[0];

            SqlDataReader sqlReader;


            using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompaniesAllDealersThatCompanyIDCanSeeGet", dPOfficeConnection))
            {
                sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;

                using (sqlReader = sqlCommand.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        CompanyClass currentCompany = new CompanyClass(sqlReader.GetInt64(0));

                        currentCompany.Name = sqlReader.GetString(1);

                        currentCompany.Country = sqlReader.GetString(2);
                        
                        companyArray.Add(currentCompany);
                    }
                }

            }

            companyArrayToReturn = (CompanyClass[])companyArray.ToArray(typeof(CompanyClass));


            return CompanyClass.SortByName(companyArrayToReturn);
        }



        /// <summary>
        /// Same four-column mapping and sorting as GetCompaniesFromName, for the company and the
        /// companies the procedure returns under it.
        /// </summary>
        public static CompanyClass[] GetCompanyAndSubCompanies(long companyID)
        {

            System.Collections.ArrayList companyArray = new System.Collections.ArrayList();

            CompanyClass[] companyArrayToReturn = new CompanyClass[0];

            SqlDataReader sqlReader;
            SqlConnection sqlConnection;




            sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (sqlConnection)
            {

                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyAndSubCompaniesGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;


                    using (sqlReader = sqlCommand.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            CompanyClass currentCompany = new CompanyClass(sqlReader.GetInt64(0));

                            currentCompany.Name = sqlReader.GetString(1);

                            currentCompany.Country = sqlReader.GetString(2);

                            currentCompany.CompanyType = (CompanyType)sqlReader.GetInt16(3);


                            companyArray.Add(currentCompany);
                        }
                    }
                }


                companyArrayToReturn = (CompanyClass[])companyArray.ToArray(typeof(CompanyClass));

                sqlConnection.Close();
            }

            return CompanyClass.SortByName(companyArrayToReturn);

        }

        /// <summary>
        /// Merges two queries on one connection into one sorted list. Companies from the
        /// company-level procedure are added only when the user has CompanyAdministration in their
        /// own company; companies from the user-level procedure are always added. Nothing removes
        /// duplicates, so a company returned by both queries appears twice.
        /// </summary>
        public static CompanyClass[] GetAllCompaniesWhereUserCanGiveAccessrights(UserClass userClass)
        {
            System.Collections.ArrayList companyArray = new System.Collections.ArrayList();
            System.Data.SqlClient.SqlDataReader sqlReaderTwo;

            SqlDataReader sqlReader;
            SqlConnection sqlConnection;

            CompanyClass[] companyArrayToReturn = new CompanyClass[0];

            sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase);
            using (sqlConnection)
            {
                sqlConnection.Open();

                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompaniesWhereUserCanGiveAccessrightsGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = userClass.CompanyID;

                    // The first command is built either way, but it runs only for administrators;
                    // for example, when CompanyAdministration is false the result holds only the
                    // rows from the second query.
                    if (userClass.AccessRightsInOwnCompany.CompanyAdministration == true)
                    {
                        using (sqlReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlReader.Read())
                            {
                                CompanyClass currentCompany = new CompanyClass(sqlReader.GetInt64(0));

                                currentCompany.Name = sqlReader.GetString(1);

                                currentCompany.Country = sqlReader.GetString(2);

                                currentCompany.CompanyType = (CompanyType)sqlReader.GetInt16(3);


                                companyArray.Add(currentCompany);
                            }
                        }
                    }
                }

                using (SqlCommand sqlCommandTwo = new SqlCommand("ZalriViaCompaniesWhereUserHaveAccessrightsGet", sqlConnection))
                {
                    sqlCommandTwo.CommandType = System.Data.CommandType.StoredProcedure;

                    sqlCommandTwo.Parameters.Add("@UserID", System.Data.SqlDbType.BigInt).Value = userClass.ID;

                 

                    // The first reader has already been disposed by its using block, which lets
                    // this second reader open on the same connection.
                    using (sqlReaderTwo = sqlCommandTwo.ExecuteReader())
                    {                        
                        while (sqlReaderTwo.Read())
                        {
                            CompanyClass currentCompany = new CompanyClass(sqlReaderTwo.GetInt64(0));

                            currentCompany.Name = sqlReaderTwo.GetString(1);

                            currentCompany.Country = sqlReaderTwo.GetString(2);

                            currentCompany.CompanyType = (CompanyType)sqlReaderTwo.GetInt16(3);


                            companyArray.Add(currentCompany);
                        }
                    }

                }

                companyArrayToReturn = (CompanyClass[])companyArray.ToArray(typeof(CompanyClass));

                sqlConnection.Close();
            }

            return CompanyClass.SortByName(companyArrayToReturn);
        }

        /// <summary>
        /// The returned object is built from companyID before any query runs, so an unknown ID
        /// still yields a CompanyClass with that ID and default fields; CompanyIDExists is the way
        /// to tell the two cases apart.
        /// </summary>
        public static CompanyClass GetCompanyFromID(long companyID)
        {
            CompanyClass companyToReturn = new CompanyClass(companyID);


            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyFromCompanyIDGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;


                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;


                    sqlConnection.Open();

                    using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                    {
                        // Expects twelve columns in this fixed order; a NULL in any column makes
                        // its typed getter throw, and if several rows come back the last one's
                        // values remain.
                        while (sqlReader.Read())
                        {
                            // String.Replace removes every occurrence of CompanyNameSplitter, so
                            // the name handed back never contains it even if the stored name does.
                            companyToReturn.Name = sqlReader.GetString(0).Replace(ClassDefinitions.CompanyClass.CompanyNameSplitter, string.Empty);
                            companyToReturn.AddressLineOne = sqlReader.GetString(1);
                            companyToReturn.AddressLineTwo = sqlReader.GetString(2);
                            companyToReturn.AddressLineThree = sqlReader.GetString(3);
                            companyToReturn.Country = sqlReader.GetString(4);
                            companyToReturn.EMailAddress = sqlReader.GetString(5);
                            companyToReturn.PhoneNumber = sqlReader.GetString(6);
                            companyToReturn.HomePage = sqlReader.GetString(7);
                            companyToReturn.Deleted = sqlReader.GetBoolean(8);
                            // The database DateTime is wrapped in the DateTimeDP type that
                            // CompanyClass.TimeCreated uses.
                            companyToReturn.TimeCreated = new ZalriViaTimeAndPlace.TimeDP.DateTimeDP(sqlReader.GetDateTime(9));
                            companyToReturn.CreatedByCompanyID = sqlReader.GetInt64(10);
                            companyToReturn.CompanyType = (CompanyType)sqlReader.GetInt16(11);
                        }

                        sqlReader.Close();
                    }

                    sqlConnection.Close();
                }
            }


            return companyToReturn;
        }

        /// <summary>
        /// Same scalar pattern as IsCompanyNamePresentInCountry: an int above zero means found, and
        /// the procedure must return a row or the unboxing cast throws.
        /// </summary>
        public static bool CompanyIDExists(long companyID)
        {
            bool companyFound = false;

            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {
                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyFromCompanyIDCheck", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;

                    sqlConnection.Open();

                    int valueFromQuerry = (int)sqlCommand.ExecuteScalar();
         
                    
                    if (valueFromQuerry > 0)
                    {
                        companyFound = true;
                    }
       
                    sqlConnection.Close();
                }
            }

            return companyFound;
        }

        /// <summary>
        /// Fills CompanyStats for each element of companies in place, reusing one command and one
        /// open connection for the whole loop. An element whose query returns no row keeps its
        /// previous CompanyStats; if several rows return, a fresh struct is made for each, so the
        /// last row wins.
        /// </summary>
        public static void GetCompanyStats(ref CompanyClass[] companies)
        {


            using (SqlConnection sqlConnection = new SqlConnection(RemoteDatabaseStrings.ConnectionStringZalriViaOfficeDatabase))
            {


                using (SqlCommand sqlCommand = new SqlCommand("ZalriViaCompanyStatsGet", sqlConnection))
                {
                    sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                    // Starting value only, overwritten with each company's ID inside the loop;
                    // with an empty array the connection is still opened but no query runs.
                    sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = 0;

                    sqlConnection.Open();

                    for (int i = 0; i < companies.Length; i++)
                    {
                        sqlCommand.Parameters["@CompanyID"].Value = companies[i].ID;

                        using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlReader.Read())
                            {
                                // The struct is reset before filling, so counts from an earlier
                                // call never mix with the new row's values.
                                companies[i].CompanyStats = new CompanyClass.CompanyStatsStruct();

                                companies[i].CompanyStats.NumberOfSites = sqlReader.GetInt32(0);

                                companies[i].CompanyStats.NumberOfPlanFiles = sqlReader.GetInt32(1);

                                companies[i].CompanyStats.NumberOfDocumentations = sqlReader.GetInt32(2);

                                companies[i].CompanyStats.NumberOfKits = sqlReader.GetInt32(3);

                                companies[i].CompanyStats.NumberOfBackups = sqlReader.GetInt32(4);

                                companies[i].CompanyStats.NumberOfMeasuringDevices = sqlReader.GetInt32(5);

                                companies[i].CompanyStats.NumberOfUsers = sqlReader.GetInt32(6);
                            }
                        }
                    }


                    sqlConnection.Close();
                }
            }


        }

        /// <summary>
        /// Reads the company's users on the caller's already-open connection and returns them in
        /// the order the procedure gives, without sorting.
        /// </summary>
        public static UserClass[] GetAllUsersInCompany(long companyID, bool filterOutDeleted, SqlConnection dPOfficeConnection)
        {
            System.Collections.Generic.List<UserClass> userArray = new System.Collections.Generic.List<UserClass>();




            using (SqlCommand sqlCommand = new SqlCommand("ZalriViaUsersFromCompanyIDGet", dPOfficeConnection))
            {
                sqlCommand.CommandType = System.Data.CommandType.StoredProcedure;

                sqlCommand.Parameters.Add("@CompanyID", System.Data.SqlDbType.BigInt).Value = companyID;

                using (SqlDataReader sqlReader = sqlCommand.ExecuteReader())
                {
                    while (sqlReader.Read())
                    {
                        // The constructor receives column 1 first and column 0 second, so the
                        // arguments are swapped relative to column order; the remaining columns
                        // are read by the ordinals in DatabaseColumns.User.
                        UserClass user = new UserClass(sqlReader.GetInt64(1), sqlReader.GetInt64(0));

                        user.Username = sqlReader.GetString(DatabaseColumns.User.UserName);

                        user.CompanyName = sqlReader.GetString(DatabaseColumns.User.CompanyName);

                        user.Country = sqlReader.GetString(DatabaseColumns.User.Country);

                        user.FirstName = sqlReader.GetString(DatabaseColumns.User.FirstName);

                        user.FamilyName = sqlReader.GetString(DatabaseColumns.User.FamilyName);

                        user.UserType = (UserType)sqlReader.GetInt16(DatabaseColumns.User.UserType);

                        // A user is kept when not deleted or when filtering is off: with
                        // filterOutDeleted true a deleted user is skipped, and with it false every
                        // row is kept. All fields are read before this test, so deleted rows still
                        // need valid column values.
                        if ((sqlReader.GetBoolean(DatabaseColumns.User.IsDeleted) == false) || (filterOutDeleted == false))
                        {
                            userArray.Add(user);

                        }
                    }
                }
            }


            return userArray.ToArray();
        }
    }
}
