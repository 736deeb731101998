namespace ZalriVia.GnssPositioning
{
    /// <summary>
    /// A part of a GNSS rover that runs firmware.
    /// </summary>
    public enum GnssRoverComponent
    {
        Receiver,
        Modem
    }
}
