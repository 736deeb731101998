/*
 * Describes the licence of one field computer: its hardware identity, owner, renter and dealer,
 * its current licence level, and the payments made for it by year and level. The constructor
 * creates the payment list empty. Its setter is private, so the list object is never replaced, and
 * entries come from AddPaymentHistory or from calls on the list itself.
 */
using System.Collections.Generic;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// The licence of a field computer, who owns and rents it, and what has been paid for it.
    /// </summary>
    public class PositionSystemComputerLicenseClass
    {
        /// <summary>
        /// Stored as a byte. 0 is the unlicensed level, so a CurrentLicense that was never set
        /// reads as ZalriViaUnLicensed.
        /// </summary>
        public enum LicenseTypes : byte
        {
            ZalriViaUnLicensed = 0,
            ZalriViaBasic = 1,
            ZalriViaProfessional = 2
        }

        /// <summary>
        /// One payment for a licence level in a year.
        /// </summary>
        public class PaymentHistory
        {
            public long CompanyPaidToId { get; set; }
            public string CompanyNamePaidTo { get; set; }
            public LicenseTypes LevelPaidFor { get; set; }
            public int Year { get; set; }
            public DateTimeDP TimeChanged { get; set; }
            public long ChangedByUserID { get; set; }
            public string UserNameChanged { get; set; }
        }

        public PositionSystemComputerLicenseClass()
        {
            PaymentHistories = new List<PaymentHistory>();
        }

        public long HardwareID { get; set; }
        public string Uniqueidentifier { get; set; }
        public long CompanyOwner { get; set; }
        public string CompanyOwnerName { get; set; }
        public LicenseTypes CurrentLicense { get; set; }
        public long LastCoordinator { get; set; }
        public bool RentalKit { get; set; }
        public long CompanyRenter { get; set; }
        public string DealerCompany { get; set; }
        public List<PaymentHistory> PaymentHistories { get; private set; }

        /// <summary>
        /// Appends without checking for duplicates, order or null, so the same payment added twice
        /// appears twice.
        /// </summary>
        public void AddPaymentHistory(PaymentHistory payment)
        {
            PaymentHistories.Add(payment);
        }
    }
}
