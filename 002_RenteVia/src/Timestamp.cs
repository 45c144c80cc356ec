using System;

namespace RenteVia
{
    public static class Timestamp2
    {
        public static UInt16 UtcNow()
        {
            return ToTimestamp(DateTime.UtcNow);
        }

        public static DateTime ToDateTime(UInt16 timestamp)
        {
            // The epoch has Kind Unspecified, so ToUniversalTime treats it as local time and
            // shifts it by the machine's UTC offset.
            return (new DateTime(2020, 1, 1) + TimeSpan.FromDays(timestamp)).ToUniversalTime();
        }

        public static UInt16 ToTimestamp(DateTime time)
        {
            // Counts whole days since 2020-01-01, truncated. Days past 65535 wrap, and dates
            // before the epoch cast from negative values.
            return (UInt16)(time - new DateTime(2020, 1, 1)).TotalDays;
        }
    }
    public static class Timestamp32
    {
        public static UInt32 UtcNow
        {
            get { return ToTimestamp(DateTime.UtcNow); }
        }

        public static DateTime ToDateTime(UInt32 timestamp)
        {
            // Same local-to-UTC shift on the epoch as Timestamp2.
            return (new DateTime(2020, 1, 1) + TimeSpan.FromMinutes(timestamp)).ToUniversalTime();
        }

        public static UInt32 ToTimestamp(DateTime time)
        {
            // Whole minutes since 2020-01-01, truncated; for example, 2020-01-01 01:30 gives 90.
            return (UInt32)(time - new DateTime(2020, 1, 1)).TotalMinutes;
        }
    }
}
