/*
 * Builds a tab page whose grid draws its rows on demand from HiddenData.MergedList. The interface
 * constructor binds the page to one AEInterface and leaves filling the list to RefreshPage. The
 * tool constructor copies a ready merged list and sets the row count itself. Both constructors
 * wire the same CellValueNeeded and CellFormatting handlers, which skip all work while
 * _rebuildingData is set. RefreshPage raises that flag, reloads the data lists, rebuilds the
 * merged list and the main form's tool filter, then clears the flag, so the handlers never read
 * the list mid-rebuild.
 */
namespace ActiveNet
{
    using TorviTra;
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO.Compression;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Windows.Forms;

    /// <summary>
    /// Tab page showing one interface's merged data, or one tool's history across interfaces.
    /// IsToolTabPage fixes which kind at construction; QUAVIRA is set only on interface tabs.
    /// </summary>
    internal class InterfaceTabPage : TabPage
    {
        /// <summary>
        /// While true, both grid handlers return without reading the merged list; only RefreshPage
        /// sets and clears it.
        /// </summary>
        private bool _rebuildingData = false;
        /// <summary>
        /// Each handler holds this lock for its whole cell read, so RefreshPage waits for a read in
        /// progress before raising the flag.
        /// </summary>
        private readonly object _rebuildingDataLock = new object();

        internal InterfaceTabPage(AEInterface quavira)
        {
            // HiddenData is handed the same SettingsManager this page exposes before any data is
            // loaded.
            HiddenData = new HiddenData();
            SettingsManager = new SettingsManager();
            HiddenData.SettingsManager = SettingsManager;

            QUAVIRA = quavira;
            if (quavira.Description.Length > 0)
            {
                Text = quavira.Description;
            }
            else
            {
                // With no description, the serial is zero-padded to five digits, e.g. serial 42
                // gives "QUAVIRA00042".
                Text = String.Format("QUAVIRA{0:D5}", quavira.SerialNumber);
            }
            UpdateToolTip();

            // Cell contents come only from these two handlers, which forward to the merged list.
            MergedDataControl = new MergedDataControl(quavira);
            MergedDataControl.GridView.CellFormatting += MergedDataControl_CellFormatting;
            MergedDataControl.GridView.CellValueNeeded += MergedDataControl_CellValueNeeded;

            // Column visibility follows the saved cartridge-column count; see SetVisibleColumns.
            SetVisibleColumns(Properties.Settings.Default.CartridgeColumns);

            Controls.Add(MergedDataControl);
            MergedDataControl.Dock = DockStyle.Fill;
            ImageIndex = 5;
            DoubleBuffered = true;

            // Set last here; the UpdateToolTip call above only needs it false, which is its
            // default.
            IsToolTabPage = false;
        }

        /// <summary>
        /// Tool-history tab. Rows come from the supplied merged list rather than from an interface,
        /// so QUAVIRA stays null here.
        /// </summary>
        public InterfaceTabPage(AETool tool, List<MergedData> merged)
        {
            // Must be set before UpdateToolTip below, which checks it so that it never reads the
            // null QUAVIRA.
            IsToolTabPage = true;
            Tool = tool;
            Merged = merged;

            HiddenData = new HiddenData();
            SettingsManager = new SettingsManager();
            HiddenData.SettingsManager = SettingsManager;
            // The list is flagged as a tool tab before it is filled.
            HiddenData.MergedList.IsToolTab = true;

            // The supplied items are copied into the page's own list, so later changes to the
            // caller's list do not change the rows shown, though Merged still refers to that list.
            HiddenData.MergedList.Clear();
            HiddenData.MergedList.AddRange(merged);

            if (tool.UserName.Length > 0)
            {
                // The serial is zero-padded to four digits, e.g. user name U and serial 7 give "U
                // - Tool ID 0007", or "Tool ID 0007" with no user name.
                Text = String.Format("{0} - Tool ID {1:D4}", tool.UserName, tool.SerialNumber);
            }
            else
            {
                Text = String.Format("Tool ID {0:D4}", tool.SerialNumber);
            }
            UpdateToolTip();

            MergedDataControl = new MergedDataControl(null) { IsToolHistory = true };
            MergedDataControl.GridView.CellFormatting += MergedDataControl_CellFormatting;
            MergedDataControl.GridView.CellValueNeeded += MergedDataControl_CellValueNeeded;

            SetVisibleColumns(Properties.Settings.Default.CartridgeColumns);

            // Rows on this tab come from several interfaces, so column 1 is relabelled "QUAVIRA".
            MergedDataControl.GridView.Columns[1].HeaderText = @"QUAVIRA";
            Controls.Add(MergedDataControl);
            MergedDataControl.Dock = DockStyle.Fill;
            ImageIndex = 5;
            // The row count comes straight from the supplied list, so the grid asks
            // CellValueNeeded for exactly merged.Count rows.
            MergedDataControl.GridView.RowCount = merged.Count;
            DoubleBuffered = true;
        }

