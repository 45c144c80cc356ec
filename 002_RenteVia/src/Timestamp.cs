/*
 * Encodes dates as counts from 1 January 2020: Timestamp2 stores whole days in 16 bits, and
 * Timestamp32 stores whole minutes in 32 bits. ToTimestamp subtracts the epoch and truncates, and
 * ToDateTime adds the count back to a UTC epoch.
 */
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
            // The epoch is UTC, so ToUniversalTime leaves the time as it is.
            return (new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromDays(timestamp)).ToUniversalTime();
        }

        public static UInt16 ToTimestamp(DateTime time)
        {
            // The subtraction ignores DateTimeKind, so a local time is measured as given. The cast
            // drops the fraction: noon on 3 January 2020 is 2.5 days and becomes 2.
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
            // The same UTC epoch as Timestamp2.
            return (new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMinutes(timestamp)).ToUniversalTime();
        }

        public static UInt32 ToTimestamp(DateTime time)
        {
            // Minutes are truncated the same way: 01:30:59 on 1 January 2020 becomes 90.
            return (UInt32)(time - new DateTime(2020, 1, 1)).TotalMinutes;
        }
    }
}
