using System;
using System.Collections.Generic;
using ZalriViaTimeAndPlace.TimeDP;

namespace ClassDefinitions
{
    /// <summary>
    /// A measuring device (a machine's positioning system) as the office program sees it.
    /// </summary>
    public class PositionSystemClass
    {
        public enum TypeOfPositionSystemEnum : short
        {
            Unknown = 0,
            Gnss = 1,
            TotalStation = 2,
            Laser = 3
        }

        public enum GNSSTypeEnum : byte
        {
            None = 0,
            SingleAntenna = 1,
            DualAntenna = 2
        }

        public enum FixTypeEnum : byte
        {
            NoFix = 0,
            Autonomous = 1,
            Dgps = 2,
            RtkFloat = 3,
            RtkFixed = 4
        }

        public PositionSystemClass()
        {
            MovedMinuteByMinuteSinceRestart = new List<DateTime>();
        }

        public long ID { get; set; }
        public string CurrentDeviceOnUnitName { get; set; }
        public long LastUnitID { get; set; }
        public long LastUserID { get; set; }
        public string LastUserName { get; set; }
        public long CurrentSiteID { get; set; }
        public TypeOfPositionSystemEnum TypeOfPositionSystem { get; set; }
        public DateTimeDP LastCommunicated { get; set; }
        public DateTimeDP LastDocumentationChanged { get; set; }
        public DateTimeDP LastSyncedDocumentation { get; set; }
        public double LongitudeGNSS { get; set; }
        public double LatitudeGNSS { get; set; }
        public double EllipsoidalHeightGNSS { get; set; }
        public Version SoftwareVersion { get; set; }
        public GNSSTypeEnum GnssType { get; set; }
        public FixTypeEnum FixType { get; set; }
        public BenchmarkAccuracyClass BenchmarkAccuracy { get; set; }

        /// <summary>
        /// Minutes the device moved since its program started.
        /// </summary>
        public byte MovedSinceRestart { get; set; }
        /// <summary>
        /// Minutes the device moved on the current date, as stored.
        /// </summary>
        public byte MovedThisDate { get; set; }
        /// <summary>
        /// Minutes the device moved since it last synchronised.
        /// </summary>
        public byte MovedLastSyncPeriod { get; set; }
        /// <summary>
        /// Minutes of movement today not yet counted in MovedThisDate.
        /// </summary>
        public int NumberOfMovedAddedToday { get; set; }
        /// <summary>
        /// The same value as NumberOfMovedAddedToday, under the name the site operations use.
        /// </summary>
        public int MovedToday
        {
            get { return NumberOfMovedAddedToday; }
            set { NumberOfMovedAddedToday = value; }
        }
        /// <summary>
        /// The times of the minutes in which the device moved since its program started.
        /// </summary>
        public List<DateTime> MovedMinuteByMinuteSinceRestart { get; set; }

        /// <summary>
        /// The minutes moved on this date: those stored plus those added today, at most 255.
        /// </summary>
        public byte GetMovedToday(int numberOfMovedAddedToday, byte movedThisDate)
        {
            return (byte)Math.Min(byte.MaxValue, movedThisDate + numberOfMovedAddedToday);
        }

        public byte GetMovedSinceRestart()
        {
            return MovedSinceRestart;
        }

        public byte GetMovedlastSyncPeriod()
        {
            return MovedLastSyncPeriod;
        }
    }
}
