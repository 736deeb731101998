namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    /// <summary>
    /// Column numbers of the rows the user operations read whole.
    /// </summary>
    public static class Indexes
    {
        /// <summary>
        /// A row of GetUser: column 0 is the user ID and column 13 the company ID.
        /// </summary>
        public static class User
        {
            public const int FirstName = 1;
            public const int FamilyName = 2;
            public const int AddressLineOne = 3;
            public const int AddressLineTwo = 4;
            public const int AddressLineThree = 5;
            public const int Country = 6;
            public const int EMailAdress = 7;
            public const int OfficePhoneNumber = 8;
            public const int CellPhoneNumber = 9;
            public const int Username = 10;
            public const int Password = 11;
            public const int TimeCreated = 12;
            public const int UserType = 14;
            public const int TechnicalContactPerson = 15;
            public const int AdministrativeContactPerson = 16;
            public const int LastLoggedIn = 17;
            public const int NumberOfTimesLoggedIn = 18;
            public const int Deleted = 19;
            public const int AccessRightID = 20;
            public const int LastTimeMessagesRead = 21;
        }

        /// <summary>
        /// A row of GetAccessRights: column 0 is the ID of the rights.
        /// </summary>
        public static class AccessRight
        {
            public const int SiteAdministration = 1;
            public const int UpLoadPlans = 2;
            public const int UserAdministration = 3;
            public const int CompanyAdministration = 4;
            public const int ProgramUpdateAdministration = 5;
            public const int UpLoadDocumentation = 6;
            public const int ReadFiles = 7;
        }
    }
}
