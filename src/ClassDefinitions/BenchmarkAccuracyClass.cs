namespace ClassDefinitions
{
    /// <summary>
    /// An accuracy standard: how far off a benchmark test may be, in meters, to be approved or
    /// questionable.
    /// </summary>
    public class BenchmarkAccuracyClass
    {
        /// <summary>
        /// The ID of a standard that is not stored.
        /// </summary>
        private const long IdNotStored = -1;

        /// <summary>
        /// A standard with the given name, not stored yet, with the default limits.
        /// </summary>
        public BenchmarkAccuracyClass(string name)
        {
            ID = IdNotStored;
            Name = name;
            ApprovedHorisontal = 0.03;
            ApprovedVertical = 0.03;
            QuestionableHorisontal = 0.05;
            QuestionableVertical = 0.05;
        }

        public long ID { get; set; }
        public long CompanyID { get; set; }
        public string Name { get; set; }
        public double ApprovedHorisontal { get; set; }
        public double ApprovedVertical { get; set; }
        public double QuestionableHorisontal { get; set; }
        public double QuestionableVertical { get; set; }
    }
}
