using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A file attached to something stored, with its bytes when they are to be uploaded.
    /// </summary>
    public class FileInfoClass
    {
        public long ID { get; set; }
        public string FileName { get; set; }
        public bool IsNew { get; set; }
        public byte[] ByteArray { get; set; }
        public long UserIDOfUploader { get; set; }
        public DateTimeDP TimeUpLoaded { get; set; }
    }
}
