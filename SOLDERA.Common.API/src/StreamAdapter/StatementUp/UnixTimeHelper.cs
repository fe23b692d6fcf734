/*
 * Converts between DateTime and Unix time counted from 1970-01-01 UTC, in milliseconds or seconds.
 */
using System;

namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public static class UnixTimeHelper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long GetCurrentUnixTimestampMillis()
        {
            // The cast to long drops fractional milliseconds; it does not round.
            return (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
        }

        public static DateTime DateTimeFromUnixTimestampMillis(long millis)
        {
            // The result has Kind Utc, and negative values give times before 1970.
            return UnixEpoch.AddMilliseconds(millis);
        }

        public static long GetCurrentUnixTimestampSeconds()
        {
            // Fractional seconds are dropped, so 1.9 s after a whole second still reports that
            // second.
            return (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
        }

        public static DateTime DateTimeFromUnixTimestampSeconds(long seconds)
        {
            return UnixEpoch.AddSeconds(seconds);
        }
    }
}
