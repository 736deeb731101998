using System;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A plan file stored on a site, possibly placed in a folder of the site's folder structure.
    /// </summary>
    public class PlanClass
    {
        public PlanClass(long siteID, long id, long userIDOfUploader)
        {
            SiteID = siteID;
            ID = id;
            UserIDOfUploader = userIDOfUploader;
        }

        public long ID { get; set; }
        public long SiteID { get; set; }
        public long UserIDOfUploader { get; set; }
        public string Name { get; set; }
        public string FileExtension { get; set; }
        public DateTimeDP TimeUploaded { get; set; }
        public string UsernameOfUploader { get; set; }
        public bool InFolderSystem { get; set; }
        public long FolderSetupID { get; set; }
        public long FolderID { get; set; }
        public double SizeMegaBytes { get; set; }
        public MessageClass Comment { get; set; }

        /// <summary>
        /// Returns the plans ordered by name.
        /// </summary>
        public static PlanClass[] SortByName(PlanClass[] plans)
        {
            PlanClass[] sorted = (PlanClass[])plans.Clone();
            Array.Sort(sorted, (a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            return sorted;
        }
    }
}
