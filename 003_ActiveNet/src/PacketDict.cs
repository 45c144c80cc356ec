using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using TorviTra;

namespace ActiveNet
{
    #region PacketDict

    /// <summary>
    /// One interface's rows of a packet table, keyed by DataHashCode, as LogEventDict holds the
    /// log events.
    /// </summary>
    class PacketDict<T> : Dictionary<int, T> where T : PacketHeader, IPacket, new()
    {
        /// <summary>
        /// Clears the dictionary before reading. On a database error, a message box is shown and
        /// the dictionary keeps only the rows read before the failure.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        internal void FillDictionary(AEInterface quavira)
        {
            Clear();

            try
            {
                string cmdStr = "SELECT * FROM " + new T().GetTableName() + " WHERE QUAVIRASerialNo=@serialNo";

                using (var cmd = new SQLiteCommand(cmdStr, SQLiteCommonConnection.Connection))
                {
                    cmd.Parameters.AddWithValue("@serialNo", quavira.SerialNumber);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            T packet = new T();
                            packet.ReadFromDataReader(rdr);
                            this[packet.DataHashCode] = packet;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error opening database: " + e.Message, @"Database error");
            }
        }

        /// <summary>
        /// The number of rows of the tool; 0 for no tool.
        /// </summary>
        internal int MatchingRowsToMerge(AETool tool)
        {
            return tool == null ? 0 : Values.Count(packet => packet.ToolId == tool.SerialNumber);
        }
    }
    #endregion
}
