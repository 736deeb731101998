/*
 * Describes one documentation file stored on a site. The constructor sets only the three IDs, so
 * the name, extension, upload time and uploader's name stay null until the code building the
 * object sets them.
 */
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A documentation file stored on a site.
    /// </summary>
    public class DocumentationClass
    {
        public DocumentationClass(long id, long siteID, long userIDOfUploader)
        {
            ID = id;
            SiteID = siteID;
            UserIDOfUploader = userIDOfUploader;
        }

        public long ID { get; set; }
        public long SiteID { get; set; }
        public long UserIDOfUploader { get; set; }
        public string Name { get; set; }
        public string FileExtension { get; set; }
        public DateTimeDP TimeUploaded { get; set; }
        public string UserNameOfUploader { get; set; }
    }
}
