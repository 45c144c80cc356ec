/*
 * Writeback packet: a common header followed by a 16-byte payload holding a double value, an int
 * user code and four padding bytes, copied as raw bytes. It maps to the Writeback table, where
 * UserCode is the key for update, delete and select. Column ordinals are cached per instance on
 * the first read.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;

namespace TorviTra
{
    /// <summary>
    /// Structure for holding the writeback packet message
    /// </summary>
    public sealed class PacketWriteback : PacketHeader, IPacket
    {
        #region structures

        /// <summary>
        /// Eight bytes of double at offset 0, the int user code at offset 8, and padding bytes 12
        /// to 15, giving 16 bytes, which is how far ReadFromPacket advances the offset.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        private struct DataStruct
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.R8)]
            public double value;

            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.I4)]
            public int userCode;

            /// <summary>
            /// The four dummy bytes only pad the payload to 16 bytes; no property or SQL command
            /// uses them.
            /// </summary>
            [FieldOffset(12)]
            [MarshalAs(UnmanagedType.U1)]
            public byte dummy12;

            [FieldOffset(13)]
            [MarshalAs(UnmanagedType.U1)]
            public byte dummy13;

            [FieldOffset(14)]
            [MarshalAs(UnmanagedType.U1)]
            public byte dummy14;

            [FieldOffset(15)]
            [MarshalAs(UnmanagedType.U1)]
            public byte dummy15;
        }
        #endregion

        #region const, static
        public const double NotFoundValue = 4.89006021380121e+07;
        #endregion

        #region Members
        private DataStruct _data;
        /// <summary>
        /// Per-instance caches, unlike the static ones in the tool status packet; -1 means not yet
        /// looked up.
        /// </summary>
        private int _userCodeOrdinal = -1;
        private int _valueOrdinal = -1;
        #endregion

        #region Constructor

        public PacketWriteback()
            : base(PacketType.Writeback)
        {
        }
        #endregion

        #region Properties

        public int UserCode
        {
            get
            {
                return _data.userCode;
            }
            set
            {
                _data.userCode = value;
            }
        }

        public double Value
        {
            get
            {
                return _data.value;
            }
            set
            {
                _data.value = value;
            }
        }
        #endregion

        #region Packet Functions

        /// <summary>
        /// Converts the packet into a byte array.
        /// </summary>
        /// <returns>Packet as a byte array.</returns>
        public override byte[] ConvertToPacket()
        {
            byte[] headerBytes = base.ConvertToPacket();
            byte[] dataBytes = ByteArrayConverter.RawSerialize(_data);
            byte[] packet = new byte[headerBytes.Length +
                dataBytes.Length];

            headerBytes.CopyTo(packet, 0);
            dataBytes.CopyTo(packet, headerBytes.Length);

            return packet;
        }

        /// <summary>
        /// Converts the packet byte array into it's constituant parts.
        /// </summary>
        /// <param name="packet">Packet as a byte array.</param>
        /// <param name="offset">Offset into the packet.</param>
        public override void ReadFromPacket(byte[] packet, ref int offset)
        {
            // packet header
            base.ReadFromPacket(packet, ref offset);
            // packet data
            object dataObject = ByteArrayConverter.RawDeserialize(packet, offset,
                _data.GetType());
            _data = (DataStruct)dataObject;
            // Advances past the 16-byte payload so the offset ends just after this packet.
            offset += Marshal.SizeOf(typeof(DataStruct));


        }
        #endregion

        #region Database Functions

        /// <summary>
        /// The Value ordinal is set last, so if the UserCode lookup throws, the -1 sentinel that
        /// ReadFromDataReader checks stays in place.
        /// </summary>
        private void SetupOrdinals(SQLiteDataReader reader)
        {
            _userCodeOrdinal = reader.GetOrdinal("UserCode");
            _valueOrdinal = reader.GetOrdinal("Value");
        }

        /// <summary>
        /// Fills the packet object with data from the sqlite record.
        /// Note, this only reads the data elements, not header properties.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadFromDataReader(SQLiteDataReader reader)
        {
            // The lookup happens once per packet object; a fresh object looks the ordinals up
            // again.
            if (_valueOrdinal == -1) SetupOrdinals(reader);
            base.ReadFromDataReader(reader);
            _data.userCode = reader.GetInt32(_userCodeOrdinal);
            _data.value = reader.GetDouble(_valueOrdinal);
        }

        public override SQLiteCommand GetInsertCommand()
        {
            // New rows are always inserted with status Queued, whatever Status the packet carries;
            // Timestamp is treated as ticks and stored as UTC.
            SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Writeback (UserCode,Value,Status,Timestamp) VALUES (@UserCode,@Value,@Status,@Timestamp)", SQLiteCommonConnection.Connection);
            cmd.Parameters.AddWithValue("@UserCode", _data.userCode);
            cmd.Parameters.AddWithValue("@Value", _data.value);
            cmd.Parameters.AddWithValue("@Status", (byte)PacketHeader.PacketStatus.Queued);
            cmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            return cmd;
        }

        public override SQLiteCommand GetUpdateCommand()
        {
            // Unlike the insert, the update writes the packet's own Status. It matches by
            // UserCode, so every row sharing that code is changed.
            SQLiteCommand cmd = new SQLiteCommand("UPDATE Writeback SET Value=@Value,Status=@Status,Timestamp=@Timestamp WHERE UserCode=@UserCode", SQLiteCommonConnection.Connection);
            cmd.Parameters.AddWithValue("@UserCode", _data.userCode);
            cmd.Parameters.AddWithValue("@Value", _data.value);
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            return cmd;
        }

        public override SQLiteCommand GetDeleteCommand()
        {
            // Removes every row with this user code.
            SQLiteCommand cmd = new SQLiteCommand("DELETE FROM Writeback WHERE UserCode=@UserCode", SQLiteCommonConnection.Connection);
            cmd.Parameters.AddWithValue("@UserCode", _data.userCode);
            return cmd;
        }

        public override SQLiteCommand GetSelectCommand()
        {
            // Selects by user code only, so if duplicates exist, more than one row can come back.
            SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM Writeback WHERE UserCode=@UserCode", SQLiteCommonConnection.Connection);
            cmd.Parameters.AddWithValue("@UserCode", _data.userCode);
            return cmd;
        }

        /// <summary>
        /// Matches the table name written into each SQL command above.
        /// </summary>
        public override string GetTableName()
        {
            return "Writeback";
        }

        #endregion
    }
}
