public partial class TimeChecker
{
    /// <summary>
    /// The units a time left in seconds is split into.
    /// </summary>
    private static class Time
    {
        public const int SECONDS_IN_MINUTE = 60;
        public const int SECONDS_IN_HOUR = 60 * SECONDS_IN_MINUTE;
        public const int HOURS_IN_DAY = 24;
        public const int DAYS_IN_WEEK = 7;
    }
}
