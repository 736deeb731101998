using System.Collections.Generic;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A kind of hardware a company makes or sells: its names per culture, part numbers, sub
    /// units, contact persons and supporting documents.
    /// </summary>
    public class HardwareSetupClass
    {
        public enum HardwareSetupTypeEnum : short
        {
            Computer = 0,
            Sensor = 1,
            Kit = 2,
            Accessory = 3
        }

        public HardwareSetupClass()
        {
            NameCulture = new Dictionary<string, string>();
            PartNumbers = new Dictionary<long, string>();
            SubUnits = new List<HardwareSetupClass>();
            ContactPersons = new List<UserClass>();
            SupportingDocuments = new List<FileInfoClass>();
        }

        public long ID { get; set; }
        public string DisplayName { get; set; }
        public HardwareSetupTypeEnum HardwareSetupType { get; set; }
        public CompanyClass CompanyOwner { get; set; }
        public long CreatedByUserID { get; set; }
        public DateTimeDP TimeCreated { get; set; }
        /// <summary>
        /// The name of the setup per culture name.
        /// </summary>
        public Dictionary<string, string> NameCulture { get; set; }
        /// <summary>
        /// Part numbers per company ID.
        /// </summary>
        public Dictionary<long, string> PartNumbers { get; set; }
        public IEnumerable<HardwareSetupClass> SubUnits { get; set; }
        public IEnumerable<UserClass> ContactPersons { get; set; }
        public IEnumerable<FileInfoClass> SupportingDocuments { get; set; }
    }
}
