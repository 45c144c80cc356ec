/*
 * Runs the program's main window, wiring its menus to the interface records held in a local SQLite
 * database and to requests sent over the network. Load opens or creates the database, may start a
 * background listener, adds a tab page per stored interface and then draws the selected page.
 * Every command works on SelectedPage, which is null for tool pages or no selection, so commands
 * check it first. Refreshes pull changed records from an interface into the page's HiddenData, and
 * requests go out through an AEInterfaceHandler built from the interface's IP, port and
 * description. The _refreshing flag keeps the filter box from rebuilding a page while that page is
 * being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using TorviTra;

namespace ActiveNet
{
    /// <summary>
    /// The main window: a tab page per interface, with the commands on its menus. Every database
    /// call runs on this window's thread, through its SQLite connection.
    /// </summary>
    internal partial class MainForm : Form
    {
        /// <summary>
        /// Keeps the tool list and the interface list, and is passed to each HiddenData that
        /// ToolHistoryMenuItem_Click builds.
        /// </summary>
        private readonly SettingsManager _settingsManager = new SettingsManager();
        /// <summary>
        /// Only set when LocalInterface.sqlite exists; MainForm_FormClosed waits on it when it is
        /// not null.
        /// </summary>
        private Thread _listenerThread;

        /// <summary>
        /// Set while a page is rebuilt, when the filter box changes without the user.
        /// </summary>
        private bool _refreshing;

        /// <summary>
        /// Cleared for the rest of the run once the admin password has unlocked an admin form.
        /// </summary>
        private bool _adminLocked = true;

        public MainForm()
        {
            // The designer builds the controls first, so the filter box exists before the lines
            // below use it.
            InitializeComponent();
            // Shares the filter box with the tab control so its pages can read the chosen tool.
            interfaceTabControl.ToolIdFilterBox = toolIdFilterBox;
            // The "All" item is not an AETool, so selecting it makes SelectedDisplayTool null,
            // meaning no tool filter.
            toolIdFilterBox.Items.Add(new ComboBoxWithTooltip.ComboBoxWithTooltipItem { Item = "All" });
            toolIdFilterBox.SelectedIndex = 0;
        }

        #region Properties

        /// <summary>
        /// The folder of the program's databases, under the local application data folder.
        /// </summary>
        internal static string DataFolder
        {
            // The subfolder path is combined onto the per-user local application data folder;
            // OpenDatabase creates it when missing.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valladex\\ActiveNet"); }
        }

        internal ComboBox ToolIdFilterBox
        {
            get { return toolIdFilterBox; }
        }

        /// <summary>
        /// The tool the grid is narrowed to; null for all tools.
        /// </summary>
        internal AETool SelectedDisplayTool
        {
            // The "as" cast turns the "All" entry, and any other non-AETool item, into null.
            get { return toolIdFilterBox.SelectedItem as AETool; }
            set { toolIdFilterBox.SelectedItem = value; }
        }

        private InterfaceTabPage SelectedPage
        {
            get
            {
                var page = interfaceTabControl.SelectedTab as InterfaceTabPage;
                // A tool history page counts as no selection, so interface commands and the record
                // count ignore it.
                return page != null && !page.IsToolTabPage ? page : null;
            }
        }

        #endregion

        #region Start and end

        /// <summary>
        /// Opens the program's database, creating its tables in a new file and upgrading an older
        /// one, and starts the virtual interface when its database is installed.
        /// </summary>
        internal void OpenDatabase()
        {
            // The folder has to exist before SQLite can create the database file in it.
            Directory.CreateDirectory(DataFolder);
            if (SQLiteCommonConnection.Open(Path.Combine(DataFolder, "ActiveNet.sqlite")))
            {
                // Runs only for a file that was already there; a fresh file gets its tables in the
                // else branch instead.
                DatabaseUpgrade.Upgrade(this, SQLiteCommonConnection.Connection);
            }
            else
            {
                SQLiteSetup.AddTables(SQLiteCommonConnection.Connection);
            }

            string localInterface = Path.Combine(DataFolder, "LocalInterface.sqlite");
            if (File.Exists(localInterface))
            {
                // Quit is reset before the thread starts, since MainForm_FormClosed sets it to
                // true to stop the listener.
                LocalServer.Quit = false;
                // A background thread does not keep the process alive once the window has closed.
                _listenerThread = new Thread(() => LocalServer.CreateTraydio2Listener(localInterface)) { IsBackground = true };
                _listenerThread.Start();
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            // The database must be open before the interface list and the tool box are read from
            // it.
            OpenDatabase();
            foreach (AEInterface quavira in _settingsManager.GetInterfaceList())
            {
                // Pages are added unselected; RefreshSelectedPage then draws whichever tab the
                // control has selected.
                interfaceTabControl.AddPage(quavira, false);
            }
            _settingsManager.FillToolIdActionBox(toolIdActionBox);
            RefreshSelectedPage(true);
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The listener is asked to stop and given up to 1000 ms to finish before the shared
            // connection is closed under it.
            LocalServer.Quit = true;
            if (_listenerThread != null)
            {
                _listenerThread.Join(1000);
            }
            SQLiteCommonConnection.Close();
        }

        #endregion

        #region Display

        internal void UpdateRecordCounts()
        {
            InterfaceTabPage page = SelectedPage;
            // An empty label is shown when a tool page or no page is selected.
            recordCountLabel.Text = page == null ? "" : string.Format("Records: {0} of {1} in the database",
                page.HiddenData.GetTotalNumRows(), page.HiddenData.GetTotalRowsInDatabase());
        }

        /// <summary>
        /// Reads the selected interface's records from the database and redraws its grid.
        /// </summary>
        private void RefreshSelectedPage(bool changingTabPage)
        {
            InterfaceTabPage page = SelectedPage;
            if (page == null)
            {
                UpdateRecordCounts();
                return;
            }
            // RefreshPage can change the filter box; the flag makes
            // ToolIdFilterBox_SelectedIndexChanged skip those changes instead of rebuilding the
            // same page a second time.
            _refreshing = true;
            try
            {
                page.RefreshPage(true, changingTabPage);
            }
            finally
            {
                // Cleared in finally so that a failing refresh does not leave the filter handler
                // switched off.
                _refreshing = false;
            }
            // Counts are read after the rebuild so that they match the new data.
            UpdateRecordCounts();
        }

        private void InterfaceTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The true flag tells the page it is being shown after a tab change, as opposed to a
            // data refresh.
            RefreshSelectedPage(true);
        }

        private void ToolIdFilterBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            if (!_refreshing && page != null)
            {
                // Only the merged list is rebuilt with the new tool, or with null for "All";
                // RefreshPage is not called, so no full reload of the page is made.
                page.HiddenData.BuildMergedList(SelectedDisplayTool, page.MergedDataControl.GridView, page.QUAVIRA);
                // Invalidate makes the grid repaint from the rebuilt list.
                page.MergedDataControl.GridView.Invalidate();
            }
        }

        private void ToolBox_Format(object sender, ListControlConvertEventArgs e)
        {
            // Items that are not tools, such as the "All" entry, keep their default text.
            var tool = e.ListItem as AETool;
            if (tool != null)
            {
                e.Value = tool.ToUserString();
            }
        }

        #endregion

        #region Interfaces

        private void AddInterfaceMenuItem_Click(object sender, EventArgs e)
        {
            AddInterface(new AEInterface { Description = "" });
        }

        private void AddInterface(AEInterface quavira)
        {
            using (var form = new InterfaceSettingsForm())
            {
                // With the DhcpNetwork setting off, the address cannot be looked up by name, so
                // the Get IP button is switched off.
                if (!Properties.Settings.Default.DhcpNetwork)
                {
                    form.DisableGetIp();
                }
                // Passing false keeps the serial number editable for a new interface.
                form.SetInterface(quavira, false);
                // The settings form sets OK only once its values parse, so GetInterface returns a
                // record here.
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    _settingsManager.AddInterface(form.GetInterface(), interfaceTabControl);
                }
            }
        }

        private void EditInterfaceMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            // The page updates its interface only when EditInterface reports a change.
            if (page != null && _settingsManager.EditInterface(this, page.QUAVIRA))
            {
                page.UpdateQUAVIRA();
            }
        }

        private void RemoveInterfaceMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            // The default button is No, so pressing Enter does not remove the interface and its
            // records.
            if (page != null && MessageBox.Show(this, "Remove the interface " + page.QUAVIRA + " and its records?", "ActiveNet",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                _settingsManager.RemoveInterface(this, page.QUAVIRA, interfaceTabControl);
            }
        }

        private void ScanNetworkMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new NetworkScannerForm())
            {
                // The IP strings of the current interface pages are handed to the scanner as the
                // hosts already known.
                form.ExistingInterfaces = interfaceTabControl.InterfacePages.Select(page => page.QUAVIRA.IP.ToString()).ToList();
                // Subscribed before ShowDialog so that hosts picked during the scan open the add
                // form while the scanner is still open.
                form.AddInterface += ScannedInterface_Add;
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// A host found by the scan; an interface's host name is QUAVIRA and its serial number.
        /// </summary>
        private void ScannedInterface_Add(object sender, AddInterfaceEventArgs e)
        {
            int serial;
            // Only the part before the first dot is used, e.g. "QUAVIRA1234.local" gives
            // "QUAVIRA1234".
            string host = e.Name.Split('.')[0];
            // The seven letters of "QUAVIRA" are skipped, so "QUAVIRA1234" gives serial 1234. Any
            // other host parses an empty string, which fails and leaves serial at 0.
            int.TryParse(host.StartsWith("QUAVIRA") ? host.Substring(7) : "", out serial);
            // The form opens with the scanned address and serial filled in, and the user confirms
            // it before it is stored.
            AddInterface(new AEInterface { IP = IPAddress.Parse(e.IP), SerialNumber = serial, Description = "" });
        }

        /// <summary>
        /// Downloads the records changed since the last refresh and shows them. An interface that
        /// does not answer is reported, and nothing changes.
        /// </summary>
        private void RefreshMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            if (page == null)
            {
                return;
            }
            try
            {
                RefreshInterface(page.QUAVIRA, page.HiddenData);
            }
            catch (Exception ex)
            {
                // The return skips the redraw, so the page keeps showing its old data.
                MessageBox.Show(this, string.Format("The interface {0} is not answering: {1}", page.QUAVIRA, ex.Message), "ActiveNet");
                return;
            }
            // False marks a data refresh rather than a change of tab.
            RefreshSelectedPage(false);
        }

        /// <summary>
        /// Stores the records changed since the interface's LastUpdate, hands them to hiddenData
        /// and then advances LastUpdate. Throws when the interface does not answer.
        /// </summary>
        internal static void RefreshInterface(AEInterface quavira, HiddenData hiddenData)
        {
            // The time is taken before any download, so a record changed during the transfer is
            // newer than the stored LastUpdate and is fetched again on the next refresh.
            DateTime started = DateTime.UtcNow;
            var handler = new AEInterfaceHandler(quavira.IP, quavira.NetworkPort) { Description = quavira.Description };
            var transfer = new TableTransfer(handler);
            var adjustments = new PacketCollection<PacketAdjustment>();
            var toolStatuses = new PacketCollection<PacketToolStatus>();
            var toolOps = new PacketCollection<PacketToolOp>();
            var logEvents = new PacketCollection<PacketLogEvent>();

            // Each table is asked for rows newer than the same LastUpdate and collected into its
            // own packet collection.
            transfer.Update(TableTransfer.Tables.Adjustment, quavira.LastUpdate, adjustments);
            transfer.Update(TableTransfer.Tables.ToolStatus, quavira.LastUpdate, toolStatuses);
            transfer.Update(TableTransfer.Tables.ToolOperation, quavira.LastUpdate, toolOps);
            // Log events are passed no collection; they are read from handler.Packets below
            // instead.
            transfer.Update(TableTransfer.Tables.LogEvent, quavira.LastUpdate);
            foreach (PacketLogEvent logEvent in handler.Packets)
            {
                // Events are stored under their DataHashCode.
                logEvents[logEvent.DataHashCode] = logEvent;
            }

            // All downloads finish before any data is handed over, so a failing transfer throws
            // before hiddenData or LastUpdate changes.
            hiddenData.UpdateData(adjustments);
            hiddenData.UpdateData(toolStatuses);
            hiddenData.UpdateData(toolOps);
            hiddenData.UpdateData(logEvents);

            // LastUpdate advances only after every table has been downloaded and handed over.
            quavira.LastUpdate = started;
            // The new LastUpdate is written back to the database.
            quavira.UpdateInDatabase();
        }

        #endregion

        #region Records

        private void ExportMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage selected = SelectedPage;
            if (selected == null)
            {
                return;
            }
            var data = new List<System.Tuple<AEInterface, HiddenData>>();
            foreach (InterfaceTabPage page in interfaceTabControl.InterfacePages)
            {
                // The export covers every interface page, not just the selected one: each page's
                // records are reloaded and merged with a null tool, so no tool filter applies.
                page.HiddenData.FillDataLists(page.QUAVIRA);
                page.HiddenData.BuildMergedList(null, page.MergedDataControl.GridView, page.QUAVIRA);
                data.Add(System.Tuple.Create(page.QUAVIRA, page.HiddenData));
            }
            // The selected page runs the export, but it is given the data of all the pages.
            selected.HiddenData.ExportCSV(data);
            // The loop above rebuilt the selected grid without the tool filter, so the page is
            // drawn again.
            RefreshSelectedPage(false);
        }

        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            if (page == null || page.MergedDataControl.GridView.SelectedRows.Count == 0 ||
                MessageBox.Show(this, "Delete the selected records?", "Confirm deletion", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }
            // Grid row indexes are used as indexes into MergedList, so the grid's rows must be in
            // MergedList order.
            List<int> codes = page.MergedDataControl.GridView.SelectedRows.Cast<DataGridViewRow>()
                .Select(row => page.HiddenData.MergedList[row.Index].DataHashCode).ToList();
            // One record goes through DeleteRecord, and several go through DeleteRecords in a
            // single call.
            if (codes.Count == 1)
            {
                page.HiddenData.DeleteRecord(codes[0]);
            }
            else
            {
                page.HiddenData.DeleteRecords(codes);
            }
            RefreshSelectedPage(false);
        }

        private void TrimMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            (page == null ? new HiddenData() : page.HiddenData).TrimRecords(page == null ? -1 : page.QUAVIRA.SerialNumber);
            RefreshSelectedPage(false);
        }

        private void ToolHistoryMenuItem_Click(object sender, EventArgs e)
        {
            int toolId;
            if (!SelectedToolId(out toolId))
            {
                return;
            }
            // The tool list is reloaded before the lookup, so that a tool just added by
            // SelectedToolId is found.
            _settingsManager.RefreshToolList();
            AETool tool = _settingsManager.ToolFromId(toolId);
            var merged = new List<MergedData>();
            foreach (InterfaceTabPage page in interfaceTabControl.InterfacePages)
            {
                // A new HiddenData is used for each page, so the pages' own lists and grids are
                // left untouched; a null grid is passed because nothing is drawn here.
                var hiddenData = new HiddenData { SettingsManager = _settingsManager };
                hiddenData.FillDataLists(page.QUAVIRA);
                hiddenData.BuildMergedList(tool, null, page.QUAVIRA);
                // Records from every interface are gathered and sorted together by the MergedData
                // ordering.
                merged.AddRange(hiddenData.MergedList);
            }
            merged.Sort();
            using (var form = new ToolHistoryForm())
            {
                form.AddPage(tool, merged);
                form.ShowDialog(this);
            }
        }

        #endregion

        #region Tools

        /// <summary>
        /// The tool in the tool action box, by ID or user name, checked against the selected
        /// interface's range and added to the tool list when new.
        /// </summary>
        private bool SelectedToolId(out int toolId)
        {
            InterfaceTabPage page = SelectedPage;
            // Version 3 is used when no interface page is selected.
            int version = page == null ? 3 : page.QUAVIRA.Version;
            if (!UIAssistant.CheckToolId(toolIdActionBox.Text, version, out toolId))
            {
                MessageBox.Show(this, @"Tool ID in incorrect format.", "ActiveNet");
                return false;
            }
            // Runs only for a tool ID that parses, and it may add the tool to the list and to the
            // action box.
            _settingsManager.CheckToolIdExists(toolId, toolIdActionBox, this);
            return true;
        }

        private void AddToolMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            int toolId;
            // The ID is checked the same way as in SelectedToolId, but the tool is then added
            // directly to the list.
            if (!UIAssistant.CheckToolId(toolIdActionBox.Text, page == null ? 3 : page.QUAVIRA.Version, out toolId))
            {
                MessageBox.Show(this, @"Tool ID in incorrect format.", "ActiveNet");
                return;
            }
            _settingsManager.AddTool(new AETool { SerialNumber = toolId }, toolIdActionBox, false);
        }

        private void RemoveToolMenuItem_Click(object sender, EventArgs e)
        {
            // Only a tool picked from the list can be removed; typed text that matches no item
            // gives null.
            var tool = toolIdActionBox.SelectedItem as AETool;
            if (tool != null)
            {
                _settingsManager.RemoveTool(tool, toolIdActionBox);
            }
        }

        private void BuildToolListMenuItem_Click(object sender, EventArgs e)
        {
            // The count returned is the number of tools added, and it is shown to the user.
            int added = _settingsManager.BuildToolStoreFromRecords(toolIdActionBox);
            MessageBox.Show(this, string.Format("{0} tools added from the records.", added), "ActiveNet");
        }

        private void DeleteUnusedToolsMenuItem_Click(object sender, EventArgs e)
        {
            int deleted = _settingsManager.DeleteUnusedToolsFromStore(toolIdActionBox);
            MessageBox.Show(this, string.Format("{0} unused tools deleted.", deleted), "ActiveNet");
        }

        private void ToolParametersMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new ToolParamsForm())
            {
                form.ShowDialog(this);
            }
        }

        private void BuildUpdateMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                // The builder is handed the folder dialog, and the dialog is disposed once the
                // builder returns.
                UpdateFileBuilder.Build(dialog);
            }
        }

        #endregion

        #region Requests

        /// <summary>
        /// Sends one request to the selected interface and shows its answer; true when it was
        /// accepted.
        /// </summary>
        private bool SendRequest<PT, PTH>(PT packet, PTH packetHandler)
            where PT : PacketHeader, IPacket, new()
            where PTH : PacketHandler<PT>
        {
            // Callers must check that SelectedPage is not null first, since its interface is read
            // here.
            AEInterface quavira = SelectedPage.QUAVIRA;
            // The header is filled in from the selected interface and stamped with the time just
            // before the packet is sent.
            packet.QUAVIRASerialNo = quavira.SerialNumber;
            packet.Source = PacketHeader.PacketSource.ActiveNet;
            packet.StampTime();
            var handler = new AEInterfaceHandler(quavira.IP, quavira.NetworkPort) { Description = quavira.Description };
            // The packet and its handler are passed by reference to ProcessPacket, which returns
            // whether the request was accepted.
            return handler.ProcessPacket(ref packet, ref packetHandler);
        }

        private void ToolCheckMenuItem_Click(object sender, EventArgs e)
        {
            int toolId;
            // The page is checked first, so the tool ID is only parsed, and any error shown, when
            // there is an interface to send to.
            if (SelectedPage != null && SelectedToolId(out toolId))
            {
                SendRequest(new PacketToolStatus { ToolId = toolId, Action = PacketHeader.PacketAction.SendData }, new PacketToolStatusHandler(""));
            }
        }

        private void ToolOperationMenuItem_Click(object sender, EventArgs e)
        {
            int toolId;
            if (SelectedPage == null || !SelectedToolId(out toolId))
            {
                return;
            }
            // The admin form is built for the selected interface's version.
            using (var form = new AdminForm(SelectedPage.QUAVIRA.Version))
            {
                if (ShowAdminForm(form) == DialogResult.OK)
                {
                    // The instruction and its additional data come from the admin form, and are
                    // sent only when it closes with OK.
                    SendRequest(new PacketToolOp { ToolId = toolId, Instruction = form.Instruction, Additional = form.Additional,
                        Action = PacketHeader.PacketAction.SendData }, new PacketToolOpHandler(""));
                }
            }
        }

        /// <summary>
        /// Shows an admin form in the run's admin state and keeps the state it closes in: only an
        /// unlocked state makes drive scripts.
        /// </summary>
        internal DialogResult ShowAdminForm(AdminForm form)
        {
            // The lock state is passed in and read back, so one unlock lasts for later admin forms
            // in the same run.
            form.Locked = _adminLocked;
            var result = form.ShowDialog(this);
            _adminLocked = form.Locked;
            // The Generate drive script menu item follows the lock state after every admin form
            // closes.
            generateScriptMenuItem.Enabled = !_adminLocked;
            return result;
        }

        private void GenerateScriptMenuItem_Click(object sender, EventArgs e)
        {
            using (var form = new ManualDriveForm())
            {
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Sends a drive script's manual drive. A single-use script is refused once it has been
        /// sent.
        /// </summary>
        private void RunScriptMenuItem_Click(object sender, EventArgs e)
        {
            var parameters = new MotorDriveParameters();
            // Nothing is sent when no interface page is selected or the script file is not loaded.
            if (SelectedPage == null || !ManualDriveForm.SetupFromFile(ref parameters))
            {
                return;
            }
            // A single-use script is checked before the form is shown, so an already used script
            // is refused without asking for confirmation.
            if (parameters.SingleUse && ScriptUsed(parameters.UUID))
            {
                MessageBox.Show(this, "This drive script has already been used.", "ActiveNet");
                return;
            }
            using (var form = new ManualDriveForm(parameters))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }
            // The sign of Direction sets the sign of Duration, e.g. 5 seconds with direction -1
            // gives -5. The product must lie in -128..127 for the sbyte to hold its value.
            var drive = new ToolOpManualDrive { Unit = parameters.Pocket, Duration = (sbyte)(parameters.Seconds * parameters.Direction) };
            // The script is marked as used only when the interface accepted the request, so a
            // refused send can be tried again.
            if (SendRequest(new PacketToolOp { ToolId = (int)parameters.ToolId, Instruction = PacketToolOp.Instructions.ManualDrive,
                    Additional = drive.ToString(), Action = PacketHeader.PacketAction.SendData }, new PacketToolOpHandler("")) &&
                parameters.SingleUse)
            {
                // The GUID is recorded with the UTC time, and ScriptUsed later finds it by that
                // GUID.
                using (var cmd = new SQLiteCommand("INSERT INTO ManualScripts (GUID,Timestamp) VALUES (@GUID,@Timestamp)", SQLiteCommonConnection.Connection))
                {
                    cmd.Parameters.AddWithValue("@GUID", parameters.UUID);
                    cmd.Parameters.AddWithValue("@Timestamp", DateTime.UtcNow);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        internal static bool ScriptUsed(string uuid)
        {
            using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM ManualScripts WHERE GUID=@GUID", SQLiteCommonConnection.Connection))
            {
                cmd.Parameters.AddWithValue("@GUID", uuid);
                // COUNT(*) is converted to long before the comparison, so any row with this GUID
                // means the script was used.
                return Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Cancels the selected record while it is still queued on the interface.
        /// </summary>
        private void CancelRequestMenuItem_Click(object sender, EventArgs e)
        {
            InterfaceTabPage page = SelectedPage;
            // Exactly one grid row must be selected; with none or several, nothing is cancelled.
            if (page == null || page.MergedDataControl.GridView.SelectedRows.Count != 1)
            {
                return;
            }
            MergedData row = page.HiddenData.MergedList[page.MergedDataControl.GridView.SelectedRows[0].Index];
            // A record with no tool is sent with tool ID 0.
            int toolId = row.Tool == null ? 0 : row.Tool.SerialNumber;
            // The Action text of the row picks the packet type: compensation and tool check rows
            // get their own packets, and every other action is cancelled as a tool operation.
            if (row.Action == "Compensation")
            {
                SendRequest(new PacketAdjustment { ToolId = toolId, DataHashCode = row.DataHashCode, Action = PacketHeader.PacketAction.CancelData },
                    new PacketAdjustmentHandler(""));
            }
            else if (row.Action == "Tool check")
            {
                SendRequest(new PacketToolStatus { ToolId = toolId, DataHashCode = row.DataHashCode, Action = PacketHeader.PacketAction.CancelData },
                    new PacketToolStatusHandler(""));
            }
            else
            {
                SendRequest(new PacketToolOp { ToolId = toolId, DataHashCode = row.DataHashCode, Action = PacketHeader.PacketAction.CancelData },
                    new PacketToolOpHandler(""));
            }
        }

        private void SendUpdateMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Filter = "Update files (*.upd)|*.upd", Title = "Send Update File" })
            {
                // The file dialog opens only when an interface page is selected, because
                // SendRequest needs that page.
                if (SelectedPage != null && dialog.ShowDialog(this) == DialogResult.OK)
                {
                    SendRequest(new PacketUpdate { InputFilename = dialog.FileName, Action = PacketHeader.PacketAction.SendData }, new PacketUpdateHandler(""));
                }
            }
        }

        #endregion
    }
}
