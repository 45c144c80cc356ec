using System;
using System.Net;
using System.Windows.Forms;

namespace ActiveNet
{
    /// <summary>
    /// Edits an interface's serial number, IP address, port and description. An existing
    /// interface keeps its serial number, database ID and last update.
    /// </summary>
    internal partial class InterfaceSettingsForm : Form
    {
        private AEInterface _quavira = new AEInterface { Description = "" };

        public InterfaceSettingsForm()
        {
            InitializeComponent();
            portBox.Text = _quavira.NetworkPort.ToString();
        }

        /// <summary>
        /// For a fixed IP network, where the address cannot be looked up by name.
        /// </summary>
        internal void DisableGetIp()
        {
            getIpButton.Enabled = false;
        }

        internal void SetInterface(AEInterface quavira, bool existing)
        {
            _quavira = quavira;
            serialBox.Text = quavira.SerialNumber.ToString();
            serialBox.ReadOnly = existing;
            ipBox.Text = quavira.IP == null ? "" : quavira.IP.ToString();
            portBox.Text = quavira.NetworkPort.ToString();
            descriptionBox.Text = quavira.Description;
        }

        /// <summary>
        /// A new interface record from the values entered; null until they are valid.
        /// </summary>
        internal AEInterface GetInterface()
        {
            int serial;
            IPAddress ip;
            uint port;
            if (!int.TryParse(serialBox.Text, out serial) || !IPAddress.TryParse(ipBox.Text, out ip) || !uint.TryParse(portBox.Text, out port))
            {
                return null;
            }
            return new AEInterface
            {
                ID = _quavira.ID,
                LastUpdate = _quavira.LastUpdate,
                SerialNumber = serial,
                IP = ip,
                NetworkPort = port,
                Description = descriptionBox.Text
            };
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            if (GetInterface() is null)
            {
                MessageBox.Show(this, "Please enter a serial number, an IP address and a port.", "ActiveNet");
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void GetIpButton_Click(object sender, EventArgs e)
        {
            var quavira = new AEInterface { Description = "" };
            int serial;
            bool changed = false;
            if (int.TryParse(serialBox.Text, out serial))
            {
                quavira.SerialNumber = serial;
                if (quavira.UpdateIP(ref changed))
                {
                    ipBox.Text = quavira.IP.ToString();
                    return;
                }
            }
            MessageBox.Show(this, "The interface's IP address could not be found.", "ActiveNet");
        }
    }
}
