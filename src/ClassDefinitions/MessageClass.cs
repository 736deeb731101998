using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A message sent to users, or a comment to a plan file.
    /// </summary>
    public class MessageClass
    {
        public MessageClass()
        {
        }

        public MessageClass(long id)
        {
            ID = id;
        }

        public long ID { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public TypeOfMessage MessageType { get; set; }
        public long UserIDUploadeder { get; set; }
        public DateTimeDP TimeSent { get; set; }
        public string UserNameOfSender { get; set; }
        /// <summary>
        /// The same value as UserNameOfSender, under the name some readers use.
        /// </summary>
        public string NameOfUploader
        {
            get { return UserNameOfSender; }
            set { UserNameOfSender = value; }
        }
        public bool Read { get; set; }
    }
}
