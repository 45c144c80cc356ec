using System.Runtime.InteropServices;

namespace TorviTra
{
    internal static class NativeMethods
    {
        /// <summary>
        /// Sequential layout of eight ushort fields matches the Win32 SYSTEMTIME structure field
        /// for field; reordering them breaks the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        /// <summary>
        /// Sets the clock in UTC; returns non-zero on success.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern int SetSystemTime(ref SYSTEMTIME systemTime);
    }
}
