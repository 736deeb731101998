using System;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A company, with its address and, when asked for, its statistics.
    /// </summary>
    public class CompanyClass
    {
        /// <summary>
        /// Text that may stand in a stored company name and is removed when the name is shown.
        /// </summary>
        public const string CompanyNameSplitter = "|";

        /// <summary>
        /// The number of rows the company has in each part of the database.
        /// </summary>
        public struct CompanyStatsStruct
        {
            public int NumberOfSites;
            public int NumberOfPlanFiles;
            public int NumberOfDocumentations;
            public int NumberOfKits;
            public int NumberOfBackups;
            public int NumberOfMeasuringDevices;
            public int NumberOfUsers;
        }

        public CompanyClass(long id)
        {
            ID = id;
        }

        public long ID { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string AddressLineOne { get; set; }
        public string AddressLineTwo { get; set; }
        public string AddressLineThree { get; set; }
        public string EMailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string HomePage { get; set; }
        public bool Deleted { get; set; }
        public long CreatedByCompanyID { get; set; }
        public CompanyType CompanyType { get; set; }
        public DateTimeDP TimeCreated { get; set; }
        public CompanyStatsStruct CompanyStats;

        /// <summary>
        /// Returns the companies ordered by name.
        /// </summary>
        public static CompanyClass[] SortByName(CompanyClass[] companies)
        {
            CompanyClass[] sorted = (CompanyClass[])companies.Clone();
            Array.Sort(sorted, (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            return sorted;
        }
    }
}
