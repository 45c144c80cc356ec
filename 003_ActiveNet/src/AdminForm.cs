/*
 * A password-gated modal dialog that lets an operator pick one tool operation (write memory, read
 * memory, manual drive or memory dump), checks its inputs, and hands the chosen instruction and
 * its parameters back to the caller. The constructor binds the address lists to one of two memory
 * tables by version, Shown either unlocks the form or waits for a password, and the password
 * handler compares an MD5 hex digest with a stored resource string. The Send handler validates the
 * current tab, records the instruction and sets a veto flag that FormClosing uses to keep the
 * dialog open on bad input. After the dialog closes, the caller reads Action, Instruction and
 * Additional, the last rebuilding the operation object from the controls on each read.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using TorviTra;
using System.Linq;

namespace ActiveNet
{
    public partial class AdminForm : Form
    {
        #region Variables

        /// <summary>
        /// Supplies the address list for versions 1 and 2; _toolMemory2 supplies it for version 3.
        /// </summary>
        readonly ToolMemory _toolMemory = new ToolMemory();
        readonly RenteVia.ToolMemory2 _toolMemory2 = new RenteVia.ToolMemory2();

        public enum QUAVIRAVersion
        {
            Unset,
            One,
            Two
        }

        /// <summary>
        /// Members are cast to and from tabControl1.SelectedIndex, so their order must match the
        /// tab pages: write, read, manual drive, dump.
        /// </summary>
        public enum Tab
        {
            WriteValue,
            ReadValue,
            ManualDrive,
            MemoryDump
        }

        /// <summary>
        /// Set only by SendButton_Click after the current tab's inputs pass their check, or through
        /// the Instruction setter.
        /// </summary>
        private PacketToolOp.Instructions _instruction;
        /// <summary>
        /// Starts true so the password box is shown; a caller can set Locked to false before
        /// showing the form to skip the password.
        /// </summary>
        private bool _locked = true;
        /// <summary>
        /// Set by SendButton_Click when validation fails and read once by FormClosing to cancel
        /// that close.
        /// </summary>
        private bool _vetoClosing;
        private readonly int _quaviraVersion;

        #endregion

        #region Methods

        /// <summary>
        /// Only versions 1, 2 and 3 get an address list; any other value leaves both address boxes
        /// without a data source, though the display and value members are still set.
        /// </summary>
        public AdminForm(int quaviraVersion)
        {
            InitializeComponent();
            _quaviraVersion = quaviraVersion;

            if(_quaviraVersion == 1 || _quaviraVersion == 2)
            {
                writeAddressBox.DataSource = this._toolMemory.DropDownList;
                readAddressBox.DataSource = this._toolMemory.DropDownList;
            }
            else if(_quaviraVersion == 3)
            {
                writeAddressBox.DataSource = this._toolMemory2.DropDownList;
                readAddressBox.DataSource = this._toolMemory2.DropDownList;
            }

            // Items show their NameType text, and SelectedValue yields the item's Address, which
            // the check and build methods unbox as a ushort.
            writeAddressBox.DisplayMember = "NameType";
            writeAddressBox.ValueMember = "Address";

            readAddressBox.DisplayMember = "NameType";
            readAddressBox.ValueMember = "Address";
        }

        /// <summary>
        /// The veto is cleared right after use, so only the close triggered by the failed Send is
        /// cancelled and a later Close or Cancel goes through.
        /// </summary>
        private void AdminForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = _vetoClosing;
            _vetoClosing = false;
        }

        private void AdminForm_Shown(object sender, EventArgs e)
        {
            // Unlocks here when the caller cleared Locked before showing the dialog.
            if (!_locked) UnlockForm();

            // Controls are looked up by their designer Name on the Manual drive page, giving the
            // same objects as the pocketBox, directionBox and durationBox fields.
            var managePocketBox = (ComboBox)tabControl1.TabPages[(int)Tab.ManualDrive].Controls["pocketBox"];
            var manageDirectionBox = (ComboBox)tabControl1.TabPages[(int)Tab.ManualDrive].Controls["directionBox"];
            var durationBox = (TextBox)tabControl1.TabPages[(int)Tab.ManualDrive].Controls["durationBox"];

            // Defaults are pocket "1", direction "Up" and a duration of 1 second.
            managePocketBox.SelectedIndex = 0;
            manageDirectionBox.SelectedIndex = 0;
            durationBox.Text = "1";
        }

        private void CancelPwdButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Each control is focused before its check so that the offending field has focus when the
        /// error box appears; returns false on empty input or on any failed check.
        /// </summary>
        private bool CheckForManualDrive()
        {
            var ret = false;

            if (durationBox.Text.Length > 0)
            {
                try
                {
                    durationBox.Focus();
                    sbyte dur;
                    // sbyte.TryParse rejects anything above 127, and the dur < 1 test rejects zero
                    // and negatives, giving 1 to 127; for example "200" fails to parse and "0"
                    // fails the range test.
                    if (!sbyte.TryParse(durationBox.Text, out dur) || dur < 1)
                    {
                        throw new Exception("Duration must be 1-127 seconds.");
                    }

                    pocketBox.Focus();
                    if (pocketBox.SelectedIndex == -1) throw new Exception("A pocket number must be selected.");

                    directionBox.Focus();
                    if (directionBox.SelectedIndex == -1) throw new Exception("A direction must be selected.");

                    ret = true;
                }
                catch (Exception ex)
                {
                    ret = false;
                    MessageBox.Show(this, "Error in manual drive data: " + ex.Message, "ActiveNet error");
                }
            }
            else
            {
                MessageBox.Show(this, "Please enter all values.", "ActiveNet");
            }

            return ret;
        }

        /// <summary>
        /// Returns true only for a parseable ushort that lies in the range for versions 1 and 2;
        /// for version 3 any ushort is accepted.
        /// </summary>
        private bool CheckForMemoryDump()
        {
            var ret = false;

            if (dumpBaseBox.Text.Length > 0)
            {
                try
                {
                    dumpBaseBox.Focus();
                    ushort baseAddress;

                    // The message on a parse failure depends on version, so version 1 users see
                    // the allowed range even for input such as "abc" or "-5".
                    if (!ushort.TryParse(dumpBaseBox.Text, out baseAddress))
                    {
                        if (_quaviraVersion == 1)
                            throw new Exception("Base address must be between 3328 and 3975 inclusive.");
                        if (_quaviraVersion == 2)
                            throw new Exception("Base address must be between 0 and 4095 inclusive.");
                        throw new Exception("Incorrect format of base address.");
                    }

                    if (_quaviraVersion == 1)
                    {
                        if (baseAddress < 3328 || baseAddress > 3975) throw new Exception("Base address must be between 3328 and 3975 inclusive.");
                    }
                    if (_quaviraVersion == 2)
                    {
                        if (baseAddress > 4095) throw new Exception("Base address must be between 0 and 4095 inclusive.");
                    }

                    ret = true;
                }
                catch (Exception ex)
                {
                    ret = false;
                    MessageBox.Show(this, "Error in memory dump data: " + ex.Message, "ActiveNet error");
                }
            }
            else
            {
                MessageBox.Show(this, "Please enter a value.", "ActiveNet");
            }

            return ret;
        }

        /// <summary>
        /// A chosen list item supplies its Address directly; otherwise the typed text must parse as
        /// a ushort; then versions 1 and 2 apply their address ranges.
        /// </summary>
        private bool CheckForMemoryRead()
        {
            ushort address;
            var ret = false;
            if (readAddressBox.Text.Length > 0)
            {
                try
                {
                    readAddressBox.Focus();
                    if (readAddressBox.SelectedIndex != -1)
                    {
                        // The unbox throws if Address is not a boxed ushort, and the catch below
                        // turns that into an error message.
                        address = (ushort)readAddressBox.SelectedValue;
                    }
                    else
                    {
                        if (!ushort.TryParse(readAddressBox.Text, out address))
                            throw new Exception("Incorrect format of memory address.");
                    }

                    // Version 1 allows 3328 to 4095 here, a wider upper bound than the 3975
                    // allowed for a dump base address.
                    if (_quaviraVersion == 1)
                    {
                        if (address < 3328 || address > 4095) throw new Exception("Memory address must be between 3328 and 4095 inclusive.");
                    }
                    if (_quaviraVersion == 2)
                    {
                        if (address > 4095) throw new Exception("Memory address must be between 0 and 4095 inclusive.");
                    }

                    ret = true;
                }
                catch (Exception ex)
                {
                    ret = false;
                    MessageBox.Show(this, "Error in memory read data: " + ex.Message, "ActiveNet error");
                }
            }
            else
            {
                MessageBox.Show(this, "Please enter all values.", "ActiveNet");
            }

            return ret;
        }

        /// <summary>
        /// Same address rules as CheckForMemoryRead, plus a check that the value fits the selected
        /// size.
        /// </summary>
        private bool CheckForMemoryWrite()
        {
            ushort address;
            var ret = false;

            if (writeAddressBox.Text.Length > 0 && writeValueBox.Text.Length > 0)
            {
                try
                {
                    writeAddressBox.Focus();
                    if(writeAddressBox.SelectedIndex != -1)
                    {
                        address = (ushort)writeAddressBox.SelectedValue;
                    }
                    else
                    {
                        if (!ushort.TryParse(writeAddressBox.Text, out address))
                            throw new Exception("Incorrect format of memory address.");
                    }

                    if (_quaviraVersion == 1)
                    {
                        if (address < 3328 || address > 4095) throw new Exception("Memory address must be between 3328 and 4095 inclusive.");
                    }
                    if (_quaviraVersion == 2)
                    {
                        if (address > 4095) throw new Exception("Memory address must be between 0 and 4095 inclusive.");
                    }

                    writeValueBox.Focus();

                    // The selected size index is cast to ToolOpWriteValue.Type, so the size list
                    // order and that enum's numbering must agree; each Parse result is discarded
                    // and serves only to throw on a bad format or an out-of-range value, such as
                    // "300" for an unsigned byte.
                    switch ((ToolOpWriteValue.Type)writeSizeBox.SelectedIndex)
                    {
                        case ToolOpWriteValue.Type.SignedByte:
                            sbyte.Parse(writeValueBox.Text);
                            break;

                        case ToolOpWriteValue.Type.SignedInt16:
                            short.Parse(writeValueBox.Text);
                            break;

                        case ToolOpWriteValue.Type.SignedInt32:
                            int.Parse(writeValueBox.Text);
                            break;

                        case ToolOpWriteValue.Type.UnsignedByte:
                            byte.Parse(writeValueBox.Text);
                            break;

                        case ToolOpWriteValue.Type.UnsignedInt16:
                            ushort.Parse(writeValueBox.Text);
                            break;

                        case ToolOpWriteValue.Type.UnsignedInt32:
                            uint.Parse(writeValueBox.Text);
                            break;

                        // Also reached when no size is selected (index -1), which only requires
                        // the value to fit in a long.
                        default:
                            long.Parse(writeValueBox.Text);
                            break;
                    }

                    ret = true;
                }
                catch (Exception ex)
                {
                    ret = false;
                    MessageBox.Show(this, "Error in memory write data: " + ex.Message, "ActiveNet error");
                }
            }
            else
            {
                MessageBox.Show(this, "Please enter all values.", "ActiveNet");
            }

            return ret;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the typed password with MD5, builds a lowercase hex string two
        /// characters per byte, and unlocks only on an exact match with the stored resource string;
        /// a wrong password does nothing and shows no message.
        /// </summary>
        private void enterPwdButton_Click(object sender, EventArgs e)
        {
            var md5Hasher = new MD5CryptoServiceProvider();
            var encoder = new UTF8Encoding();
            var hashed = "";
            var textBytes = encoder.GetBytes(passwordTextBox.Text);
            var hashedBytes = md5Hasher.ComputeHash(textBytes);

            hashed = hashedBytes.Aggregate(hashed, (current, t) => current + t.ToString("x2").ToLower());

            if (_locked == false || Properties.Resources.LovanRewler == hashed) UnlockForm();
        }

        private void PasswordBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the password text box acts like the Enter button; once unlocked, the
            // password group is disabled and Enter goes to the Send button instead.
            if (passwordBox.Enabled && e.KeyCode == Keys.Return)
            {
                enterPwdButton_Click(null, null);
            }
        }

        /// <summary>
        /// Builds the manual drive operation from the controls; it does not validate them and
        /// relies on CheckForManualDrive having passed.
        /// </summary>
        private ToolOpManualDrive ManualDrive()
        {
            var md = new ToolOpManualDrive();

            sbyte dur;
            // "Up" (index 0) gives +1 and "Down" gives -1.
            var dir = (sbyte)(directionBox.SelectedIndex == 0 ? 1 : -1);

            if (!sbyte.TryParse(durationBox.Text, out dur)) dur = 0;
            // The unit is zero-based, so pocket "1" becomes 0 and pocket "7" becomes 6.
            var pocket = (byte)pocketBox.SelectedIndex;
            
            md.Unit = pocket;
            // The direction becomes the sign of the duration; for example 5 seconds with "Down"
            // gives -5.
            md.Duration = (sbyte)(Math.Abs(dur) * dir);

            return md;
        }

        private ToolOpMemoryDump MemoryDump()
        {
            var md = new ToolOpMemoryDump();
            ushort baseAddress;
            // A failed parse leaves baseAddress at 0; CheckForMemoryDump is expected to have run
            // first.
            ushort.TryParse(dumpBaseBox.Text, out baseAddress);

            md.BaseAddress = baseAddress;
            
            return md;
        }

        private ToolOpReadValue ReadValue()
        {
            var rv = new ToolOpReadValue();
            ushort addr;
            if (readAddressBox.SelectedIndex != -1)
            {
                addr = (ushort)readAddressBox.SelectedValue;
            }
            else
            {
                // A failed parse leaves addr at 0.
                ushort.TryParse(readAddressBox.Text, out addr);
            }
            rv.Address = addr; 
            rv.DataType = (ToolOpReadValue.Type)readSizeBox.SelectedIndex;
            // A read carries no value, so Value is set to 0.
            rv.Value = 0;
            return rv;
        }

        private ToolOpWriteValue WriteValue()
        {
            var wv = new ToolOpWriteValue();
            ushort addr;
            if(writeAddressBox.SelectedIndex != -1)
            {
                addr = (ushort)writeAddressBox.SelectedValue;
            }
            else
            {
                ushort.TryParse(writeAddressBox.Text, out addr);
            }
            wv.Address = addr;
            wv.DataType = (ToolOpWriteValue.Type)writeSizeBox.SelectedIndex;
            // long.Parse throws on invalid text, so this must only run after CheckForMemoryWrite
            // has accepted the value.
            wv.Value = long.Parse(writeValueBox.Text);

            return wv;
        }

        /// <summary>
        /// sendButton carries DialogResult.OK, so a click also closes the dialog; the veto flag set
        /// at the end lets FormClosing cancel that close when the current tab's inputs fail their
        /// check.
        /// </summary>
        private void SendButton_Click(object sender, EventArgs e)
        {
            // Clears any leftover veto before checking.
            _vetoClosing = false;

            var check = false;
            switch ((Tab)tabControl1.SelectedIndex)
            {
                case Tab.WriteValue:
                    check = CheckForMemoryWrite();
                    if(check)
                        _instruction = PacketToolOp.Instructions.WriteValue;
                    break;

                case Tab.ReadValue:
                    check = CheckForMemoryRead();
                    if (check)
                        _instruction = PacketToolOp.Instructions.ReadValue;
                    break;

                case Tab.ManualDrive:
                    check = CheckForManualDrive();
                    if (check)
                        _instruction = PacketToolOp.Instructions.ManualDrive;
                    break;

                case Tab.MemoryDump:
                    check = CheckForMemoryDump();
                    if (check)
                        _instruction = PacketToolOp.Instructions.MemoryDump;
                    break;
            }
            _vetoClosing = !check;
        }

        private void UnlockForm()
        {
            _locked = false;

            // Enlarges the window to fit the tab control and the Send and Close buttons, which
            // share the space the password group used.
            this.Size = new System.Drawing.Size(339, 240);

            tabControl1.Enabled = true;
            tabControl1.Visible = true;

            sendButton.Visible = true;
            sendButton.Enabled = true;
            closeButton.Visible = true;
            closeButton.Enabled = true;

            passwordBox.Enabled = false;
            passwordBox.Visible = false;

            // Enter now triggers Send, which runs validation through SendButton_Click.
            AcceptButton = sendButton;
        }

        #endregion

        #region Properties

        public Tab Action
        {
            get { return (Tab)tabControl1.SelectedIndex; }
        }

        /// <summary>
        /// Builds a new operation object from the current controls on every read and returns its
        /// string form, so it reflects the controls' values at the moment it is read.
        /// </summary>
        internal string Additional
        {
            get
            {
                switch ((Tab)tabControl1.SelectedIndex)
                {
                    case Tab.WriteValue:
                        return WriteValue().ToString();

                    case Tab.ReadValue:
                        return ReadValue().ToString();

                    case Tab.ManualDrive:
                        return ManualDrive().ToString();

                    case Tab.MemoryDump:
                        return MemoryDump().ToString();

                    default:
                        return "";
                }
            }
        }

        public PacketToolOp.Instructions Instruction
        {
            get { return _instruction; }
            set { _instruction = value; }
        }

        /// <summary>
        /// Setting this to false before the form is shown makes Shown unlock it without a password.
        /// </summary>
        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }
        #endregion

        /// <summary>
        /// Sets the size list from the suffix of the selected address item's string form; for
        /// example, text ending in "(2s)" selects index 4, "Signed word (2s)", and an item with no
        /// known suffix leaves the size unchanged.
        /// </summary>
        private void WriteAddressBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string s = "";
            if(_quaviraVersion == 1 || _quaviraVersion == 2)
            {
                // The item type depends on the version; a failed cast or a null item gives an
                // empty string, which matches no suffix.
                s = (writeAddressBox.SelectedItem as ToolMemory.MCAddress)?.ToString() ?? "";
            }
            else if(_quaviraVersion == 3)
            {
                s = (writeAddressBox.SelectedItem as RenteVia.ToolMemory2.MCAddress2)?.ToString() ?? "";
            }
            if (s.EndsWith("1u)"))
            {
                this.writeSizeBox.SelectedIndex = 0;
                return;
            }
            if (s.EndsWith("2u)"))
            {
                this.writeSizeBox.SelectedIndex = 1;
                return;
            }
            if (s.EndsWith("4u)"))
            {
                this.writeSizeBox.SelectedIndex = 2;
                return;
            }
            if (s.EndsWith("1s)"))
            {
                this.writeSizeBox.SelectedIndex = 3;
                return;
            }
            if (s.EndsWith("2s)"))
            {
                this.writeSizeBox.SelectedIndex = 4;
                return;
            }
            if (s.EndsWith("4s)"))
            {
                this.writeSizeBox.SelectedIndex = 5;
                return;
            }
        }

        /// <summary>
        /// Mirrors WriteAddressBox_SelectedIndexChanged for the read tab's address and size lists.
        /// </summary>
        private void ReadAddressBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string s = "";
            if(_quaviraVersion == 1 || _quaviraVersion == 2)
            {
                s = (readAddressBox.SelectedItem as ToolMemory.MCAddress)?.ToString() ?? "";
            }
            else if(_quaviraVersion == 3)
            {
                s = (readAddressBox.SelectedItem as RenteVia.ToolMemory2.MCAddress2)?.ToString() ?? "";
            }
            if (s.EndsWith("1u)"))
            {
                this.readSizeBox.SelectedIndex = 0;
                return;
            }
            if (s.EndsWith("2u)"))
            {
                this.readSizeBox.SelectedIndex = 1;
                return;
            }
            if (s.EndsWith("4u)"))
            {
                this.readSizeBox.SelectedIndex = 2;
                return;
            }
            if (s.EndsWith("1s)"))
            {
                this.readSizeBox.SelectedIndex = 3;
                return;
            }
            if (s.EndsWith("2s)"))
            {
                this.readSizeBox.SelectedIndex = 4;
                return;
            }
            if (s.EndsWith("4s)"))
            {
                this.readSizeBox.SelectedIndex = 5;
                return;
            }
        }
    }
}
