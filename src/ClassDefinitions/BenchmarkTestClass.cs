/*
 * Holds one check of a machine against a benchmark, with the measured offsets, the IDs and names
 * involved, and the limits in BenchMarkAccuracy. SetAccuaryResult grades the check from those
 * offsets and limits, so BenchMarkAccuracy must be set first or the call throws
 * NullReferenceException.
 */
using System;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// One check of a machine against a benchmark, with the offsets it measured.
    /// </summary>
    public class BenchmarkTestClass
    {
        public enum AccuracyResultEnum
        {
            Approved,
            Questionable,
            NotApproved
        }

        public long BenchMarkID { get; set; }
        public long PositionSystemID { get; set; }
        public long UserID { get; set; }
        public double OffsetVerticalInMeters { get; set; }
        public double OffsetHorisontalInMeters { get; set; }
        public DateTimeDP TimeTaken { get; set; }
        public long BenchMarkAccuracyID { get; set; }
        public string MachineControlMachineName { get; set; }
        public string MachineControlBucketName { get; set; }
        public long LastUnitID { get; set; }
        public BenchmarkAccuracyClass BenchMarkAccuracy { get; set; }
        public BenchmarkClass Benchmark { get; set; }
        public AccuracyResultEnum AccuracyResult { get; set; }

        /// <summary>
        /// Sets AccuracyResult from the offsets and the limits of BenchMarkAccuracy.
        /// </summary>
        public void SetAccuaryResult()
        {
            double horisontal = Math.Abs(OffsetHorisontalInMeters);
            double vertical = Math.Abs(OffsetVerticalInMeters);
            // Both offsets are taken as absolute values and both must be within a level's limits,
            // inclusive, with Approved tried before Questionable. Example: limits 0.02 approved
            // and 0.05 questionable on both axes, offsets -0.03 and 0.01: 0.03 > 0.02 fails
            // Approved, and 0.03 <= 0.05 with 0.01 <= 0.05 gives Questionable. A NaN offset fails
            // every comparison and gives NotApproved.
            if (horisontal <= BenchMarkAccuracy.ApprovedHorisontal && vertical <= BenchMarkAccuracy.ApprovedVertical)
            {
                AccuracyResult = AccuracyResultEnum.Approved;
            }
            else if (horisontal <= BenchMarkAccuracy.QuestionableHorisontal && vertical <= BenchMarkAccuracy.QuestionableVertical)
            {
                AccuracyResult = AccuracyResultEnum.Questionable;
            }
            else
            {
                AccuracyResult = AccuracyResultEnum.NotApproved;
            }
        }
    }
}
