/*
 * Records one sensor as registered at its final control: serial number, kind, firmware, first
 * registration time, and the final control's ID, case number and completion time.
 */
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A sensor registered with its final control.
    /// </summary>
    public class SensorClass
    {
        /// <summary>
        /// Stored as a short. 0 is Unknown, which is also what a new SensorClass holds until
        /// SensorType is set.
        /// </summary>
        public enum SensorTypeEnum : short
        {
            Unknown = 0,
            Boom = 1,
            Arm = 2,
            Bucket = 3,
            PitchRoll = 4
        }

        public long ID { get; set; }
        public int SerialNumber { get; set; }
        public SensorTypeEnum SensorType { get; set; }
        public string Firmware { get; set; }
        public DateTimeDP FirstRegistered { get; set; }
        public long FinalControlID { get; set; }
        public long CaseNumber { get; set; }
        public DateTimeDP FinalControlDone { get; set; }
    }
}
