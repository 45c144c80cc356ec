/*
 * Holds an interface's record packets in four dictionaries keyed by DataHashCode, turns those for
 * one tool, or for every tool, into one time-sorted MergedList for a grid, and exports, deletes
 * and trims the matching SQLite rows. FillDataLists or the UpdateData overloads load the
 * dictionaries first. BuildMergedList then appends adjustment, tool check and tool operation rows
 * through a shared running index and sorts them. A tool status linked to an adjustment is looked
 * up through that adjustment rather than shown on its own, and the delete methods remove such a
 * pair together. Database work goes through the shared SQLiteCommonConnection.Connection and
 * leaves the dictionaries as they were.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TorviTra;

using Constants = TorviTra.Constants;

namespace ActiveNet
{
  internal class HiddenData // Hidden functionality from Interface Demo exposed
  {
    /// <summary>
    /// Column order of the merged view. The CSV export follows it up to Source, but leads with the
    /// interface serial number and leaves out DataHashCode and OriginalRow.
    /// </summary>
    internal enum MergedColumns
    {
      Timestamp, ToolID, Action, Status, Additional, Battery, 
      Status1, Range1, Status2, Range2, Status3, Range3,
      Status4, Range4, Status5, Range5, Status6, Range6, Status7, Range7,
      Source, DataHashCode, OriginalRow
    };

    private MergedList _mergedList;
    /// <summary>
    /// The order in which the delete methods probe the database. DeleteRecord stops at the first
    /// table where exactly one row goes, so earlier names are tried first. TrimRecords clears all
    /// four, LogEvent included.
    /// </summary>
    private readonly string[] _tables = new string[] { "Adjustment", "ToolStatus", "ToolOperation", "LogEvent" };

    /// <summary>
    /// One dictionary per record type, each keyed by the packet's DataHashCode as the UpdateData
    /// overloads show, so a repeated hash code overwrites rather than adds.
    /// </summary>
    private readonly AdjustmentDict _adjustmentDict = new AdjustmentDict();
    private readonly ToolStatusDict _toolStatusDict = new ToolStatusDict();
    private readonly ToolOpDict _toolOpDict = new ToolOpDict();
    private readonly LogEventDict _logEventDict = new LogEventDict();

    public HiddenData()
    {
      _mergedList = new MergedList();
    }

    #region Propety accesors

    public MergedList MergedList
    { 
      get { return _mergedList; }
      private set { _mergedList = value; }
    }

    /// <summary>
    /// Must be set before BuildMergedList, which calls RefreshToolList and ToolFromId on it; if it
    /// is null, the exception is caught there and the merged list stays empty.
    /// </summary>
    public SettingsManager SettingsManager { get; internal set; }

    #endregion Propety accesors

    #region Public and Internal methods

    /// <summary>
    /// Loads three of the four dictionaries from the interface; the log event dictionary is filled
    /// only through UpdateData.
    /// </summary>
    internal void FillDataLists(AEInterface aeInterface)
    {
      // The Event Log data is stored in the _logEventDict member but not utilised.
      _adjustmentDict.FillDictionary(aeInterface);
      _toolStatusDict.FillDictionary(aeInterface);
      _toolOpDict.FillDictionary(aeInterface);
    }

    /// <summary>
    /// Rebuilds _mergedList for one tool, or for every tool when tool is null, then resizes the
    /// grid to it while keeping its scroll position and selected row where they still fit.
    /// </summary>
    internal void BuildMergedList(AETool tool, DataGridView mergedGridView, AEInterface quavira)
    {
      // Get the relevant tool data.
      _adjustmentDict.MatchingRowsToMerge(tool);
      _toolStatusDict.MatchingRowsToMerge(tool);
      _toolOpDict.MatchingRowsToMerge(tool);
      _logEventDict.MatchingRowsToMerge(tool);

      // Creeate a product of the fetched tables sorted by timestamp.
      _mergedList.Clear();
      // Shared running index: each merge takes newRow = i++ just before adding, so newRow matches
      // the new row's list index only because the list was just cleared and every merge appends to
      // it.
      int i = 0;

      try
      {
        // Any exception from here on ends the merging silently. Rows added before the throw stay
        // in the list and are still sorted and shown; a throw inside MergeToolStatus, for example,
        // leaves only the adjustment rows and the tool checks added so far.
        SettingsManager.RefreshToolList();
        // Calling adjustments, tool checks and tool operations in this order only fixes each row's
        // position before sorting; Sort below sets the display order.
        MergeAdjustments(ref i, tool, _mergedList, null);
        MergeToolStatus(ref i, tool, _mergedList, null);
        MergeToolOps(ref i, tool, _mergedList, null);
      }
      catch (Exception)
      {

      }

      // Add the QUAVIRA reference for future operations.
      foreach (MergedData row in _mergedList)
        row.QUAVIRA = quavira;

      _mergedList.Sort();

      if (mergedGridView != null)
      {
        // Set the actual row count.
        int scrollRow, scrollCol, selected = -1;
        scrollRow = mergedGridView.FirstDisplayedScrollingRowIndex;
        scrollCol = mergedGridView.FirstDisplayedScrollingColumnIndex;
        if (mergedGridView.SelectedRows.Count > 0)
          selected = mergedGridView.SelectedRows[0].Index;
        // The grid is only given a row count here and no cell values are written. Clearing first
        // drops the rows left from the previous list.
        mergedGridView.Rows.Clear();
        mergedGridView.RowCount = _mergedList.Count;
        // The old scroll and selection indexes are reapplied only when they are still inside the
        // new row count. For example, if the list shrank from 50 rows to 10 and row 30 was at the
        // top, the grid keeps its default position.
        if (scrollRow >= 0 && scrollRow < mergedGridView.Rows.Count)
          mergedGridView.FirstDisplayedScrollingRowIndex = scrollRow;
        if (scrollCol >= 0 && scrollCol < mergedGridView.Columns.Count)
          mergedGridView.FirstDisplayedScrollingColumnIndex = scrollCol;
        if (mergedGridView.Rows.Count > 0 && selected != -1 && mergedGridView.Rows.Count > selected)
        {
          mergedGridView.ClearSelection();
          mergedGridView.Rows[selected].Selected = true;
        }
      }
    }

    /// <summary>
    /// Appends one row per tool operation whose ToolId equals the tool's serial number, or per
    /// every operation when tool is null. Battery and the unit columns are not set.
    /// </summary>
    private void MergeToolOps(ref int i, AETool tool, MergedList mergedList, List<AETool> toolList)
    {
      int newRow;
      int origRow = 0;
    
      string thisStatus;
      foreach (PacketToolOp toolOp in _toolOpDict.Values)
        if (tool == null || tool.SerialNumber == toolOp.ToolId)
        {
          // newRow is the index of the row added on the next line, so the two steps must stay
          // together and in this order.
          newRow = i++;
          mergedList.Add(new MergedData());
          // Packet timestamps are DateTime ticks read as UTC; ExportCSV converts them to local
          // time.
          mergedList[newRow].Timestamp = new DateTime(toolOp.Timestamp, DateTimeKind.Utc);
          // With no tool filter, each row's tool is looked up from the packet's id through
          // SettingsManager.
          mergedList[newRow].Tool = tool == null ? SettingsManager.ToolFromId(toolOp.ToolId) : tool;
          string action = ToolOpDict.InstructionString(toolOp.Instruction);
          mergedList[newRow].Action = action;
          // The generic status text is replaced only for the two success statuses of Configure and
          // KeyPress, each picking the client or server op code; every other instruction keeps the
          // generic text.
          thisStatus = UIAssistant.StatusString((int)toolOp.Status);
          if (toolOp.Instruction == PacketToolOp.Instructions.Configure)
          {
            if (toolOp.Status == PacketHeader.PacketStatus.Success_Client)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.CFT_SUCCESS);
            else if (toolOp.Status == PacketHeader.PacketStatus.Success_Server)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.CMD_CFT_SUCCESS);
          }
          else if (toolOp.Instruction == PacketToolOp.Instructions.KeyPress)
          {
            if (toolOp.Status == PacketHeader.PacketStatus.Success_Client)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.KEYPRESS_SUCCESS);
            else if (toolOp.Status == PacketHeader.PacketStatus.Success_Server)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.CMD_KEYPRESS_SUCCESS);
          }
          mergedList[newRow].Status = thisStatus;

          mergedList[newRow].Additional = ToolOpDict.AdditionalString(toolOp.Additional, toolOp.Instruction);
          // DataHashCode ties the row back to its record, and it is the key DeleteRecord and
          // DeleteRecords use.
          mergedList[newRow].DataHashCode = toolOp.DataHashCode;
          // OriginalRow counts only this source's rows, in dictionary enumeration order, and
          // restarts at 0 in each merge method.
          mergedList[newRow].OriginalRow = origRow++;
          mergedList[newRow].Source = UIAssistant.SourceString((int)toolOp.Source);
          // Status text that begins with "Unco" is drawn brown whatever the packet status. The
          // Length test keeps Substring from running on texts of four characters or fewer.
          if (mergedList[newRow].Status.Length > 4 && mergedList[newRow].Status.Substring(0, 4) == "Unco")
            mergedList[newRow].ForeColour = Color.SaddleBrown;
          else
            mergedList[newRow].ForeColour = UIAssistant.ForeColour((int) toolOp.Status);
        }
    }

    /// <summary>
    /// Appends one "Tool check" row per tool status whose AdjustmentHashCode is 0. Statuses linked
    /// to an adjustment are skipped here because MergeAdjustments reaches them through that
    /// adjustment.
    /// </summary>
    private void MergeToolStatus(ref int i, AETool tool, MergedList mergedList, List<AETool> toolList)
    {
      int newRow;
      byte chargeRaw;
      int origRow = 0;
      
      string thisStatus;
      foreach (PacketToolStatus toolStatus in _toolStatusDict.Values)
        if (toolStatus.AdjustmentHashCode == 0)
          if( tool == null || tool.SerialNumber == toolStatus.ToolId)
          {
            newRow = i++;
            mergedList.Add(new MergedData());
// ReSharper disable SpecifyACultureInStringConversionExplicitly
            DateTime timeocurred = new DateTime(toolStatus.Timestamp, DateTimeKind.Utc);

            mergedList[newRow].Timestamp = timeocurred;

            mergedList[newRow].Tool = tool == null ? SettingsManager.ToolFromId(toolStatus.ToolId) : tool;
            mergedList[newRow].Action = "Tool check";
            thisStatus = UIAssistant.StatusString((int)toolStatus.Status);
            // The two success statuses take priority. For any other status, a BarStatus of 200 or
            // more is cast to an op code and its text replaces the generic one.
            if (toolStatus.Status == PacketHeader.PacketStatus.Success_Client)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.TOOL_SUCCESS);
            else if (toolStatus.Status == PacketHeader.PacketStatus.Success_Server)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.CMD_TOOL_SUCCESS);
            else if (toolStatus.BarStatus >= 200)
              thisStatus = UIAssistant.OpCodeString((Constants.OpCode)toolStatus.BarStatus);
            mergedList[newRow].Status = thisStatus;
   
            chargeRaw = toolStatus.BatteryLevel;
            // Cubic scale of the raw level, given as a percent: 50 gives 100 × 0.5 × 0.5 × 0.5 =
            // 12.5, truncated to 12; 80 gives 51; 100 gives 100.
            mergedList[newRow].Battery = (int) (100d * (chargeRaw/100d * (chargeRaw/100d)) * (chargeRaw/100d));
            // -1 marks a missing battery value, and ExportCSV writes it as an empty cell. The
            // computed value is kept only when the status text is "Completed" or BarStatus cast to
            // byte is 200.
            if (thisStatus != "Completed" && (byte) toolStatus.BarStatus != 200)
              mergedList[newRow].Battery = -1;
            mergedList[newRow].Additional = "";
            mergedList[newRow].DataHashCode = toolStatus.DataHashCode;
            mergedList[newRow].OriginalRow = origRow++;
            mergedList[newRow].Source = UIAssistant.SourceString((int)toolStatus.Source);
            MergeUnitData(newRow, toolStatus, mergedList);

            if (mergedList[newRow].Status.Length > 4 && mergedList[newRow].Status.Substring(0, 4) == "Unco")
              mergedList[newRow].ForeColour = Color.SaddleBrown;
            else
            {
              // Colour follows a BarStatus of 200 or more even when a success status chose the
              // text above; otherwise it follows the packet status.
              if (toolStatus.BarStatus >= 200)
                mergedList[newRow].ForeColour =
                  UIAssistant.ForeColour(toolStatus.BarStatus);
              else
                mergedList[newRow].ForeColour =
                  UIAssistant.ForeColour((int) toolStatus.Status);
            }
// ReSharper restore SpecifyACultureInStringConversionExplicitly
          }
    }

    /// <summary>
    /// Appends one "Compensation" row per adjustment for the tool. New rows go into the _mergedList
    /// field but are written through the mergedList parameter, so both must be the same list, as
    /// they are in BuildMergedList.
    /// </summary>
    private void MergeAdjustments(ref int i, AETool tool, MergedList mergedList, List<AETool> toolList)
    {
      int newRow;
      short[] adj = new short[8];

      byte chargeRaw;
      PacketToolStatus toolStatus;
      int origRow = 0;

      string thisStatus;
      foreach (PacketAdjustment adjustment in _adjustmentDict.Values)
        try
        {
        if (tool == null || tool.SerialNumber == adjustment.ToolId)
        {
          newRow = i++;
          _mergedList.Add(new MergedData());
// ReSharper disable SpecifyACultureInStringConversionExplicitly
          DateTime timeocurred = new DateTime(adjustment.Timestamp, DateTimeKind.Utc);

          mergedList[newRow].Timestamp = timeocurred;

          mergedList[newRow].Tool = tool == null ? SettingsManager.ToolFromId(adjustment.ToolId) : tool;
          mergedList[newRow].Action = "Compensation";
          thisStatus = UIAssistant.StatusString((int)adjustment.Status);
          if (adjustment.Status == PacketHeader.PacketStatus.Success_Client)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.COMP_SUCCESS);
          else if (adjustment.Status == PacketHeader.PacketStatus.Success_Server)
              thisStatus = UIAssistant.OpCodeString(Constants.OpCode.CMD_COMP_SUCCESS);
          mergedList[newRow].Status = thisStatus;
          // Only the first seven slots of adj are filled and shown. adj is reused across
          // iterations, and each pass overwrites all seven.
          adj[0] = adjustment.Adjustment0;
          adj[1] = adjustment.Adjustment1;
          adj[2] = adjustment.Adjustment2;

          adj[3] = adjustment.Adjustment3;
          adj[4] = adjustment.Adjustment4;
          adj[5] = adjustment.Adjustment5;
          adj[6] = adjustment.Adjustment6;

          // Find the matching tool status.
          toolStatus = _toolStatusDict.FromAdjustmentHashCode(adjustment.DataHashCode);
          // Without a linked status, the seven adjustments go into Additional as comma-separated
          // numbers, such as "3,-2,0,0,1,0,0"; Battery and the unit columns are not set.
          if (toolStatus == null)
            mergedList[newRow].Additional = string.Format("{0},{1},{2},{3},{4},{5},{6}", adj[0], adj[1], adj[2], adj[3], adj[4], adj[5], adj[6]);
          else if (adjustment.Status == PacketHeader.PacketStatus.Fail_CompensationFailed
            || adjustment.Status == PacketHeader.PacketStatus.Fail_ZeroComp_TooBig)
          {
            chargeRaw = toolStatus.BatteryLevel;
            mergedList[newRow].Additional = string.Format("{0},{1},{2},{3},{4},{5},{6}", adj[0], adj[1], adj[2],
                                                           adj[3], adj[4], adj[5], adj[6]);
            mergedList[newRow].Battery = (int) (100d * (chargeRaw/100d * (chargeRaw/100d)) * (chargeRaw/100d));
            // A BarStatus of 200 or more replaces the failure text with the text of that op code.
            if (toolStatus.BarStatus >= 200)
              mergedList[newRow].Status = UIAssistant.OpCodeString((Constants.OpCode)toolStatus.BarStatus);
            MergeUnitData(newRow, toolStatus, mergedList);
          }

          mergedList[newRow].DataHashCode = adjustment.DataHashCode;
          mergedList[newRow].OriginalRow = origRow++;
          mergedList[newRow].Source = UIAssistant.SourceString((int)adjustment.Source);

          if (mergedList[newRow].Status.Length > 4 && mergedList[newRow].Status.Substring(0, 4) == "Unco")
            mergedList[newRow].ForeColour = Color.SaddleBrown;
          else
          {
            // toolStatus is still set from the lookup even when the failure branch did not run.
            // The colour can then follow a linked BarStatus of 200 or more while the text stays
            // the adjustment's own.
            if (toolStatus != null && toolStatus.BarStatus >= 200)
              mergedList[newRow].ForeColour = UIAssistant.ForeColour(toolStatus.BarStatus);
            else
              mergedList[newRow].ForeColour = UIAssistant.ForeColour((int)adjustment.Status);
          }
// ReSharper restore SpecifyACultureInStringConversionExplicitly
          }
        }
        catch (Exception)
        {
          // Rethrows to BuildMergedList, where the exception is caught and the rows already added
          // remain.
          throw;
        }
    }

    // Status and offset of all 7 units
    private void MergeUnitData(int newRow, PacketToolStatus toolStatus, MergedList mergedList)
    {
      // Units 0 to 6 repeat the same steps. The status code becomes text, and the range is copied
      // only for units reported as 128 or 129 ("OK"). Status 128 keeps the packet's offset, while
      // 5 ("s5"), 0 or -1 gets -1.
      short unitStatus;
      string unitStatusText;

      unitStatus = toolStatus.GetUnitStatus(0);
      unitStatusText = UnitStatusString(unitStatus);
      mergedList[newRow].SetUnitStatus(0, unitStatusText);
      // When the status is -1 or 0, the text is empty, and the left side of the || short-circuits,
      // so unitStatusText[0] is never read on an empty string. Unit statuses other than OK, -1
      // and 0 come back as "s" plus the number, and those units get no range either.
      if (unitStatus <= 0 || unitStatus > 0 && unitStatusText[0] == 's')
        mergedList[newRow].SetUnitOffset(0, -1);
      else
        mergedList[newRow].SetUnitOffset(0, toolStatus.GetUnitOffset(0));

      // Same pattern as unit 0. GetUnitStatus, SetUnitStatus, GetUnitOffset and SetUnitOffset must
      // all receive the same index within each block.
      unitStatus = toolStatus.GetUnitStatus(1);
      unitStatusText = UnitStatusString(unitStatus);
      mergedList[newRow].SetUnitStatus(1, unitStatusText);
      if (unitStatus <= 0 || unitStatus > 0 && unitStatusText[0] == 's')
        mergedList[newRow].SetUnitOffset(1, -1);
      else
        mergedList[newRow].SetUnitOffset(1, toolStatus.GetUnitOffset(1));

      unitStatus = toolStatus.GetUnitStatus(2);
      unitStatusText = UnitStatusString(unitStatus);
      mergedList[newRow].SetUnitStatus(2, unitStatusText);
      if (unitStatus <= 0 || unitStatus > 0 && unitStatusText[0] == 's')
        mergedList[newRow].SetUnitOffset(2, -1);
      else
        mergedList[newRow].SetUnitOffset(2, toolStatus.GetUnitOffset(2));

      unitStatus = toolStatus.GetUnitStatus(3);
      unitStatusText = UnitStatusString(unitStatus);
      mergedList[newRow].SetUnitStatus(3, unitStatusText);
      if (unitStatus <= 0 || unitStatus > 0 && unitStatusText[0] == 's')
        mergedList[newRow].SetUnitOffset(3, -1);
      else
        mergedList[newRow].SetUnitOffset(3, toolStatus.GetUnitOffset(3));

      unitStatus = toolStatus.GetUnitStatus(4);
      unitStatusText = UnitStatusString(unitStatus);
      mergedList[newRow].SetUnitStatus(4, unitStatusText);
      if (unitStatus <= 0 || unitStatus > 0 && unitStatusText[0] == 's')
        mergedList[newRow].SetUnitOffset(4, -1);
      else
        mergedList[newRow].SetUnitOffset(4, toolStatus.GetUnitOffset(4));

      unitStatus = toolStatus.GetUnitStatus(5);
      unitStatusText = UnitStatusString(unitStatus);
      mergedList[newRow].SetUnitStatus(5, unitStatusText);
      if (unitStatus <= 0 || unitStatus > 0 && unitStatusText[0] == 's')
        mergedList[newRow].SetUnitOffset(5, -1);
      else
        mergedList[newRow].SetUnitOffset(5, toolStatus.GetUnitOffset(5));

      // Unit 6 is the last one; MergedColumns and the CSV export both carry seven status and range
      // pairs.
      unitStatus = toolStatus.GetUnitStatus(6);
      unitStatusText = UnitStatusString(unitStatus);
      mergedList[newRow].SetUnitStatus(6, unitStatusText);
      if (unitStatus <= 0 || unitStatus > 0 && unitStatusText[0] == 's')
        mergedList[newRow].SetUnitOffset(6, -1);
      else
        mergedList[newRow].SetUnitOffset(6, toolStatus.GetUnitOffset(6));
    }

    /// <summary>
    /// Maps a unit status code to display text. -1 and 0 give empty text, 128 and 129 both give
    /// "OK", and any other value gives "s" followed by the number, so 130 becomes "s130" and -5
    /// becomes "s-5". MergeUnitData relies on both the empty text and the leading "s".
    /// </summary>
    private static string UnitStatusString(short status)
    {
// ReSharper disable SpecifyACultureInStringConversionExplicitly
      if (status == -1)
        return string.Empty;
      if (status == 0)
        return string.Empty;
      if (status == 128)
        return "OK";
      if (status == 129)
        return "OK";

      return string.Format("s{0}", status);
    }

    /// <summary>
    /// Writes the merged lists of every interface in data to one CSV file the user picks;
    /// cancelling the dialog writes nothing. Each row starts with the interface serial number,
    /// followed by the row's columns in MergedColumns order up to Source.
    /// </summary>
    internal void ExportCSV(List<System.Tuple<AEInterface, HiddenData>> data)
    {
      SaveFileDialog dlgSave = new SaveFileDialog();
      dlgSave.DefaultExt = "csv";
      dlgSave.Filter = "CSV Files (*.csv)|*.csv";
      // The default file name embeds the current date as day, full month name and year.
      dlgSave.FileName = string.Format("ActiveNet {0:dd MMMM yyyy}.csv", DateTime.Now);
      using (dlgSave)
        if (dlgSave.ShowDialog() == DialogResult.OK)
        {
          const string delimiter = ",";
          System.Text.StringBuilder csv = new System.Text.StringBuilder();

          List<string> line = new List<string>
                      {
                        "QUAVIRA", "Timestamp", "Tool ID", "Action", "Status", "Additional", "Battery",
                        "Status 1", "Range 1", "Status 2", "Range 2", "Status 3", "Range 3", 
                        "Status 4", "Range 4", "Status 5", "Range 5", "Status 6", "Range 6", "Status 7", "Range 7",
                        "Source"
                      };
          csv.AppendLine(string.Join(delimiter, line.ToArray()));
          foreach (System.Tuple<AEInterface, HiddenData> interfaceData in data)
          {
            foreach (MergedData row in interfaceData.Item2.MergedList)
            {
              line.Clear();
              line.Add(interfaceData.Item1.SerialNumber.ToString());
              // Only Additional is quoted; every other field is written as it is.
              line.Add(row.Timestamp.ToLocalTime().ToString());
              line.Add(row.Tool == null ? "" : row.Tool.SerialNumber.ToString());
              line.Add(row.Action);
              line.Add(row.Status);
              if (row.Additional != null) // Force quote strings in case they contain commas.
                line.Add(@"""" + row.Additional + @"""");
              else
                line.Add("");

              // A battery or range of -1 means no value, so it becomes an empty cell rather than
              // "-1".
              if(row.Battery == -1) line.Add("");
              else line.Add(row.Battery.ToString());

              for (uint j = 0; j < 7; j++)
              {
                line.Add(row.GetUnitStatus(j).ToString());
                if (row.GetUnitOffset(j) == -1)
                  line.Add("");
                else
                  line.Add(row.GetUnitOffset(j).ToString());
              }

              line.Add(row.Source.ToString());
              csv.AppendLine(string.Join(delimiter, line.ToArray()));
            }
          }
          // Clears only this instance's merged list, not the lists of the HiddenData objects in
          // data, and does so before the file is written.
          _mergedList.Clear();            
          System.IO.File.WriteAllText(dlgSave.FileName, csv.ToString());
        }
    }

    /// <summary>
    /// Deletes the row with this hash code from the first table in _tables that holds it, plus, for
    /// an adjustment, its linked tool status. Returns true when some table lost exactly one row.
    /// Only the database changes; the dictionaries and the merged list keep the record. For
    /// example, a tool check's hash removes nothing from Adjustment, removes one row from
    /// ToolStatus, then stops.
    /// </summary>
    internal bool DeleteRecord(int dataHashCode)
    {
      int rowsChanged = 0;
      bool changesMade = false;
      foreach (var table in _tables)
      {
        int tsHashCode;
        if (table == "Adjustment")
        {
          // The link comes from the in-memory tool status dictionary; when that lookup returns
          // null, no linked delete runs.
          PacketToolStatus packetToolStatus = _toolStatusDict.FromAdjustmentHashCode(dataHashCode);
          tsHashCode = packetToolStatus == null ? -1 : packetToolStatus.DataHashCode;
        }
        else
          tsHashCode = -1;

        using (SQLiteCommand command = new SQLiteCommand(
                                                       string.Format("DELETE FROM {0} WHERE DataHashCode=@dataHashCode",
                                                                     table),
                                                       SQLiteCommonConnection.Connection))
        {
          command.Parameters.AddWithValue("@dataHashCode", dataHashCode);
          rowsChanged = command.ExecuteNonQuery();
        }
        changesMade |= rowsChanged == 1;

        // The linked tool status delete runs whether or not the adjustment delete removed a row,
        // and its row count is not checked.
        if (tsHashCode != -1)
        {
          // also need to delete the ToolStatus that matches it...
          using (SQLiteCommand command = new SQLiteCommand(string.Format("DELETE FROM ToolStatus WHERE DataHashCode=@tsHashCode"),
                                                       SQLiteCommonConnection.Connection))
          {
            command.Parameters.AddWithValue("@tsHashCode", tsHashCode);
            command.ExecuteNonQuery();
          }
        }

        if( rowsChanged == 1 )
          break;
      }

      return changesMade;
    }

    /// <summary>
    /// Copies the packets, sorts them by timestamp and stores each one by DataHashCode, so when two
    /// share a hash code the later one is written last and kept. The caller's collection is emptied
    /// afterwards.
    /// </summary>
    internal void UpdateData(PacketCollection<PacketAdjustment> adjustmentRecords)
    {
      // Sort adjustment records.
      List<PacketAdjustment> sorted = new List<PacketAdjustment>( adjustmentRecords.Packets );
      sorted.Sort((pa1, pa2) => pa1.Timestamp.CompareTo( pa2.Timestamp));

      // Add to the dictionary.
      foreach (PacketAdjustment adjustmentRecord in sorted)
        _adjustmentDict[adjustmentRecord.DataHashCode] = adjustmentRecord;

      // Delete the list.
      adjustmentRecords.Clear();
    }
    
    /// <summary>
    /// Same steps for tool status packets. Each packet's AdjustmentHashCode later decides whether
    /// it gets its own row or is reached through an adjustment.
    /// </summary>
    internal void UpdateData(PacketCollection<PacketToolStatus> toolStatusRecords)
    {
      // Sort tool status records.
      List<PacketToolStatus> sorted = new List<PacketToolStatus>( toolStatusRecords.Packets );
      sorted.Sort((pa1, pa2) => pa1.Timestamp.CompareTo( pa2.Timestamp));

      // Add to the dictionary.
      foreach (PacketToolStatus toolStatus in sorted)
        _toolStatusDict[toolStatus.DataHashCode] = toolStatus;

      // Delete the list.
      toolStatusRecords.Clear();
    }

    /// <summary>
    /// Same steps for tool operation packets.
    /// </summary>
    internal void UpdateData(PacketCollection<PacketToolOp> toolOpRecords)
    {
      // Sort tool operations records.
      List<PacketToolOp> sorted = new List<PacketToolOp>( toolOpRecords.Packets );
      sorted.Sort((pa1, pa2) => pa1.Timestamp.CompareTo( pa2.Timestamp));

      // Add to the dictionary.
      foreach (PacketToolOp toolOp in sorted)
        _toolOpDict[toolOp.DataHashCode] = toolOp;

      // Delete the list.
      toolOpRecords.Clear();
    }

    /// <summary>
    /// Log events are stored unsorted from the collection's Values, and the collection is not
    /// cleared.
    /// </summary>
    internal void UpdateData(PacketCollection<PacketLogEvent> logEventRecords)
    {
      foreach (PacketLogEvent logEvent in logEventRecords.Values)
        _logEventDict[logEvent.DataHashCode] = logEvent;
    }

    /// <summary>
    /// Counts the in-memory records of the three displayed kinds, leaving out log events. Tool
    /// statuses linked to an adjustment are counted although they get no row of their own, so the
    /// total can exceed the merged list's size.
    /// </summary>
    internal int GetTotalNumRows()
    {
      return _adjustmentDict.Count + _toolStatusDict.Count + _toolOpDict.Count;
    }
    
    // To quickly get the number of rows in the database to optimise data grid view row load.
    internal int GetTotalRowsInDatabase()
    {
      // Leaves out the LogEvent table, matching GetTotalNumRows.
      return GetRowsInTable("Adjustment") + GetRowsInTable("ToolStatus") + GetRowsInTable("ToolOperation");
    }

    /// <summary>
    /// COUNT(*) comes back as a 64-bit integer and is cast to int. table is formatted straight into
    /// the SQL, so callers pass only the fixed names used above.
    /// </summary>
    private static int GetRowsInTable(string table)
    {
      long numRows;
      using (SQLiteCommand command = new SQLiteCommand(string.Format("SELECT Count(*) FROM {0}", table), SQLiteCommonConnection.Connection))
      {
        numRows = (long)command.ExecuteScalar();
      }
      return ((int)numRows);
    }

    /// <summary>
    /// Asks for a cutoff date and deletes every record older than it from all four tables, either
    /// for every interface or only for the one whose serial number is selectedQuavira. -1 means
    /// none is selected, and the form is told so. Reports the total removed; in-memory data is left
    /// untouched.
    /// </summary>
    internal void TrimRecords(int selectedQuavira)
    {
      int rowsDeleted = 0;

      using (TrimRecordsForm form = new TrimRecordsForm())
      {
        form.SelectQUAVIRA(selectedQuavira != -1);
        // Moves the form's date back one month and sets it to midnight, so the cutoff offered is
        // one month before the form's own default.
        form.TrimDate = form.TrimDate.AddMonths(-1);
        form.TrimDate = new DateTime(form.TrimDate.Year, form.TrimDate.Month, form.TrimDate.Day);
        if (form.ShowDialog() == DialogResult.OK)
        {
          bool doTrim = false;
          // Both confirmations default to No, and the second appears only when all interfaces are
          // chosen.
          if (MessageBox.Show("Are you sure? This action cannot be undone.", "Confirm deletion", MessageBoxButtons.YesNo,
                              MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
          {
            doTrim = true;
            if (form.AllAEIs)
            {
              if (MessageBox.Show(
                "This action will trim the records for ALL the configured Interfaces.\r\n\r\nDo you want to continue?",
                "Confirm deletion", MessageBoxButtons.YesNo,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
              {
                doTrim = false;
              }
            }
          }

          if (doTrim)
          {
            if (form.AllAEIs)
            {
              foreach (string table in _tables)
              {
                // DateTime is in UTC.
                using (
                  SQLiteCommand command =
                    new SQLiteCommand(string.Format("DELETE FROM {0} WHERE [Timestamp]<@timestamp", table),
                                      SQLiteCommonConnection.Connection))
                {
                  // The local cutoff is converted to UTC to match the stored timestamps. Midnight
                  // local time in a zone one hour ahead of UTC becomes 23:00 UTC on the previous
                  // day.
                  command.Parameters.AddWithValue("@timestamp", form.TrimDate.ToUniversalTime());
                  rowsDeleted += command.ExecuteNonQuery();
                }
              }
            }
            else
            {
              foreach (string table in _tables)
              {
                using (
                  SQLiteCommand command =
                    new SQLiteCommand(
                      string.Format("DELETE FROM {0} WHERE [Timestamp]<@timestamp AND QUAVIRASerialNo=@aeiserialno",
                                    table),
                      SQLiteCommonConnection.Connection))
                {
                  command.Parameters.AddWithValue("@timestamp", form.TrimDate.ToUniversalTime());
                  // selectedQuavira is bound even when it is -1; only form.AllAEIs decides which
                  // branch runs.
                  command.Parameters.AddWithValue("@aeiserialno", selectedQuavira);
                  rowsDeleted += command.ExecuteNonQuery();
                }
              }
            }
            MessageBox.Show(string.Format("{0} records deleted.", rowsDeleted), "Completed", MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
          }
        }
      }
    }

    /// <summary>
    /// Deletes many records and returns true when at least one table lost exactly one row. For each
    /// code every table is tried, unless an adjustment with a linked tool status stops the loop
    /// once its delete removes one row.
    /// </summary>
    internal bool DeleteRecords(List<int> codes)
    {
      int rowsChanged = 0;
      int rowsChangedTotal = 0;
      bool changesMade = false;
      int tsHashCode = -1;
      // All deletes run in one transaction. Any exception rolls back every delete in the batch and
      // the method returns false.
      using (SQLiteTransaction transaction = SQLiteCommonConnection.Connection.BeginTransaction())
      {
        // Shows the wait cursor while deleting, and the finally block restores it after a commit
        // or a rollback.
        Cursor cur = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;
        try
        {
          foreach (var dataHashCode in codes)
          {
            foreach (var table in _tables)
            {
              if (table == "Adjustment")
              {
                PacketToolStatus packetToolStatus = _toolStatusDict.FromAdjustmentHashCode(dataHashCode);
                tsHashCode = packetToolStatus == null ? -1 : packetToolStatus.DataHashCode;
              }
              else
                tsHashCode = -1;

              string command = string.Format("DELETE FROM {0} WHERE DataHashCode=@dataHashCode", table);
              using (SQLiteCommand sqCommand = new SQLiteCommand(command, SQLiteCommonConnection.Connection))
              {
                sqCommand.CommandText = command;
                sqCommand.Parameters.AddWithValue("@dataHashCode", dataHashCode);
                rowsChanged = sqCommand.ExecuteNonQuery();
              }
              rowsChangedTotal += rowsChanged;
              changesMade |= rowsChanged == 1;
              if (tsHashCode != -1)
              {
                // also need to delete the ToolStatus that matches it...
                using (
                  SQLiteCommand sqCommand =
                    new SQLiteCommand(string.Format("DELETE FROM ToolStatus WHERE DataHashCode=@tsHashCode"),
                                      SQLiteCommonConnection.Connection))
                {
                  sqCommand.Parameters.AddWithValue("@tsHashCode", tsHashCode);
                  rowsChangedTotal += sqCommand.ExecuteNonQuery();
                }

                // This early exit sits in the linked branch, which runs only for the Adjustment
                // table, so codes without a link are tried against all four tables.
                if (rowsChanged == 1)
                  break;
              }
            }
          }
          transaction.Commit();
        }
        catch(Exception)
        {
          transaction.Rollback();
          changesMade = false;
          MessageBox.Show("Error deleting records, rolling back changes.", "ActiveNet");
        }
        finally
        {
          Cursor.Current = cur;
        }
      }
      return changesMade;
    }

    /// <summary>
    /// Fills the given list with the distinct non-null tools in the current merged list, so it
    /// reflects the last BuildMergedList. Grouping uses AETool's default equality, and each group's
    /// first Tool is its key.
    /// </summary>
    internal void GetToolIdsOnQuavira(List<AETool> toolsOnQuavira, AEInterface quavira)
    {
      toolsOnQuavira.Clear();
      List<AETool> allTools = _mergedList.GroupBy(x => x.Tool).Select(grp => grp.First().Tool).ToList();
      foreach(AETool entry in allTools)
      {
        if (entry != null)
          toolsOnQuavira.Add(entry);
      }
    }

    #endregion Public and Internal methods
  }
}
