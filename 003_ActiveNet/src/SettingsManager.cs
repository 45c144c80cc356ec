/*
 * Reads interface and tool records through the shared SQLite connection, checks new entries
 * against stored ones for duplicates, and keeps the given tab control or combo box in step with
 * the database. Each query method runs a reader helper that fills a private list field, then takes
 * that list and sets the field back to null, so the field only carries results between the two
 * calls. RefreshToolList also caches tools in a dictionary for lookup by serial number. Two
 * maintenance methods reconcile the Tools table with the tool ids used in the Adjustment,
 * ToolStatus and ToolOperation tables.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using TorviTra;
using ActiveNet.Properties;

namespace ActiveNet
{
    internal sealed class SettingsManager
    {
        /// <summary>
        /// Hand-off fields: each is filled by its reader helper and cleared by the calling query
        /// method, so outside those calls they are null.
        /// </summary>
        private List<AEInterface> _interfaceList;
        private List<AETool> _toolList;
        private List<AETool> _providedList;
        private List<int> _allToolIdList;
        /// <summary>
        /// Cache filled by RefreshToolList and keyed by the database ID; ToolFromId searches its
        /// values by serial number, and before the first refresh it is empty.
        /// </summary>
        private readonly Dictionary<int, AETool> _toolIds = new Dictionary<int, AETool>();

        /// <summary>
        /// A stored address that IPAddress.Parse can't read throws FormatException and aborts the
        /// whole read. If the reader returns LastUpdate with an unspecified kind, ToUniversalTime
        /// treats it as local time.
        /// </summary>
        private void InterfaceListReader(SQLiteDataReader rdr)
        {
            _interfaceList = new List<AEInterface>();
            while (rdr.Read())
            {
                var ipStr = rdr.GetString(rdr.GetOrdinal("IPAddress"));
                var quavira = new AEInterface
                {
                    ID = rdr.GetInt32(rdr.GetOrdinal("ID")),
                    IP = IPAddress.Parse(ipStr),
                    SerialNumber = rdr.GetInt32(rdr.GetOrdinal("SerialNumber")),
                    Description = rdr.GetString(rdr.GetOrdinal("Description")),
                    LastUpdate = rdr.GetDateTime(rdr.GetOrdinal("LastUpdate")).ToUniversalTime(),
                    NetworkPort = (uint) rdr.GetInt32(rdr.GetOrdinal("NetworkPort"))
                };
                _interfaceList.Add(quavira);
            }
        }

        /// <summary>
        /// Runs a fresh query on every call and returns new objects, sorted by their ToString text
        /// with an invariant, case-insensitive comparison. The catch block rethrows unchanged, so
        /// database and parse errors reach the caller.
        /// </summary>
        internal List<AEInterface> GetInterfaceList()
        {
            List<AEInterface> result;
            try
            {
                using (var cmd =
                    new SQLiteCommand(
                        "SELECT ID,IPAddress,SerialNumber,Description,LastUpdate,NetworkPort FROM Interfaces",
                        SQLiteCommonConnection.Connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        InterfaceListReader(rdr);
                    }
                }
                result = _interfaceList;
                _interfaceList = null;
                result.Sort((i1, i2) => string.Compare(i1.ToString(), i2.ToString(), StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        internal void AddInterface(AEInterface newQuavira, InterfaceTabControl interfaceTabControl)
        {
            var addOkay = false;
            var errorMsg = "";
            foreach (var quavira in GetInterfaceList())
            {
                if (quavira.SerialNumber == newQuavira.SerialNumber)
                {
                    addOkay = true;
                }
                else if (Equals(quavira.IP, newQuavira.IP))
                {
                    addOkay = true;
                }
                // Here the flag means the current record conflicts; it is reset so the next record
                // is judged on its own.
                if (addOkay)
                {
                    errorMsg = errorMsg + quavira + "\r\n";
                    addOkay = false;
                }
            }
            if (errorMsg.Length > 0)
            {
                errorMsg = "The following interfaces already exist, matching the new serial number and/or IP address:" +
                           "\r\n\r\n" + errorMsg;
                errorMsg += "\r\nPlease either edit the existing interface settings or remove them and try again.";
                MessageBox.Show(errorMsg, Resources.MsgBoxTitle);
                return;
            }
            if (newQuavira.SaveToDatabase())
            {
                interfaceTabControl.AddPage(newQuavira, true);
            }
            else
            {
                MessageBox.Show(Resources.ErrorAddingNewQUAVIRA, Resources.MsgBoxTitle);
            }
        }

        public bool RemoveInterface(IWin32Window owner, AEInterface quavira, InterfaceTabControl interfaceTabControl)
        {
            var result = false;
            // The database record is removed first; the tab page is removed and data
            // resynchronised only when that succeeds, so a failed delete leaves the UI unchanged.
            if (quavira.RemoveFromDatabase())
            {
                interfaceTabControl.RemovePage(quavira);
                DataSynchronisation.SynchroniseData(true);
                result = true;
            }
            else
            {
                MessageBox.Show(owner, Resources.ErrorRemovingQUAVIRA, Resources.MsgBoxTitle);
            }
            return result;
        }

        /// <summary>
        /// Shows the InterfaceSettingsForm for the given interface so that the user can edit the interface
        /// settings and database stored values.
        /// </summary>
        /// <returns>True if the interface was edited and the values updated successfully.</returns>
        internal bool EditInterface(IWin32Window owner, AEInterface quaviraExisting)
        {
            var result = false;
            // The virtual interface is rejected before any form is shown.
            if (quaviraExisting.SerialNumber == (int)ConstantSerialNumbers.VirtualQUAVIRA)
            {
                MessageBox.Show(owner, Resources.CantEditVirtualQUAVIRASettings, Resources.MsgBoxTitle);
                return false; // can't edit these settings
            }
            using (var form = new InterfaceSettingsForm())
            {
                if (!Settings.Default.DhcpNetwork)
                {
                    // When the interface is on a fixed ip network, don't allow obtaining an ip address 
                    // from the server.
                    form.DisableGetIp();
                }
                form.SetInterface(quaviraExisting, true);
                if (form.ShowDialog() == DialogResult.OK)
                {
                    var quaviraNew = form.GetInterface();
                    var ipfound = false;
                    var addOkay = true;
                    // Check for duplicate IP entry
                    foreach (var quavira in GetInterfaceList())
                    {
                        if (quavira == quaviraExisting) continue;
                        // Only the IP address is compared here; serial numbers are not checked
                        // when editing.
                        if (!Equals(quavira.IP, quaviraNew.IP)) continue;
                        ipfound = true;
                        break;
                    }
                    if (ipfound)
                    {
                        MessageBox.Show(Resources.QUAVIRAWithIPExists, Resources.MsgBoxTitle);
                        addOkay = false;
                    }
                    if (addOkay)
                    {
                        // The update is written from the form's copy. Only after it succeeds are
                        // IP, description and port copied into the caller's object, so on failure
                        // the caller keeps the old values; other fields of the existing object are
                        // left as they were.
                        if (quaviraNew.UpdateInDatabase())
                        {
                            quaviraExisting.IP = quaviraNew.IP;
                            quaviraExisting.Description = quaviraNew.Description;
                            quaviraExisting.NetworkPort = quaviraNew.NetworkPort;
                            result = true;
                        }
                        else
                        {
                            MessageBox.Show(Resources.ErrorUpdatingQUAVIRA, Resources.MsgBoxTitle);
                        }
                    }
                }
            }
            return result;
        }

        #region Tool methods

        /// <summary>
        /// Refills the combo box from a fresh query, in GetToolList order. The lock is a static
        /// object, so fills from any instance are serialised against each other.
        /// </summary>
        internal void FillToolIdActionBox(ComboBox toolIdActionBox)
        {
            lock (_lockObject)
            {
                toolIdActionBox.Items.Clear();
                foreach (var tool in GetToolList())
                {
                    toolIdActionBox.Items.Add(tool);
                }
            }
        }

        /// <summary>
        /// Column ordinals are looked up once before the loop. A NULL UserName comes back as
        /// DBNull, whose ToString is empty, so UserName is never null and the length checks
        /// elsewhere can rely on that.
        /// </summary>
        private void ToolListReader(SQLiteDataReader rdr)
        {
            _toolList = new List<AETool>();
            var idOrdinal = rdr.GetOrdinal("ID");
            var serialNumberOrdinal = rdr.GetOrdinal("SerialNumber");
            var userNameOrdinal = rdr.GetOrdinal("UserName");
            while (rdr.Read())
            {
                var tool = new AETool
                {
                    ID = rdr.GetInt32(idOrdinal),
                    SerialNumber = rdr.GetInt32(serialNumberOrdinal),
                    UserName = (rdr.GetValue(userNameOrdinal) ?? "").ToString()
                };
                _toolList.Add(tool);
            }
        }

        /// <summary>
        /// The query returns tools in serial-number order. With ShowUserToolNames on, tools that
        /// have a user name come first, sorted by name, followed by nameless ones sorted by serial
        /// number. Example: (5, B), (3, none), (9, A), (1, none) becomes 9 A, 5 B, 1, 3. With the
        /// setting off, the query order is kept.
        /// </summary>
        internal List<AETool> GetToolList()
        {
            List<AETool> result;
            var tlist = new List<AETool>();
            try
            {
                using (var cmd = new SQLiteCommand("SELECT ID,SerialNumber,UserName FROM Tools ORDER BY SerialNumber",
                    SQLiteCommonConnection.Connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        ToolListReader(rdr);
                    }
                }
                result = _toolList;
                _toolList = null;
                if (Settings.Default.ShowUserToolNames)
                {
                    var namedTools = result.Where(t => t.UserName.Length > 0).OrderBy(t => t.UserName);
                    tlist.AddRange(namedTools);
                    var nameLessTools = result.Where(t => t.UserName.Length == 0).OrderBy(t => t.SerialNumber);
                    tlist.AddRange(nameLessTools);
                }
                else
                {
                    IEnumerable<AETool> serialSortedTools = result.Select(t => t);
                    tlist.AddRange(serialSortedTools);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return tlist;
        }

        /// <summary>
        /// Rejects the tool if any stored record has the same serial number or the same non-empty
        /// user name; a new tool with an empty name can only clash by serial number. With silent
        /// set, no message box appears in any case, and since the method returns nothing, a silent
        /// caller can't tell whether the tool was saved.
        /// </summary>
        internal void AddTool(AETool newTool, ComboBox toolIdActionBox, bool silent)
        {
            var exists = false;
            var errorMsg = "";
            foreach (var t in GetToolList())
            {
                if (t.SerialNumber == newTool.SerialNumber)
                {
                    exists = true;
                }
                else if (t.UserName.Length > 0 && t.UserName == newTool.UserName)
                {
                    exists = true;
                }
                if (exists)
                {
                    errorMsg = errorMsg + t + "\r\n";
                    exists = false;
                }
            }
            if (errorMsg.Length > 0)
            {
                errorMsg = "The following records already exist, matching the new Tool ID and/or user tool name:\r\n\r\n" + errorMsg;
                errorMsg += "\r\nPlease either edit the existing record(s) or remove them and try again.";
                if (!silent)
                {
                    MessageBox.Show(errorMsg, Resources.MsgBoxTitle);
                }
                return;
            }
            if (newTool.SaveToDatabase())
            {
                // A null combo box lets batch callers skip the refill for each tool and refill
                // once at the end.
                if (toolIdActionBox != null)
                {
                    FillToolIdActionBox(toolIdActionBox);
                }
                if (!silent)
                {
                    MessageBox.Show("New tool " + newTool + " added.", Resources.MsgBoxTitle);
                }
            }
            else
            {
                if (!silent)
                {
                    MessageBox.Show("Error adding new tool " + newTool + ".", Resources.MsgBoxTitle);
                }
            }
        }

        public bool RemoveTool(AETool tool, ComboBox toolIdDropBox)
        {
            var result = false;
            // The item is removed from the combo box and the selection cleared only when the
            // database delete succeeds; unlike DeleteTool, messages are always shown.
            if (tool.RemoveFromDatabase())
            {
                toolIdDropBox.Items.Remove(tool);
                toolIdDropBox.SelectedIndex = -1;
                MessageBox.Show(Resources.ToolRemoved, Resources.MsgBoxTitle);
                result = true;
            }
            else
            {
                MessageBox.Show(Resources.ErrorRemovingTool, Resources.MsgBoxTitle);
            }
            return result;
        }

        [Obsolete]
        internal bool EditTool(AETool tool, ComboBox toolIdDropBox)
        {
            return false;
        }

        internal void CheckToolIdExists(int toolId, ComboBox toolIdActionBox, IWin32Window owner)
        {
            // When no stored tool has this serial number, the id is added silently as a nameless
            // tool, and the combo box is refilled only if that add succeeds.
            var found = GetToolList().Any(item => item.SerialNumber == toolId);
            if (!found)
            {
                var newTool = new AETool { SerialNumber = toolId };
                AddTool(newTool, toolIdActionBox, true);
            }
        }

        internal void RefreshToolList()
        {
            // Rebuilds the lookup cache from a fresh query; if two tools shared an ID, the later
            // one would overwrite the earlier.
            _providedList = GetToolList();
            _toolIds.Clear();
            foreach (var tool in _providedList)
            {
                _toolIds[tool.ID] = tool;
            }
        }

        internal AETool ToolFromId(int toolId)
        {
            // SingleOrDefault throws InvalidOperationException if two cached tools share a serial
            // number. On no match, a nonzero id gets a new unsaved AETool carrying only that
            // serial number, and 0 gives null.
            var result = _toolIds.Where(t => t.Value.SerialNumber == toolId).Select(t => t.Value).SingleOrDefault();
            if (result != null) return result;
            return toolId != 0 ? new AETool { SerialNumber = toolId } : null;
        }

        private void ToolIdReader(SQLiteDataReader rdr)
        {
            _allToolIdList = new List<int>();
            while (rdr.Read())
            {
                // Only the first column is read, and ids of zero or below are dropped.
                var toolId = rdr.GetInt32(0);
                if (toolId > 0)
                {
                    _allToolIdList.Add(toolId);
                }
            }
        }

        internal int BuildToolStoreFromRecords(ComboBox toolIdActionBox)
        {
            List<int> allTools;
            try
            {
                // Takes the union of tool ids used in the three record tables, which also removes
                // duplicates, and keeps only those not yet present as a serial number in Tools, in
                // ascending order.
                const string sql = "SELECT * FROM " +
                                   "(SELECT ToolId FROM Adjustment UNION " +
                                   "SELECT ToolId FROM ToolStatus UNION " +
                                   "SELECT ToolId FROM ToolOperation) AS Combined " +
                                   " WHERE Combined.ToolId NOT IN (SELECT SerialNumber FROM Tools WHERE Tools.SerialNumber == Combined.ToolId) " +
                                   "ORDER BY ToolId";
                using (var cmd = new SQLiteCommand(sql, SQLiteCommonConnection.Connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        ToolIdReader(rdr);
                    }
                }
                allTools = _allToolIdList;
                _allToolIdList = null;
            }
            catch (Exception)
            {
                throw;
            }
            // Each missing id is added silently as a nameless tool; the counter counts every id
            // passed to AddTool, whether or not its save succeeded.
            var counter = 0;
            foreach (var toolId in allTools)
            {
                var tool = new AETool { SerialNumber = toolId };
                AddTool(tool, null, true);
                counter++;
            }
            FillToolIdActionBox(toolIdActionBox);
            return counter;
        }

        internal int DeleteUnusedToolsFromStore(ComboBox toolIdActionBox)
        {
            List<int> adjToolIds;
            try
            {
                // Same union as in BuildToolStoreFromRecords but without the Tools filter, giving
                // every id currently referenced by a record.
                const string sql = "SELECT ToolId FROM Adjustment UNION " +
                                   "SELECT ToolId FROM ToolStatus UNION " +
                                   "SELECT ToolId FROM ToolOperation";
                using (var cmd = new SQLiteCommand(sql, SQLiteCommonConnection.Connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        ToolIdReader(rdr);
                    }
                }
                adjToolIds = _allToolIdList;
                _allToolIdList = null;
            }
            catch (Exception)
            {
                throw;
            }
            var toolList = GetToolList();
            var counter = 0;
            foreach (var tool in toolList)
            {
                // Tools whose serial number appears in no record are deleted silently; the counter
                // counts deletion attempts, including failed ones. List.Contains scans the whole
                // id list for each tool.
                if (adjToolIds.Contains(tool.SerialNumber)) continue;
                DeleteTool(tool, null, true);
                counter++;
            }
            FillToolIdActionBox(toolIdActionBox);
            return counter;
        }

        internal void DeleteTool(AETool tool, ComboBox toolIdActionBox, bool silent)
        {
            // The combo box, when one is given, is refilled only after a successful delete.
            if (tool.RemoveFromDatabase())
            {
                if (toolIdActionBox != null)
                {
                    FillToolIdActionBox(toolIdActionBox);
                }
                if (!silent)
                {
                    MessageBox.Show("Tool " + tool + " deleted.", Resources.MsgBoxTitle);
                }
            }
            else
            {
                if (!silent)
                {
                    MessageBox.Show("Error deleting tool " + tool + ".", Resources.MsgBoxTitle);
                }
            }
        }

        #endregion
        /// <summary>
        /// Static, so it is shared by every SettingsManager instance.
        /// </summary>
        private static readonly object _lockObject = new object();
    }
}
