/*
 * Scans every host address in the subnet given by an IP address and mask, and lets the user pick
 * one to add as an interface. StartScan_Click fills the static _targets queue, then RunScan starts
 * 40 Pinger threads that drain it and queue an IpRecord for each reply. The sorted records fill
 * the list, and addresses already in ExistingInterfaces are greyed. Selecting one item that is not
 * grey enables the add button, which raises AddInterface with its address and name. RunScan waits
 * on the UI thread until every worker ends.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using System.Drawing;

namespace ActiveNet
{
    /// <summary>
    /// Dialog to scan the configured network subnet for QUAVIRA's
    /// </summary>

    public class AddInterfaceEventArgs : EventArgs
    {
        /// <summary>
        /// Address text and device name of the list row picked in the scan results.
        /// </summary>
        public string IP { get;  set; }
        public string Name { get; set; }
    }

    public delegate void AddInterfaceDelegate(object sender, AddInterfaceEventArgs e);

    /// <summary>
    /// This class actually implements the scanning
    /// </summary>
    public class NetworkScannerForm : Form
    {
        /// <summary>
        /// A responding host. Sort order compares the values IPSegment.ParseIp gives for the two
        /// addresses, not the strings.
        /// </summary>
        public sealed class IpRecord : IComparable
        {
            public string ip;
            public string name;

            int IComparable.CompareTo(Object obj)
            {
                return IPSegment.ParseIp(ip).CompareTo(IPSegment.ParseIp((obj as IpRecord).ip));
            }
        }

        /// <summary>
        /// Static, so shared by every form instance and by the worker threads. Pinger also locks
        /// _targets.SyncRoot so that its Count check and Dequeue act as one step.
        /// </summary>
        public static Queue _targets = Queue.Synchronized(new Queue());
        public static Queue _results = Queue.Synchronized(new Queue());

        /// <summary>
        /// Used only in the constructor, to prefill the address and mask boxes.
        /// </summary>
        private readonly IPScanner _scan;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button startScan;
        private System.Windows.Forms.ListView interfaceList;
        private System.Windows.Forms.Button addInterface;
        private System.Windows.Forms.ColumnHeader IPColumn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox subnetMaskBox;
        private System.Windows.Forms.TextBox ipAddressBox;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ColumnHeader nameColumn;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ProgressBar progressBar;
        private List<string> _existingInterfaces = new List<string>();
        /// <summary>
        /// Raised by AddInterface_Click with the selected row's address and name.
        /// </summary>
        public event AddInterfaceDelegate AddInterface;

        /// <summary>
        /// Constructor
        /// </summary>
        public NetworkScannerForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            _scan = new IPScanner(null);

            try
            {
                ipAddressBox.Text = _scan.GetIPAddress().ToString();
                subnetMaskBox.Text = _scan.GetSubnetMask(_scan.GetIPAddress()).ToString();
            }
            catch (ArgumentException)
            {
                ipAddressBox.Text = "127.0.0.1";
                subnetMaskBox.Text = "255.255.255.0";
            }
        }

        /// <summary>
        /// Handle a click on the start button
        /// </summary>
        private void StartScan_Click(object sender, EventArgs e)
        {
            // &= runs both TryParse calls; ok stays true only if both succeed.
            bool ok = true;
            IPAddress ip, mask;
            ok &= IPAddress.TryParse(ipAddressBox.Text, out ip);
            ok &= IPAddress.TryParse(subnetMaskBox.Text, out mask);
            if (ok)
            {
                // legit IP address and subnet mask
                IPSegment targetSubnet = new IPSegment(ip.ToString(), mask.ToString());
                uint ipsTotal = targetSubnet.NumberOfHosts;
                // Scans of more than 4096 hosts are refused. Scans of 513 to 4096 hosts need a Yes
                // first.
                if (ipsTotal > 4096)
                {
                    string msg = string.Format("Too many hosts ({0}) - not scanning.", ipsTotal);
                    MessageBox.Show(this, msg, "ActiveNet");
                    return;
                }
                if (ipsTotal > 512)
                {
                    string msg = string.Format("This scan will cover {0} IP addresses and could take some time. Proceed?",
                            ipsTotal);
                    if (MessageBox.Show(this, msg, "ActiveNet", MessageBoxButtons.YesNo) ==
                            DialogResult.No)
                    {
                        return;
                    }
                }
                // The wait cursor stays up for the blocking scan; the saved cursor is put back at
                // the end.
                Cursor savedCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;

                // initialise the list and progress monitor
                progressBar.Maximum = (int)ipsTotal;
                progressBar.Value = 0;
                startScan.Enabled = false;

                // enumerate the IPs and list them
                _targets.Clear();
                _results.Clear();
                // The queue must be full before RunScan starts its workers, because a Pinger that
                // finds it empty ends at once.
                foreach (uint i in targetSubnet.Hosts()) _targets.Enqueue(IPSegment.ToIpString(i));

                // call the local network scan
                var records = RunScan((int) ipsTotal);

                interfaceList.Items.Clear();
                foreach (IpRecord record in records)
                {
                    ListViewItem li = interfaceList.Items.Add(record.ip);
                    li.SubItems.Add(record.name);
                    // Grey marks an address already configured; InterfaceList_SelectedIndexChanged
                    // keys off this colour to block adding it again.
                    if (_existingInterfaces.Contains(record.ip)) li.BackColor = Color.LightGray;
                }

                // The designer starts the list disabled until a first scan has run.
                interfaceList.Enabled = true;
                progressBar.Value = 0;
                startScan.Enabled = true;
                Cursor.Current = savedCursor;
            }
            else
            {
                MessageBox.Show(this, "Please check IP address and Subnet mask.", "ActiveNet");
            }
        }

        /// <summary>
        /// Handles processing the responses back from the local network
        /// </summary>
        private List<IpRecord> RunScan(int ipsTotal)
        {
            // Starts 40 workers, then polls IsAlive in a tight loop with no sleep. The bar shows
            // hosts taken from the queue, not pings finished; for example, 254 hosts with 200
            // still queued shows 54.
            int aliveCount = 0;
            Thread[] threads = new Thread[40];
            for (int i = 0; i < threads.Length; ++i)
            {
                threads[i] = new Thread(Pinger);
                threads[i].Start();
                ++aliveCount;
            }

            while (aliveCount > 0)
            {
                aliveCount = 0;
                foreach (Thread th in threads)
                {
                    if (th.IsAlive)
                        ++aliveCount;
                }
                progressBar.Value = ipsTotal - _targets.Count;
            }

            // Reading results only after every worker has ended means no more records can arrive
            // while the queue is drained.
            List<IpRecord> pinged = new List<IpRecord>();
            while (_results.Count > 0)
            {
                pinged.Add(_results.Dequeue() as IpRecord);
            }

            // Ordered by IpRecord's CompareTo.
            pinged.Sort();
            return pinged;
        }

        /// <summary>
        /// Worker loop. It dequeues one address under the lock and pings it with a 1000 ms timeout.
        /// For each successful reply it looks up the host name and queues a record. It ends when
        /// the target queue is empty.
        /// </summary>
        private static void Pinger()
        {
            while (true)
            {
                object ipObj;
                lock (_targets.SyncRoot)
                {
                    if (_targets.Count == 0)
                        break;
                    ipObj = _targets.Dequeue();
                }
                string ip = ipObj.ToString();
                Ping ping = new Ping();
                PingReply reply;
                try
                {
                    reply = ping.Send(ip, 1000);
                }
                catch (Exception)
                {
                    // A ping that fails with an error counts as no reply, as in IPScanner.PingIP,
                    // and the worker goes on with the next host.
                    continue;
                }
                finally
                {
                    // Runs on success, on exception and on the continue above, so each Ping is
                    // released.
                    ping.Dispose();
                }
                if (reply.Status == IPStatus.Success)
                {
                    string name = "";
                    try
                    {
                        // A reverse DNS lookup; a SocketException gives the name "Host not known",
                        // and other exceptions are not caught here.
                        name = Dns.GetHostEntry(ip).HostName;
                    }
                    catch (SocketException)
                    {
                        name = "Host not known";
                    }
                    IpRecord rec = new IpRecord();
                    rec.ip = ip;
                    rec.name = name;
                    // Enqueue on the synchronized queue needs no extra lock.
                    _results.Enqueue(rec);
                }
            }
        }

        /// <summary>
        /// Closing the form
        /// </summary>
        private void NetworkScannerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // nothing to see here - just let the form close
        }

        /// <summary>
        /// Handle selection of an item in the scan results
        /// </summary>
        private void InterfaceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool enable = (interfaceList.SelectedIndices.Count == 1);
            // Adding is allowed only for exactly one selected item that is not greyed as already
            // configured.
            if (enable) enable = (interfaceList.SelectedItems[0].BackColor != Color.LightGray);
            addInterface.Enabled = enable;
        }

        /// <summary>
        /// Handling the add interface button
        /// </summary>
        private void AddInterface_Click(object sender, EventArgs e)
        {
            // Relies on the button being enabled only when exactly one item is selected.
            int index = interfaceList.SelectedIndices[0];
            AddInterfaceEventArgs args = new AddInterfaceEventArgs();
            args.IP = interfaceList.Items[index].Text;
            args.Name = interfaceList.Items[index].SubItems[1].Text;
            AddInterface(this, args);
        }

        #region IP_ADDRESS_SETTER_GETTTER

        /// <summary>
        /// Gets or sets the IP addresses of the interfaces already configured
        /// </summary>
        internal List<string> ExistingInterfaces
        {
            get { return this._existingInterfaces; }
            set { this._existingInterfaces = value; }
        }

        #endregion IP_ADDRESS_SETTER_GETTTER

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.startScan = new System.Windows.Forms.Button();
            this.interfaceList = new System.Windows.Forms.ListView();
            this.IPColumn = new System.Windows.Forms.ColumnHeader();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.addInterface = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.subnetMaskBox = new System.Windows.Forms.TextBox();
            this.ipAddressBox = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "IP address on network";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 67);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(69, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Subnet mask";
            // 
            // startScan
            // 
            this.startScan.Location = new System.Drawing.Point(25, 29);
            this.startScan.Name = "startScan";
            this.startScan.Size = new System.Drawing.Size(101, 23);
            this.startScan.TabIndex = 1;
            this.startScan.Text = "Start scan";
            this.startScan.UseVisualStyleBackColor = true;
            this.startScan.Click += new System.EventHandler(this.StartScan_Click);
            // 
            // interfaceList
            // 
            this.interfaceList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.IPColumn,
            this.nameColumn});
            this.interfaceList.Enabled = false;
            this.interfaceList.FullRowSelect = true;
            this.interfaceList.Location = new System.Drawing.Point(25, 30);
            this.interfaceList.MultiSelect = false;
            this.interfaceList.Name = "interfaceList";
            this.interfaceList.Size = new System.Drawing.Size(351, 183);
            this.interfaceList.TabIndex = 2;
            this.interfaceList.UseCompatibleStateImageBehavior = false;
            this.interfaceList.View = System.Windows.Forms.View.Details;
            this.interfaceList.SelectedIndexChanged += new System.EventHandler(this.InterfaceList_SelectedIndexChanged);
            // 
            // IPColumn
            // 
            this.IPColumn.Text = "IP address";
            this.IPColumn.Width = 116;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Device";
            this.nameColumn.Width = 206;
            // 
            // addInterface
            // 
            this.addInterface.Enabled = false;
            this.addInterface.Location = new System.Drawing.Point(275, 228);
            this.addInterface.Name = "addInterface";
            this.addInterface.Size = new System.Drawing.Size(101, 23);
            this.addInterface.TabIndex = 3;
            this.addInterface.Text = "Add interface";
            this.addInterface.UseVisualStyleBackColor = true;
            this.addInterface.Click += new System.EventHandler(this.AddInterface_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.subnetMaskBox);
            this.groupBox1.Controls.Add(this.ipAddressBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(404, 100);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Network specification";
            // 
            // subnetMaskBox
            // 
            this.subnetMaskBox.Location = new System.Drawing.Point(151, 64);
            this.subnetMaskBox.Name = "subnetMaskBox";
            this.subnetMaskBox.Size = new System.Drawing.Size(100, 20);
            this.subnetMaskBox.TabIndex = 6;
            // 
            // ipAddressBox
            // 
            this.ipAddressBox.Location = new System.Drawing.Point(151, 27);
            this.ipAddressBox.Name = "ipAddressBox";
            this.ipAddressBox.Size = new System.Drawing.Size(100, 20);
            this.ipAddressBox.TabIndex = 6;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.interfaceList);
            this.groupBox2.Controls.Add(this.addInterface);
            this.groupBox2.Location = new System.Drawing.Point(12, 195);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(404, 266);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Scan results";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.progressBar);
            this.groupBox3.Controls.Add(this.startScan);
            this.groupBox3.Location = new System.Drawing.Point(12, 118);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(404, 71);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Progress";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(151, 29);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(225, 23);
            this.progressBar.TabIndex = 2;
            // 
            // NetworkScannerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 474);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NetworkScannerForm";
            this.ShowInTaskbar = false;
            this.Text = "Network scanner";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NetworkScannerForm_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
