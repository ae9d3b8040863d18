/*
 * Converts between Unix seconds or milliseconds and UTC DateTime values.
 */
using System;

namespace PeldaNor
{
    public class EpochConverter
    {
        public static DateTime FromUnixTime(long unixTime)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime);
        }

        public static DateTime FromUnixTimeMS(long unixTime)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddMilliseconds(unixTime);
        }

        public static long FromDateTime(DateTime dTime)
        {
            // The subtraction ignores Kind, so a local time is counted as if it were UTC. The cast
            // truncates: 90.9 seconds after the epoch gives 90.
            var unixTimestamp = (long)(dTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return unixTimestamp;
        }
    }
}
