/*
 * Finds the oldest ToolStatus record that is still queued and has fewer than three retries, and
 * returns it as a packet object, or null. CheckPendingToolStatuses runs the query and hands the
 * reader to PendingToolStatusReader. That helper stores the decoded packet in a field, which
 * CheckPendingToolStatuses copies out and then clears.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace TorviTra
{
    public sealed class PacketToolStatusHandler : PacketHandler<PacketToolStatus>
    {
        #region Private Members
        private PacketToolStatus _pendingToolStatusPacket;

        #endregion

        #region Constructors
        public PacketToolStatusHandler(string connectionString)
            : base(connectionString)
        {

        }

        /// <summary>
        /// Always throws; use the constructor that takes a connection string.
        /// </summary>
        public PacketToolStatusHandler()
        {
            throw (new Exception("Do not call this constructor."));
        }

        #endregion

        #region private functions

        /// <param name="rdr"></param>
        private void PendingToolStatusReader(SQLiteDataReader rdr)
        {
            // Only the first row is read; because the query is ordered by ascending Timestamp,
            // that row is the oldest match.
            if (rdr.Read() == true)
            {
                _pendingToolStatusPacket = new PacketToolStatus();
                _pendingToolStatusPacket.ReadFromDataReader(rdr);
            }
        }

        #endregion

        #region Public Functions

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public PacketToolStatus CheckPendingToolStatuses()
        {
            PacketToolStatus returnValue;
            _pendingToolStatusPacket = null;
            // The Queued status is written into the SQL as its numeric byte value.
            string sql = string.Format("SELECT * FROM ToolStatus WHERE Status={0} AND Retries<3 ORDER BY Timestamp", (byte)PacketHeader.PacketStatus.Queued);
            try
            {
                using (SQLiteCommand sqlCmd = new SQLiteCommand(sql, SQLiteCommonConnection.Connection))
                {
                    using (SQLiteDataReader dataReader = sqlCmd.ExecuteReader())
                    {
                        PendingToolStatusReader(dataReader);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing table or a bad column, yields null, just like
                // having no pending row.
                _pendingToolStatusPacket = null;
            }
            finally
            {
                // The field is cleared in finally, so no packet carries over into the next call.
                returnValue = _pendingToolStatusPacket;
                _pendingToolStatusPacket = null;
            }
            return returnValue;
        }
        #endregion
    }
}
