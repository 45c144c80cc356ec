using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;
using TorviTra;

namespace ActiveNet
{
    #region LogEventDict

    /// <summary>
    /// A dictionary of PacketLogEvent objects.  When the Merged list is being built, every
    /// log packet that matches a data packet is deleted from the dictionary, thus allowing
    /// us to process the remaining log packets when the merged list has all been built
    /// </summary>
    class LogEventDict : Dictionary<int, PacketLogEvent>
    {
        int _rowsToMerge = 0;   // When the merged list is built, this is the number of rows for following log events

        /// <summary>
        /// Clears the dictionary and resets the row count before reading. On a database error, a
        /// message box is shown and the dictionary keeps only the rows read before the failure.
        /// </summary>
        internal void FillDictionary(AEInterface quavira)
        {
            Clear();
            _rowsToMerge = 0;

            try
            {
                string cmdStr = @"SELECT * FROM LogEvent WHERE QUAVIRASerialNo=@serialNo";

                using (var cmd = new SQLiteCommand(cmdStr, SQLiteCommonConnection.Connection))
                {
                    cmd.Parameters.AddWithValue("@serialNo", quavira.SerialNumber);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        FillDictReader(rdr);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error opening database: " + e.Message, @"Database error");
            }
        }

        private void FillDictReader(SQLiteDataReader rdr)
        {
            while (rdr.Read())
            {
                PacketLogEvent ple = new PacketLogEvent();
                ple.ReadFromDataReader(rdr);
                // Keyed by DataHashCode, so a later row with the same hash replaces an earlier
                // one.
                this[ple.DataHashCode] = ple;
            }
        }

        /// <summary>
        /// A null tool returns _rowsToMerge, which is 0 straight after FillDictionary. Otherwise
        /// this counts the events still in the dictionary whose ToolId matches the tool's serial
        /// number.
        /// </summary>
        internal int MatchingRowsToMerge(AETool tool)
        {
            int rowsMatching = 0;
            if (tool == null)
            {
                rowsMatching = _rowsToMerge;
            }
            else
            {
                foreach (PacketLogEvent logEvent in Values)
                {
                    if (tool.SerialNumber == logEvent.ToolId)
                    {
                        rowsMatching++;
                    }
                }
            }

            return rowsMatching;
        }
    }
    #endregion
}
