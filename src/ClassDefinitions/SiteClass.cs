/*
 * Holds one building site of a company with its schedules for benchmark checks and documentation
 * sync, its export format and its folder settings. Both constructors leave NorthIsX true: the
 * two-argument one chains to the parameterless one first and then sets CompanyID and ID.
 */
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A building site of a company.
    /// </summary>
    public class SiteClass
    {
        public enum HowOftenToCheckBenchmarksEnum : byte
        {
            Never = 0,
            Daily = 1,
            Weekly = 2,
            Monthly = 3
        }

        public enum HowOftenToAutoSyncDocumentationEnum : byte
        {
            Never = 0,
            Hourly = 1,
            Daily = 2,
            Weekly = 3
        }

        /// <summary>
        /// Starts at 1: a stored 0 is read as EPQ45Encoder.
        /// </summary>
        public enum DocumentationFormatToExportEnum : byte
        {
            EPQ45Encoder = 1,
            Csv = 2,
            LandXml = 3
        }

        /// <summary>
        /// NorthIsX is the only property given a non-default value here. The schedule enums stay at
        /// 0, which is Never for both.
        /// </summary>
        public SiteClass()
        {
            NorthIsX = true;
        }

        public SiteClass(long companyID, long id)
            : this()
        {
            CompanyID = companyID;
            ID = id;
        }

        public long ID { get; set; }
        public long CompanyID { get; set; }
        public string CompanyName { get; set; }
        public string Name { get; set; }
        public SiteStatus SiteStatus { get; set; }
        public HowOftenToCheckBenchmarksEnum HowOftenToCheckBenchmarks { get; set; }
        public HowOftenToAutoSyncDocumentationEnum HowOftenToAutoSyncDocumentation { get; set; }
        /// <summary>
        /// In a new SiteClass this holds 0, which is a value no member of its enum has.
        /// </summary>
        public DocumentationFormatToExportEnum DocumentationFormatToExport { get; set; }
        public long FolderStructureID { get; set; }
        public bool UseFolderStructure { get; set; }
        public bool NorthIsX { get; set; }
        public DateTimeDP LastChanged { get; set; }
        public DateTimeDP TimeCreated { get; set; }
    }
}
