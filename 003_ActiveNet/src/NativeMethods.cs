/*
 * Declares the Win32 calls the application makes through P/Invoke: SendMessage and
 * GetForegroundWindow in user32, and opening and cancelling network connections in Mpr, with the
 * NETRESOURCE layout those calls take.
 */
using System;
using System.Runtime.InteropServices;

namespace ActiveNet
{
    /// <summary>
    /// descriptions for the external methods used by the application
    /// </summary>
    internal class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(
          IntPtr hWnd,      // handle to target window
          int msg,      // message identifier
          IntPtr wp,        // first message parameter
          IntPtr lp        // second message parameter
        );
        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// Returns a Win32 error code, 0 on success; the resource is described by a NETRESOURCE.
        /// </summary>
        [DllImport("Mpr.dll")]
        internal static extern int WNetUseConnection(
            IntPtr hwndOwner,
            NativeMethods.NETRESOURCE lpNetResource,
            string lpPassword,
            string lpUserID,
            int dwFlags,
            string lpAccessName,
            string lpBufferSize,
            string lpResult
            );

        /// <summary>
        /// Cancels a connection by local or remote name; fForce closes it even when files are open
        /// on it.
        /// </summary>
        [DllImport("Mpr.dll")]
        internal static extern int WNetCancelConnection2(
            string lpName,
            int dwFlags,
            bool fForce
            );

        /// <summary>
        /// Declared as a class so it is passed by reference, as the native pointer parameter needs;
        /// the field order must match the native structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class NETRESOURCE
        {
            public int dwScope = 0;
            public int dwType = 0;
            public int dwDisplayType = 0;
            public int dwUsage = 0;
            public string lpLocalName = "";
            public string lpRemoteName = "";
            public string lpComment = "";
            public string lpProvider = "";
        }
    }
}
