/*
 * Holds one user of the office program: identity, login name and password, contact details, login
 * statistics, contact roles and the access rights in the own company. Both constructors create a
 * fresh AccessRightsClass, so its rights can be set directly after construction, as the example
 * program does, without a null check.
 */
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A user of the office program, with the rights the user has in the own company.
    /// </summary>
    public class UserClass
    {
        public UserClass()
        {
            AccessRightsInOwnCompany = new AccessRightsClass();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the access rights object exists before
        /// CompanyID and ID are set.
        /// </summary>
        public UserClass(long companyID, long id)
            : this()
        {
            CompanyID = companyID;
            ID = id;
        }

        public long ID { get; set; }
        public long CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string FamilyName { get; set; }
        public string Country { get; set; }
        public string AddressLineOne { get; set; }
        public string AddressLineTwo { get; set; }
        public string AddressLineThree { get; set; }
        public string EMailAdress { get; set; }
        public string OfficePhoneNumber { get; set; }
        public string CellPhoneNumber { get; set; }
        public UserType UserType { get; set; }
        public DateTimeDP TimeCreated { get; set; }
        public DateTimeDP LastLoggedIn { get; set; }
        public DateTimeDP LastTimeMessagesRead { get; set; }
        public long NumberOfTimesLoggedIn { get; set; }
        public bool AdministrativeContactPerson { get; set; }
        public bool TechnicalContactPerson { get; set; }
        public bool Deleted { get; set; }
        public AccessRightsClass AccessRightsInOwnCompany { get; set; }
    }
}
