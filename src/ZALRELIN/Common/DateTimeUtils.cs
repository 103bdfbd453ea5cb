namespace System
{
    /// <summary>
    /// Conversions between DateTime and the epoch numbers the stores keep: seconds since
    /// 2001-01-01 UTC (the iOS reference date) and seconds or milliseconds since 1970-01-01 UTC.
    /// </summary>
    public static class DateTimeUtils
    {
        static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Utc reads the seconds as an instant and gives a UTC time; Local reads them as a wall
        /// clock with no zone (as floating calendar times are kept) and gives that local time.
        /// </summary>
        static DateTime FromEpoch(DateTime epoch, double seconds, DateTimeKind kind)
        {
            if (kind == DateTimeKind.Utc)
                return epoch.AddSeconds(seconds);
            return DateTime.SpecifyKind(epoch, kind).AddSeconds(seconds);
        }

        static double ToEpoch(DateTime epoch, DateTime time)
        {
            if (time.Kind != DateTimeKind.Utc)
                time = time.ToUniversalTime();
            return (time - epoch).TotalSeconds;
        }

        /// <summary>Seconds since 2001-01-01 UTC, as local time.</summary>
        public static DateTime DateTimeFrom2001(double seconds)
        {
            return Epoch2001.AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>Seconds since 2001-01-01 UTC; a value too large for seconds, before or after 2001, is nanoseconds (iOS 11+ messages).</summary>
        public static DateTime DateTimeFrom2001(double seconds, DateTimeKind kind)
        {
            if (Math.Abs(seconds) > 1e11)
                seconds /= 1e9;
            return FromEpoch(Epoch2001, seconds, kind);
        }

        /// <summary>Seconds since 1970-01-01 UTC (Unix time), as local time.</summary>
        public static DateTime DateTimeFrom1970(double seconds)
        {
            return Epoch1970.AddSeconds(seconds).ToLocalTime();
        }

        /// <summary>Milliseconds since 1970-01-01 UTC, as local time.</summary>
        public static DateTime DateTimeFrom1970M(double milliseconds)
        {
            return Epoch1970.AddMilliseconds(milliseconds).ToLocalTime();
        }

        /// <summary>Seconds since 1970-01-01, read as the given kind (see FromEpoch).</summary>
        public static DateTime DateTimeFromEpoch(double seconds, DateTimeKind kind)
        {
            return FromEpoch(Epoch1970, seconds, kind);
        }

        /// <summary>Seconds since 2001-01-01 UTC; a local or unspecified time is taken as local.</summary>
        public static double ToEpoch2001(this DateTime time)
        {
            return ToEpoch(Epoch2001, time);
        }

        /// <summary>Seconds since 1970-01-01 UTC; a local or unspecified time is taken as local.</summary>
        public static double ToEpoch1970(this DateTime time)
        {
            return ToEpoch(Epoch1970, time);
        }
    }
}
