/*
 * Describes how one site sends the benchmark accuracy report to one user: through the office
 * program, by email or both, and how often.
 */
namespace ClassDefinitions
{
    /// <summary>
    /// Who on a site gets the benchmark accuracy report, how and when.
    /// </summary>
    public class AccuracyReportRules
    {
        public enum WhenToSendReportEnum : byte
        {
            Never = 0,
            Daily = 1,
            Weekly = 2,
            Monthly = 3
        }

        public AccuracyReportRules()
        {
            // Warning on failure is on by default; every other flag starts false.
            WarnIfFailed = true;
        }

        public long SiteID { get; set; }
        public long UserIDToReceive { get; set; }
        public string UserName { get; set; }
        public bool SendByZalriViaOffice { get; set; }
        public bool SendByEmail { get; set; }
        public WhenToSendReportEnum WhenToSendReport { get; set; }
        public bool WarnIfFailed { get; set; }
    }
}
