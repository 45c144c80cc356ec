using System;

namespace TorviTra
{
    internal sealed class SystemTime
    {
        // Sets the system time. Returns false if the time could not be set.
        internal static bool SetTime(DateTime newTime)
        {
            NativeMethods.SYSTEMTIME systime = new NativeMethods.SYSTEMTIME();
            systime.wYear = (ushort)newTime.Year;
            systime.wMonth = (ushort)newTime.Month;
            systime.wDay = (ushort)newTime.Day;
            systime.wHour = (ushort)newTime.Hour;
            systime.wMinute = (ushort)newTime.Minute;
            systime.wSecond = (ushort)newTime.Second;
            systime.wMilliseconds = (ushort)newTime.Millisecond;

            return (NativeMethods.SetSystemTime(ref systime) != 0);

        }
    }
}
