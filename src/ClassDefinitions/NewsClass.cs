/*
 * A news item with subject, body, type and uploader. The constructor sets only the ID. Attachments
 * is an int count rather than the attachments themselves, and Read is a plain flag.
 */
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A news item, possibly with attachments.
    /// </summary>
    public class NewsClass
    {
        public NewsClass(long id)
        {
            ID = id;
        }

        public long ID { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public TypeOfNews NewsType { get; set; }
        public long UserIDUploadeder { get; set; }
        public string UsernameOfUploader { get; set; }
        public DateTimeDP TimeMade { get; set; }
        public int Attachments { get; set; }
        public bool Read { get; set; }
    }
}
