using System;
using System.IO;
using Microsoft.Win32;

namespace TorviTra
{
    /// <summary>
    /// Exposes the station identity, which is read once in the static constructor before any member
    /// is first used.
    /// </summary>
    public static class QUAVIRAInfo
    {
        public static Boolean IsQUAVIRA { get; private set; } = false;
        public static ushort SerialNo { get; private set; } = 0;
        public static string Name { get; private set; } = "";

        static QUAVIRAInfo() {
            try {
                using(RegistryKey rk = Registry.LocalMachine.OpenSubKey("Ident")) {
                    if(rk != null) {
                        // A missing value or a non-numeric serial throws here, and the catch then
                        // leaves IsQUAVIRA false.
                        SerialNo = ushort.Parse(rk.GetValue("Serial").ToString());
                        Name = rk.GetValue("Name").ToString();
                        IsQUAVIRA = true;
                    }
                }
            } catch {
                IsQUAVIRA = false;
            }
            // When the registry key is absent, a fixed serial is assigned only if the local
            // database file exists; IsQUAVIRA still stays false.
            if(!IsQUAVIRA) {
                if(File.Exists(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valladex\\ActiveNet"), "LocalInterface.sqlite"))) {
                    SerialNo = (ushort)ConstantSerialNumbers.VirtualQUAVIRA;
                }
            }
        }
    }
}
