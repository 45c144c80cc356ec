using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;

namespace TorviTra
{
    /// <summary>
    /// Stores, reads and answers packets of one type. Every database call goes through
    /// SQLiteCommonConnection.Connection of the calling thread, which the caller opens.
    /// </summary>
    public class PacketHandler<T> where T : PacketHeader, IPacket, new()
    {
        #region constructors
        protected PacketHandler()
        {
        }

        /// <summary>
        /// connectionString is the database path, or "" where the thread's connection is already
        /// open; the handler itself works through the thread's connection either way.
        /// </summary>
        public PacketHandler(string connectionString)
        {
        }
        #endregion

        #region packet handling

        /// <summary>
        /// Answers one received packet: SendData is stamped, stored and acknowledged, RequestData
        /// returns the stored row, RequestAllData returns every row since the packet's Timestamp,
        /// DeleteData and CancelData are acknowledged. Any other action throws.
        /// </summary>
        public virtual byte[] HandlePacket(byte[] bytesReceived)
        {
            T packetReceived = new T();

            int offset = 0;
            packetReceived.ReadFromPacket(bytesReceived, ref offset);
            CheckTime(packetReceived);

            byte[] replyPacket = null;

            switch (packetReceived.Action)
            {
                case PacketHeader.PacketAction.SendData:
                    if (QUAVIRAInfo.IsQUAVIRA)
                    {
                        packetReceived.QUAVIRASerialNo = QUAVIRAInfo.SerialNo;
                    }
                    packetReceived.StampTime();
                    if (!WriteToDb(packetReceived))
                    {
                        packetReceived.Error = PacketHeader.PacketError.ErrorStoringRecord;
                    }
                    packetReceived.Action = PacketHeader.PacketAction.AckData;
                    replyPacket = packetReceived.ConvertToPacket();
                    break;

                case PacketHeader.PacketAction.RequestData:
                    if (!ReadOneFromDb(ref packetReceived))
                    {
                        packetReceived.Error = PacketHeader.PacketError.RecordNotFound;
                    }
                    packetReceived.Action = PacketHeader.PacketAction.ReturnData;
                    replyPacket = packetReceived.ConvertToPacket();
                    break;

                case PacketHeader.PacketAction.RequestAllData:
                    ReadAllFromDb(packetReceived, out replyPacket);
                    break;

                case PacketHeader.PacketAction.DeleteData:
                    if (!DeleteFromDb(packetReceived))
                    {
                        packetReceived.Error = PacketHeader.PacketError.ErrorDeletingRecord;
                    }
                    packetReceived.Action = PacketHeader.PacketAction.AckData;
                    replyPacket = packetReceived.ConvertToPacket();
                    break;

                case PacketHeader.PacketAction.CancelData:
                    packetReceived.StampTime();
                    if (!CancelInDb(packetReceived))
                    {
                        packetReceived.Error = PacketHeader.PacketError.ErrorStoringRecord;
                    }
                    packetReceived.Action = PacketHeader.PacketAction.AckData;
                    replyPacket = packetReceived.ConvertToPacket();
                    break;
            }

            if (replyPacket != null)
            {
                return replyPacket;
            }
            throw new Exception("Incorrect incoming " + packetReceived.Type + " packet.");
        }

        /// <summary>
        /// On a QUAVIRA, a request sent with SendData carries the sender's clock, which becomes
        /// the local clock. A PC's clock is never changed.
        /// </summary>
        protected void CheckTime(T packet)
        {
            if (QUAVIRAInfo.IsQUAVIRA && packet.Action == PacketHeader.PacketAction.SendData)
            {
                SystemTime.SetTime(new DateTime(packet.Timestamp, DateTimeKind.Utc));
            }
        }

        #endregion

        #region database

        /// <summary>
        /// Inserts the packet, or updates its row when its DataHashCode is stored already, so a
        /// packet received twice keeps one row with the later values.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual bool WriteToDb(T packet)
        {
            try
            {
                long stored = 0;
                if (packet.DataHashCode != 0)
                {
                    using (SQLiteCommand countCmd = new SQLiteCommand("SELECT COUNT(*) FROM " + packet.GetTableName() + " WHERE DataHashCode=@DataHashCode", SQLiteCommonConnection.Connection))
                    {
                        countCmd.Parameters.AddWithValue("@DataHashCode", packet.DataHashCode);
                        stored = Convert.ToInt64(countCmd.ExecuteScalar());
                    }
                }
                using (SQLiteCommand writeCmd = stored > 0 ? packet.GetUpdateCommand() : packet.GetInsertCommand())
                {
                    return SQLiteHelper.ExecuteNonQueryTransacted(writeCmd) > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Fills packet from its stored row; false when there is none.
        /// </summary>
        protected bool ReadOneFromDb(ref T packet)
        {
            try
            {
                using (SQLiteCommand selectCmd = packet.GetSelectCommand())
                using (SQLiteDataReader reader = selectCmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        packet.ReadFromDataReader(reader);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// packetData holds every row since packet's Timestamp as packet bytes, one after
        /// another, or the single byte 0x00 when there is none; false in that case.
        /// </summary>
        protected bool ReadAllFromDb(T packet, out byte[] packetData)
        {
            List<byte> data = new List<byte>();
            try
            {
                using (SQLiteCommand selectCmd = packet.GetSelectFromDateCommand(new DateTime(packet.Timestamp, DateTimeKind.Utc)))
                using (SQLiteDataReader reader = selectCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T row = new T();
                        row.ReadFromDataReader(reader);
                        data.AddRange(row.ConvertToPacket());
                    }
                }
            }
            catch (Exception)
            {
                data.Clear();
            }

            if (data.Count == 0)
            {
                packetData = new byte[] { 0x00 };
                return false;
            }
            packetData = data.ToArray();
            return true;
        }

        protected bool DeleteFromDb(T packet)
        {
            return ExecuteCommand(packet.GetDeleteCommand());
        }

        /// <summary>
        /// Cancels the row only while it is still queued; false when nothing was cancelled.
        /// </summary>
        protected bool CancelInDb(T packet)
        {
            return ExecuteCommand(packet.GetCancelCommand());
        }

        private static bool ExecuteCommand(SQLiteCommand command)
        {
            try
            {
                using (command)
                {
                    return SQLiteHelper.ExecuteNonQueryTransacted(command) > 0;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The oldest row still queued with fewer than 3 retries, or null when there is none.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public T GetPendingAction()
        {
            T pending = new T();
            try
            {
                using (SQLiteCommand selectCmd = new SQLiteCommand("SELECT * FROM " + pending.GetTableName() + " WHERE Status=@Queued AND Retries<3 ORDER BY Timestamp LIMIT 1", SQLiteCommonConnection.Connection))
                {
                    selectCmd.Parameters.AddWithValue("@Queued", (int)PacketHeader.PacketStatus.Queued);
                    using (SQLiteDataReader reader = selectCmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            pending.ReadFromDataReader(reader);
                            return pending;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        #endregion
    }
}
