namespace ZalriVia.GnssPositioning
{
    /// <summary>
    /// What a rover reports about one of its parts.
    /// </summary>
    public class GnssRoverComponentInformation
    {
        public GnssRoverComponentId ComponentId { get; set; }
        public string CurrentFirmwareVersion { get; set; }
    }
}
