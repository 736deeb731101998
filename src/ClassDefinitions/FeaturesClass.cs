using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A description of a feature of the programs, possibly with attachments.
    /// </summary>
    public class FeaturesClass
    {
        public FeaturesClass(long id)
        {
            ID = id;
        }

        public long ID { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public TypeOfFeatures FeaturesType { get; set; }
        public long UserIDUploadeder { get; set; }
        public string UsernameOfUploader { get; set; }
        public DateTimeDP TimeMade { get; set; }
        public int Attachments { get; set; }
    }
}
