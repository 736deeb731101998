namespace ClassDefinitions
{
    /// <summary>
    /// One registered piece of hardware and the setup it is built as.
    /// </summary>
    public class HardwareClass
    {
        public enum StatusEnum : short
        {
            New = 0,
            Sensor = 1,
            InUse = 2,
            Scrapped = 3
        }

        public long ID { get; set; }
        public HardwareSetupClass HardwareSetup { get; set; }
        public string SerialNumber { get; set; }
        public string UniqueID { get; set; }
        public StatusEnum Status { get; set; }
    }
}
