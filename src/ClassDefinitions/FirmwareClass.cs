using ZalriVia.GnssPositioning;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A firmware version for one hardware model of a GNSS rover.
    /// </summary>
    public class FirmwareClass
    {
        public enum ImportanceEnum : short
        {
            Optional = 0,
            Recommended = 1,
            Critical = 2
        }

        public long ID { get; set; }
        public GnssRoverComponentId HardwareModel { get; set; }
        public string VersionNumber { get; set; }
        public DateTimeDP TimeUpLoaded { get; set; }
        public ImportanceEnum Importance { get; set; }
    }
}
