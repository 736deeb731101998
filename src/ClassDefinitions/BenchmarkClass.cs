namespace ClassDefinitions
{
    /// <summary>
    /// A surveyed point on a site that machines are checked against.
    /// </summary>
    public class BenchmarkClass
    {
        public long ID { get; set; }
        public long SiteID { get; set; }
        public string Name { get; set; }
        public double Northing { get; set; }
        public double Easting { get; set; }
        public double Height { get; set; }
        public long CreatedByUserID { get; set; }
        public bool Official { get; set; }
        public bool Active { get; set; }
    }
}
