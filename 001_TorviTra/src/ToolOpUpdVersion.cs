/*
 * Describes the running program's version and installation date in a semicolon-separated text
 * form. GetLocalUpdVersion fills both from the executing assembly and from either the registry or
 * the assembly file. ToString writes the version, the date and a serial-number tag, and Parse
 * reads back only the first two fields.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Reflection;
using System.IO;
using System.Globalization;

namespace TorviTra
{
    public sealed class ToolOpUpdVersion : ToolOpData
    {
        private Version _version;
        private DateTime _installationDate;

        public ToolOpUpdVersion()
            : base(PacketToolOp.Instructions.UpdVersion)
        {

        }

        public Version ExeVersion { get { return _version; } }
        public DateTime InstallationDate { get { return _installationDate; } set { _installationDate = value; } }

        /// <summary>
        /// Call this or Parse before ToString, because the version stays null until then and is
        /// appended as nothing.
        /// </summary>
        public void GetLocalUpdVersion()
        {
            _version = Assembly.GetExecutingAssembly().GetName().Version;
            _installationDate = GetInstallationDate();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(_version);
            sb.Append(";");
            // The date is converted to local time and written as dd/MM/yyyy with the invariant
            // culture, the pattern Parse expects.
            sb.Append(_installationDate.ToLocalTime().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
            sb.Append(";");
            // d5 pads the serial number to five digits, so 42 becomes QUAVIRA00042.
            sb.AppendFormat("QUAVIRA{0:d5}", QUAVIRAInfo.SerialNo);

            return sb.ToString();
        }

        public override void Parse(string s)
        {
            try
            {
                // The serial tag in the third field is not read back. Input with fewer than two
                // fields makes the indexing throw.
                string[] strings = s.Split(new char[] { ';' });
                _version = new Version(strings[0]);
                _installationDate = DateTime.ParseExact(strings[1], "dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// On QUAVIRA tools, reads InstallDate from HKLM\Ident and falls back to the default date
        /// fixed in this code when the value is absent or does not parse in the current culture. On
        /// other machines, uses the last write time of the executing assembly's file.
        /// </summary>
        private DateTime GetInstallationDate()
        {
            DateTime installDate;
            // Check if QUAVIRA tool - if so use Registry
            if (QUAVIRAInfo.IsQUAVIRA)
            {
                string s;
                using (RegistryKey identKey = Registry.LocalMachine.OpenSubKey("Ident"))
                {
                    s = (string)identKey.GetValue("InstallDate", new DateTime(2000, 1, 1).ToShortDateString());
                }

                try
                {
                    installDate = DateTime.Parse(s, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal);
                }
                catch
                {
                    installDate = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);
                }
            }
            else
            {
                Uri uriAssemblyPath = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
                FileInfo fi = new FileInfo(uriAssemblyPath.LocalPath);
                installDate = fi.LastWriteTime;
            }

            return installDate;
        }
    }
}
