namespace ZalriVia.GnssPositioning
{
    /// <summary>
    /// The hardware model of a part of a GNSS rover, stored as a smallint.
    /// </summary>
    public enum GnssRoverComponentId : short
    {
        Unknown = 0,
        Receiver = 1,
        Modem = 2,
        Antenna = 3
    }
}
