using System;

namespace SharedTypes
{
    /// <summary>
    /// Unix time, as the server counts it: whole seconds since originTime, in UTC.
    /// </summary>
    public static class TimeManager
    {
        public static readonly DateTime originTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int getUnixTime()
        {
            return convertDateTimeToUnixTime(DateTime.UtcNow);
        }

        public static DateTime getDateTimeFromUnixTime(int unixTime)
        {
            return originTime.AddSeconds(unixTime);
        }

        /// <summary>
        /// A local time is taken to UTC first; one of unspecified kind (as StartOfDay gives) is
        /// read as UTC. Fractions of a second are dropped.
        /// </summary>
        public static int convertDateTimeToUnixTime(DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (int)(utc - originTime).TotalSeconds;
        }
    }
}
