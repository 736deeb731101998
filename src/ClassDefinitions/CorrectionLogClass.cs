using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A correction log a coordinator uploaded.
    /// </summary>
    public class CorrectionLogClass
    {
        public long CoordinatorSerial { get; set; }
        public DateTimeDP TimeTaken { get; set; }
        public long CompanyID { get; set; }
        public string CompanyName { get; set; }
        public byte[] PhysicalFile { get; set; }
    }
}
