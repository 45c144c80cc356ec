/*
 * Backs a DataGridView that pulls its cell values from this list of MergedData rows. GetCellValue
 * maps fixed column positions 0 to 22 onto the row at e.RowIndex. FormatCell colours each cell
 * from its row and sets tooltips on the status, offset and tool ID columns. It also turns the text
 * of progress cells on or off. FormatCell finds those columns by name from the grid on its first
 * call and caches their indices in fields, so it needs the named columns to exist. Both handlers
 * return at once while the list is empty.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace ActiveNet
{
    internal class MergedList : List<MergedData>
    {
        /// <summary>
        /// Cached grid column indices for FormatCell; -1 means not yet looked up, and
        /// SetupColumnIndices fills all sixteen together.
        /// </summary>
        private int _c1StatusCol = -1;
        private int _c2StatusCol = -1;
        private int _c3StatusCol = -1;
        private int _c4StatusCol = -1;
        private int _c5StatusCol = -1;
        private int _c6StatusCol = -1;
        private int _c7StatusCol = -1;
        private int _statusCol = -1;
        private int _c1OffsetCol = -1;
        private int _c2OffsetCol = -1;
        private int _c3OffsetCol = -1;
        private int _c4OffsetCol = -1;
        private int _c5OffsetCol = -1;
        private int _c6OffsetCol = -1;
        private int _c7OffsetCol = -1;
        private int _toolIdCol = -1;

        /// <summary>
        /// The bold font of MidnightBlue rows, made on the first such cell and used for all.
        /// </summary>
        private Font _boldFont;

        /// <summary>
        /// Starts in the non-tool-tab mode, which makes SetupToolId use the serial-number tooltip
        /// rather than the IP tooltip.
        /// </summary>
        public MergedList()
        {
            IsToolTab = false;
        }

        /// <summary>
        /// Handles the grid asking for a cell value: picks the MergedData member for the column and
        /// reads it from the row at e.RowIndex. Columns outside 0 to 22 leave e.Value untouched.
        /// </summary>
        internal void GetCellValue(object sender, DataGridViewCellValueEventArgs e)
        {
            // Without this guard, this[e.RowIndex] would throw while the grid still shows rows but
            // the list is empty.
            if (Count == 0)
                return;

            switch (e.ColumnIndex)
            {
                case 0: // time
                    // The stored timestamp is turned into local time and formatted with the
                    // current culture's default format.
                    e.Value = this[e.RowIndex].Timestamp.ToLocalTime().ToString();
                    break;
                case 1: // tool
                    // A null Tool leaves e.Value as the grid supplied it.
                    if (this[e.RowIndex].Tool != null)
                        e.Value = this[e.RowIndex].Tool;
                    break;
                case 2:     // Action column
                    e.Value = this[e.RowIndex].Action;
                    break;
                case 3:     // Status column
                    e.Value = this[e.RowIndex].Status;
                    break;
                case 4:     // Additional column
                    e.Value = this[e.RowIndex].Additional;
                    break;
                case 5:     // Tool Battery column
                    e.Value = this[e.RowIndex].Battery;
                    break;
                // The even columns 6 to 18 hold the status of seven units, numbered 0 to 6; for
                // example, column 10 gives (10 - 6) / 2 = unit 2.
                case 6:
                case 8:
                case 10:
                case 12:
                case 14:
                case 16:
                case 18:
                    e.Value = this[e.RowIndex].GetUnitStatus((UInt32)((e.ColumnIndex - 6) / 2));
                    break;
                // The odd columns 7 to 19 hold the offset of the same units; for example, column
                // 11 gives (11 - 7) / 2 = unit 2.
                case 7:
                case 9:
                case 11:
                case 13:
                case 15:
                case 17:
                case 19:
                    string status = this[e.RowIndex].GetUnitStatus((UInt32)((e.ColumnIndex - 7) / 2));
                    // An 's' status replaces the offset with its code, with '-' in place of 's';
                    // "s135" becomes "-135", the form SetCartridgeOffsetToolTip matches. The
                    // Length test keeps status[0] from failing on an empty string.
                    if (status.Length > 0 && status[0] == 's')
                    {
                        e.Value = "-" + status.Substring(1);
                    }
                    else
                    {
                        e.Value = this[e.RowIndex].GetUnitOffset((UInt32)((e.ColumnIndex - 7) / 2));
                    }
                    break;
                case 20:    // Source column
                    e.Value = this[e.RowIndex].Source;
                    break;
                case 21:    // DataHash column
                    e.Value = this[e.RowIndex].DataHashCode;
                    break;
                case 22:    // OriginalRow column
                    e.Value = this[e.RowIndex].OriginalRow;
                    break;
            }
        }

        /// <summary>
        /// Chooses which tooltip SetupToolId puts on the tool ID column.
        /// </summary>
        public bool IsToolTab { get; internal set; }

        /// <summary>
        /// Handles cell formatting, with the sender used as the grid. Column indices are cached
        /// first. The row colour, and bold for MidnightBlue rows, is applied next. Then the one
        /// tooltip that fits the cell's column is set.
        /// </summary>
        internal void FormatCell(object sender, DataGridViewCellFormattingEventArgs e)
        {
            DataGridView mergedGridView = sender as DataGridView;
            if (Count == 0)
            {
                return;
            }
            // Must come before the column comparisons below; until it runs, every cached index is
            // -1 and no real column matches.
            SetupColumnIndices(mergedGridView);

            e.CellStyle.ForeColor = this[e.RowIndex].ForeColour;
            // Selected cells keep the row's own text colour instead of the grid's selection
            // colour.
            e.CellStyle.SelectionForeColor = this[e.RowIndex].ForeColour;
            if (e.CellStyle.ForeColor == Color.MidnightBlue)
            {
                // One bold font, made from the first MidnightBlue cell's font, is shared by every
                // later MidnightBlue cell, even one whose own font differs.
                if (_boldFont == null)
                    _boldFont = new Font(e.CellStyle.Font, FontStyle.Bold);
                e.CellStyle.Font = _boldFont;
            }

            // set up tooltips
            if (e.ColumnIndex == _c1StatusCol || e.ColumnIndex == _c2StatusCol ||
                e.ColumnIndex == _c3StatusCol || e.ColumnIndex == _c4StatusCol ||
                e.ColumnIndex == _c5StatusCol || e.ColumnIndex == _c6StatusCol ||
                e.ColumnIndex == _c7StatusCol)
            {
                // SetCartridgeStatusToolTip calls e.Value.Equals, so null values are skipped here.
                if (e.Value != null)
                {
                    DataGridViewCell gridCell = mergedGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                    SetCartridgeStatusToolTip(e, gridCell);
                }
            }
            // SetToolStatusToolTip handles a null value itself, so no null check is needed here.
            if (e.ColumnIndex == _statusCol)
            {
                DataGridViewCell gridCell = mergedGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                SetToolStatusToolTip(e, gridCell);
            }
            if (e.ColumnIndex == _c1OffsetCol || e.ColumnIndex == _c2OffsetCol ||
                e.ColumnIndex == _c3OffsetCol || e.ColumnIndex == _c4OffsetCol ||
                e.ColumnIndex == _c5OffsetCol || e.ColumnIndex == _c6OffsetCol || e.ColumnIndex == _c7OffsetCol)
            {
                // Every offset column must hold DataGridViewProgressCell cells, or this cast
                // throws InvalidCastException.
                DataGridViewProgressCell cell = (DataGridViewProgressCell)mergedGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
                // Next, the cell's text is hidden when its value is -1, or when the row's Action
                // is longer than 4 characters and starts with "Get ". In all other cases it is
                // shown; && binds tighter than ||.
                SetCartridgeOffsetToolTip(e, cell);

                // if there is an error we don't want to display a different offset to the one in the cell tooltip
                if (cell.Value.Equals(-1) ||
                    this[e.RowIndex].Action.Length > 4 && this[e.RowIndex].Action.Substring(0, 4) == "Get ")
                    cell.ShowText = false;
                else
                    cell.ShowText = true;
            }

            if (e.ColumnIndex == _toolIdCol)
            {
                SetupToolId(e, mergedGridView);
            }
        }

        /// <summary>
        /// Sets the tool ID tooltip only when the cell holds an AETool and the row's QUAVIRA IP is
        /// not 127.0.0.1. The tool tab shows that IP. The other view shows the tool's serial
        /// number, and only if the tool has a user name and the ShowUserToolNames setting is on.
        /// When no case fits, the tooltip is left as it was.
        /// </summary>
        private void SetupToolId(DataGridViewCellFormattingEventArgs e, DataGridView mergedGridView)
        {
            DataGridViewCell gridCell = mergedGridView.Rows[e.RowIndex].Cells[e.ColumnIndex];
            // The as-cast yields null for any other value, which skips both branches below.
            TorviTra.AETool tool = gridCell.Value as TorviTra.AETool;
            if (IsToolTab)
            {
                if (tool != null && this[e.RowIndex].QUAVIRA.IP.ToString() != "127.0.0.1")
                {
                    gridCell.ToolTipText = this[e.RowIndex].QUAVIRA.IP.ToString();
                }
            }
            else
            {
                if (tool != null && this[e.RowIndex].QUAVIRA.IP.ToString() != "127.0.0.1")
                {
                    if (tool.UserName.Length != 0 && Properties.Settings.Default.ShowUserToolNames)
                        gridCell.ToolTipText = tool.SerialNumber.ToString();
                }
            }
        }

        /// <summary>
        /// Matches the "-130" to "-139" strings that GetCellValue builds from 's' statuses. Any
        /// other value, a numeric offset included, clears the tooltip, because a boxed number never
        /// equals a string.
        /// </summary>
        private static void SetCartridgeOffsetToolTip(DataGridViewCellFormattingEventArgs e, DataGridViewProgressCell cell)
        {
            if (e.Value.Equals("-130"))
            {
                cell.ToolTipText = "Cartridge position is above its calibrated range and cannot be used. Replace cartridge.";
            }
            else if (e.Value.Equals("-131"))
            {
                cell.ToolTipText = "Cartridge position is below its calibrated range and cannot be used. Replace cartridge.";
            }
            else if (e.Value.Equals("-132"))
            {
                cell.ToolTipText = "The requested compensation is below the available cartridge adjustment range.";
            }
            else if (e.Value.Equals("-133"))
            {
                cell.ToolTipText = "The requested compensation is greater than the available cartridge adjustment range.";
            }
            else if (e.Value.Equals("-134"))
            {
                cell.ToolTipText = "Ensure that this cartridge is correctly fitted to the tool.";
            }
            else if (e.Value.Equals("-135"))
            {
                cell.ToolTipText = "Cartridge may be damaged. Replace cartridge.";
            }
            else if (e.Value.Equals("-136"))
            {
                cell.ToolTipText = "Critical fault. Replace cartridge immediately.";
            }
            else if (e.Value.Equals("-137"))
            {
                cell.ToolTipText = "Only partial compensation completed due to low battery power.";
            }
            else if (e.Value.Equals("-138"))
            {
                cell.ToolTipText = "Only partial compensation completed due to high drive current.";
            }
            else if (e.Value.Equals("-139"))
            {
                cell.ToolTipText = "Bad electrical connection to cartridge. Repair before further use.";
            }
            else cell.ToolTipText = "";
        }

        /// <summary>
        /// Maps exact status strings to advice; a null status gets "Unknown status". Plain "Failed"
        /// gets advice only when the row's Action is "Replace cartridge", which is why this method
        /// reads the list and is not static. Anything unmatched clears the tooltip.
        /// </summary>
        private void SetToolStatusToolTip(DataGridViewCellFormattingEventArgs e, DataGridViewCell cell)
        {
            if (e.Value == null)
            {
                cell.ToolTipText = "Unknown status";
            }
            else if (e.Value.Equals("Check cartridge (s404)"))  // this is unusable tool - prompt to check cartridge
            {
                cell.ToolTipText = "Unusable tool. Investigate cartridge condition.";
            }
            else if (e.Value.Equals("Replace battery (s404)"))  // this is low battery - prompt to replace battery
            {
                cell.ToolTipText = "Tool has shut down. The tool batteries must be replaced.";
            }
            else if (e.Value.Equals("Comp incomplete (s404)"))  // this is comp incomplete - prompt to replace battery
            {
                cell.ToolTipText = "The tool batteries must be replaced before re-using the tool.";
            }
            else if (e.Value.Equals("Tool not found"))
            {
                cell.ToolTipText = "Check tool ID. Ensure tool is switched on and is within wireless range.";
            }
            else if (e.Value.Equals("Unconfirmed (s210)"))
            {
                cell.ToolTipText = "Ensure that the tool is within wireless range, then retry the toolcheck command.";
            }
            else if (e.Value.Equals("Unconfirmed (s211)"))
            {
                cell.ToolTipText = "Ensure that the tool is within wireless range, then retry the toolcheck command.";
            }
            else if (e.Value.Equals("Unconfirmed (s212)"))
            {
                cell.ToolTipText = "Ensure that the tool is within wireless range. Confirm tool shutdown visually.";
            }
            else if (e.Value.Equals("Unconfirmed (s213)"))
            {
                cell.ToolTipText = "Ensure that the tool is within wireless range. Confirm tool shutdown visually.";
            }
            else if (e.Value.Equals("Failed (s214)"))
            {
                cell.ToolTipText = "Ensure that the tool is within wireless range. Retry the calibration file upload.";
            }
            else if (e.Value.Equals("Failed (s215)"))
            {
                cell.ToolTipText = "Ensure that the tool is within wireless range. Retry the calibration file upload.";
            }
            else if (e.Value.Equals("Failed (s401)"))
            {
                cell.ToolTipText = "The tool is not within reliable wireless range.";
            }
            else if (e.Value.Equals("Unconfirmed (s402)"))
            {
                cell.ToolTipText = "Lost wireless connection, check tool status.";
            }
            else if (e.Value.Equals("Unknown version"))
            {
                cell.ToolTipText = "The tool software needs to be updated.";
            }
            else if (e.Value.Equals("No such cartridge"))
            {
                cell.ToolTipText = "An attempt was made to adjust more cartridges than there are on the tool.";
            }
            else if (e.Value.Equals("Wireless blocked (s223)"))
            {
                cell.ToolTipText = "Check tool status.";
            }
            else if (e.Value.Equals("Failed") && this[e.RowIndex].Action == "Replace cartridge")
            {
                cell.ToolTipText = "Retry uploading the calibration table before using the tool";
            }
            else cell.ToolTipText = "";
        }

        /// <summary>
        /// Matches the raw cartridge status codes "s130" to "s139" shown in the even unit columns;
        /// any other value clears the tooltip.
        /// </summary>
        private static void SetCartridgeStatusToolTip(DataGridViewCellFormattingEventArgs e, DataGridViewCell cell)
        {
            if (e.Value.Equals("s130"))
            {
                cell.ToolTipText = "Cartridge position is above its calibrated range and cannot be used. Replace cartridge.";
            }
            else if (e.Value.Equals("s131"))
            {
                cell.ToolTipText = "Cartridge position is below its calibrated range and cannot be used. Replace cartridge.";
            }
            else if (e.Value.Equals("s132"))
            {
                cell.ToolTipText = "The requested compensation is below the available cartridge adjustment range.";
            }
            else if (e.Value.Equals("s133"))
            {
                cell.ToolTipText = "The requested compensation is greater than the available cartridge adjustment range.";
            }
            else if (e.Value.Equals("s134"))
            {
                cell.ToolTipText = "Ensure that this cartridge is correctly fitted to the tool.";
            }
            else if (e.Value.Equals("s135"))
            {
                cell.ToolTipText = "Cartridge may be damaged. Replace cartridge.";
            }
            else if (e.Value.Equals("s136"))
            {
                cell.ToolTipText = "Cartridge may be damaged. Replace cartridge.";
            }
            else if (e.Value.Equals("s137"))
            {
                cell.ToolTipText = "Only partial compensation completed due to low battery power.";
            }
            else if (e.Value.Equals("s138"))
            {
                cell.ToolTipText = "Only partial compensation completed due to high drive current.";
            }
            else if (e.Value.Equals("s139"))
            {
                cell.ToolTipText = "Bad electrical connection to cartridge. Repair before further use.";
            }
            else cell.ToolTipText = "";
        }

        /// <summary>
        /// Reads the grid's column positions by name. Each named column must exist, since
        /// Columns[name] yields null for an unknown name and .Index would then throw. The indices
        /// are not refreshed later, so columns added or removed afterwards are not picked up.
        /// </summary>
        private void SetupColumnIndices(DataGridView mergedGridView)
        {
            // Testing one field is enough, because all sixteen are set in the same pass.
            if (_c1StatusCol == -1)     // assume this works once only
            {
                _c1StatusCol = mergedGridView.Columns["C1Status"].Index;
                _c2StatusCol = mergedGridView.Columns["C2Status"].Index;
                _c3StatusCol = mergedGridView.Columns["C3Status"].Index;
                _c4StatusCol = mergedGridView.Columns["C4Status"].Index;
                _c5StatusCol = mergedGridView.Columns["C5Status"].Index;
                _c6StatusCol = mergedGridView.Columns["C6Status"].Index;
                _c7StatusCol = mergedGridView.Columns["C7Status"].Index;
                _statusCol = mergedGridView.Columns["Status"].Index;
                _c1OffsetCol = mergedGridView.Columns["C1Range"].Index;
                _c2OffsetCol = mergedGridView.Columns["C2Range"].Index;
                _c3OffsetCol = mergedGridView.Columns["C3Range"].Index;
                _c4OffsetCol = mergedGridView.Columns["C4Range"].Index;
                _c5OffsetCol = mergedGridView.Columns["C5Range"].Index;
                _c6OffsetCol = mergedGridView.Columns["C6Range"].Index;
                _c7OffsetCol = mergedGridView.Columns["C7Range"].Index;
                _toolIdCol = mergedGridView.Columns["ToolID"].Index;
            }
        }
    }
}