        internal void UpdateToolTip()
        {
            // Tool tabs are skipped because they have no QUAVIRA. When the tab text is the
            // description, the tooltip adds the serial, e.g. "QUAVIRA00042 : " followed by the IP.
            if (!IsToolTabPage && QUAVIRA.SerialNumber != (int)ConstantSerialNumbers.VirtualQUAVIRA)
            {
                // Reached only for interface tabs whose serial is not the virtual-QUAVIRA
                // constant. With no description the tab text already shows the serial, so the IP
                // alone is used.
                ToolTipText = QUAVIRA.IP.ToString();
                if (QUAVIRA.Description.Length > 0)
                {
                    ToolTipText = String.Format("QUAVIRA{0:D5} : ", QUAVIRA.SerialNumber) + ToolTipText;
                }
            }
        }

        internal bool IsToolTabPage { get; private set; } = false;
        internal MergedDataControl MergedDataControl { get; private set; }
        public AEInterface QUAVIRA { get; private set; }
        internal HiddenData HiddenData { get; private set; }
        internal SettingsManager SettingsManager { get; private set; }
        internal AETool Tool { get; private set; }
        internal List<MergedData> Merged { get; private set; }

        private void MergedDataControl_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            lock (_rebuildingDataLock)
            {
                if (!_rebuildingData)
                {
                    HiddenData.MergedList.GetCellValue(sender, e);
                }
            }
        }

        private void MergedDataControl_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            lock (_rebuildingDataLock)
            {
                if (!_rebuildingData)
                {
                    HiddenData.MergedList.FormatCell(sender, e);
                }
            }
        }

        /// <summary>
        /// Columns C2Range to C7Range show once the count reaches their number, e.g. 4 shows C2 to
        /// C4 and hides C5 to C7; a count of 1 or less hides all six.
        /// </summary>
        internal void SetVisibleColumns(int cartridgeColumns)
        {
            MergedDataControl.GridView.Columns["C2Range"].Visible = cartridgeColumns >= 2;
            MergedDataControl.GridView.Columns["C3Range"].Visible = cartridgeColumns >= 3;
            MergedDataControl.GridView.Columns["C4Range"].Visible = cartridgeColumns >= 4;
            MergedDataControl.GridView.Columns["C5Range"].Visible = cartridgeColumns >= 5;
            MergedDataControl.GridView.Columns["C6Range"].Visible = cartridgeColumns >= 6;
            MergedDataControl.GridView.Columns["C7Range"].Visible = cartridgeColumns >= 7;
        }

        /// <summary>
        /// Reapplies the constructor's naming rule after the interface's description or serial
        /// changes, then refreshes the tooltip.
        /// </summary>
        internal void UpdateQUAVIRA()
        {
            if (QUAVIRA.Description != "")
            {
                Text = QUAVIRA.Description;
            }
            else
            {
                Text = String.Format("QUAVIRA{0:D5}", QUAVIRA.SerialNumber);
            }
            UpdateToolTip();
        }

        /// <summary>
        /// updateDisplayToolListComboBox rebuilds the main form's tool filter; changingTabPage
        /// drops the current filter selection instead of keeping it.
        /// </summary>
        internal void RefreshPage(bool updateDisplayToolListComboBox, bool changingTabPage)
        {
            lock (_rebuildingDataLock)
            {
                _rebuildingData = true;
            }

            HiddenData.FillDataLists(QUAVIRA);

            var mainForm = ExtensionMethods.GetParentWithType(this, typeof(MainForm)) as MainForm;
            mainForm.UpdateRecordCounts();

            AETool selectedToolBeforeRefresh = null;

            // On a plain refresh the main form's selected tool is remembered, so it can be
            // restored and used as the final filter. When changing tab it stays null, so the final
            // list is unfiltered.
            if (!changingTabPage)
            {
                selectedToolBeforeRefresh = mainForm.SelectedDisplayTool;
            }

            if (updateDisplayToolListComboBox)
            {
                // An unfiltered build feeds CollateToolIDs, so the filter box lists every tool on
                // this page rather than only the selected one.
                HiddenData.BuildMergedList(null, MergedDataControl.GridView, QUAVIRA);
                var toolIdFilterBox = mainForm.ToolIdFilterBox;
                UIAssistant.CollateToolIDs(HiddenData.MergedList, toolIdFilterBox, !changingTabPage);
                if (!changingTabPage)
                {
                    // The remembered tool is put back; with none, index 0 is selected.
                    if (selectedToolBeforeRefresh != null)
                    {
                        mainForm.SelectedDisplayTool = selectedToolBeforeRefresh;
                    }
                    else
                    {
                        mainForm.ToolIdFilterBox.SelectedIndex = 0;
                    }
                }
            }

            // The final build applies the remembered tool, or no filter when it is null.
            HiddenData.BuildMergedList(selectedToolBeforeRefresh, MergedDataControl.GridView, QUAVIRA);
            lock (_rebuildingDataLock)
            {
                // Only from here may the handlers read the rebuilt list again.
                _rebuildingData = false;
            }
        }
    }
}
