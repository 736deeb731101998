using System;

namespace ZalriViaTimeAndPlace.TimeDP
{
    /// <summary>
    /// A point in time, kept in UTC. Times from the database carry no kind and are UTC.
    /// </summary>
    public class DateTimeDP
    {
        /// <summary>
        /// A time of kind Local is converted to UTC; a time of kind Unspecified is taken as UTC.
        /// </summary>
        public DateTimeDP(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                UtcDateTime = dateTime.ToUniversalTime();
            }
            else
            {
                UtcDateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// The time in UTC, of kind Utc.
        /// </summary>
        public DateTime UtcDateTime { get; private set; }
    }
}
