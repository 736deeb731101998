namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Column numbers of the rows of a company's user list, read by name.
    /// </summary>
    public static class DatabaseColumns
    {
        /// <summary>
        /// A row of a company's user list (GetAllUsersInCompany): column 0 is the user ID and
        /// column 1 the company ID.
        /// </summary>
        public static class User
        {
            public const int UserName = 2;
            public const int FirstName = 3;
            public const int FamilyName = 4;
            public const int CompanyName = 5;
            public const int Country = 6;
            public const int LastLoggedInToCloudDB = 7;
            public const int UserType = 8;
            public const int IsDeleted = 9;
        }
    }
}
