/*
 * Represents an adjustment packet that carries eight signed 16-bit adjustment values plus
 * read-status and op-code bytes after a common header handled by the base class. The same object
 * moves between two forms. The network form is built by ConvertToPacket and parsed by
 * ReadFromPacket as header bytes followed by a fixed 24-byte block. The SQLite form is written by
 * the insert and update commands and loaded by ReadFromDataReader. DataHashCode ties the two
 * together: it is the key used by the update command and, when set, by the select command.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace TorviTra
{
    public sealed class PacketAdjustment : PacketHeader, IPacket
    {
        /// <summary>
        /// Column ordinals for the Adjustment table, shared by all instances and -1 until the first
        /// ReadFromDataReader call fills them.
        /// </summary>
        private static int _adjustment0Ordinal = -1;
        private static int _adjustment1Ordinal = -1;
        private static int _adjustment2Ordinal = -1;
        private static int _adjustment3Ordinal = -1;
        private static int _adjustment4Ordinal = -1;
        private static int _adjustment5Ordinal = -1;
        private static int _adjustment6Ordinal = -1;
        private static int _adjustment7Ordinal = -1;
        private static int _statusReadByCNCOrdinal = -1;

        public PacketAdjustment()
            : base(PacketType.Adjustment)
        {
        }

        /// <summary>
        /// Adds adjustment-specific wording to the base description; an Error status uses its own
        /// text only for RecordExists and otherwise defers to the base, as do statuses not listed.
        /// </summary>
        public override string StatusDescription
        {
            get
            {
                var statusDescription = "";
                switch (Status) {
                    case PacketStatus.Queued:
                        statusDescription = "Compensation has been queued.";
                        break;
                    case PacketStatus.Active:
                        statusDescription = "Compensation is being processed.";
                        break;
                    case PacketStatus.Completed:
                        statusDescription = "Compensation has completed.";
                        break;
                    case PacketStatus.Error:
                        if (Error == PacketError.RecordExists) {
                            statusDescription = "This tool already has an active compensation, please wait.";
                        } else {
                            statusDescription = base.StatusDescription;
                        }
                        break;
                    case PacketStatus.ToolNotFound:
                        statusDescription = "BrivoNia tool was not found.";
                        break;
                    case PacketStatus.Cancelled:
                        statusDescription = "Action has been cancelled.";
                        break;
                    default:
                        statusDescription = base.StatusDescription;
                        break;
                }
                return statusDescription;
            }
        }

        /// <summary>
        /// 24-byte data block that follows the header on the wire. The eight signed adjustments
        /// take offsets 0 to 14, two bytes each; the read-status byte is at 16 and the op code at
        /// 17. Bytes 18 to 23 are padding that keeps the block's size fixed at 24.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        private struct DataStruct
        {
            [FieldOffset(0), MarshalAs(UnmanagedType.I2)]
            public short adjustment0;
            [FieldOffset(2), MarshalAs(UnmanagedType.I2)]
            public short adjustment1;
            [FieldOffset(4), MarshalAs(UnmanagedType.I2)]
            public short adjustment2;
            [FieldOffset(6), MarshalAs(UnmanagedType.I2)]
            public short adjustment3;
            [FieldOffset(8), MarshalAs(UnmanagedType.I2)]
            public short adjustment4;
            [FieldOffset(10), MarshalAs(UnmanagedType.I2)]
            public short adjustment5;
            [FieldOffset(12), MarshalAs(UnmanagedType.I2)]
            public short adjustment6;
            [FieldOffset(14), MarshalAs(UnmanagedType.I2)]
            public short adjustment7;
            [FieldOffset(16), MarshalAs(UnmanagedType.U1)]
            public byte statusReadByCNC;
            [FieldOffset(17), MarshalAs(UnmanagedType.U1)]
            public byte opCode;
            [FieldOffset(18), MarshalAs(UnmanagedType.U2)]
            public UInt16 padding18;
            [FieldOffset(20), MarshalAs(UnmanagedType.I4)]
            public Int32 padding20;
        }
        private DataStruct _data;

        public short Adjustment0 { get { return _data.adjustment0; } set { _data.adjustment0 = value; } }
        public short Adjustment1 { get { return _data.adjustment1; } set { _data.adjustment1 = value; } }
        public short Adjustment2 { get { return _data.adjustment2; } set { _data.adjustment2 = value; } }
        public short Adjustment3 { get { return _data.adjustment3; } set { _data.adjustment3 = value; } }
        public short Adjustment4 { get { return _data.adjustment4; } set { _data.adjustment4 = value; } }
        public short Adjustment5 { get { return _data.adjustment5; } set { _data.adjustment5 = value; } }
        public short Adjustment6 { get { return _data.adjustment6; } set { _data.adjustment6 = value; } }
        public short Adjustment7 { get { return _data.adjustment7; } set { _data.adjustment7 = value; } }
        public byte OpCode { get { return _data.opCode; } set { _data.opCode = value; } }
        public byte StatusReadByCNC { get { return _data.statusReadByCNC; } set { _data.statusReadByCNC = value; } }

        /// <summary>
        /// Return a byte with a bit set for each non zero adjustment field
        /// </summary>
        /// <returns></returns>
        public byte GetFlags()
        {
            // Bit n is set when adjustment n is non-zero, regardless of sign; for example,
            // adjustment0 = 5 and adjustment3 = -2 with the rest zero gives 1 | 8 = 9.
            byte flags = 0;
            if (_data.adjustment0 != 0) { flags |= 1; }
            if (_data.adjustment1 != 0) { flags |= 2; }
            if (_data.adjustment2 != 0) { flags |= 4; }
            if (_data.adjustment3 != 0) { flags |= 8; }
            if (_data.adjustment4 != 0) { flags |= 16; }
            if (_data.adjustment5 != 0) { flags |= 32; }
            if (_data.adjustment6 != 0) { flags |= 64; }
            if (_data.adjustment7 != 0) { flags |= 128; }
            return (flags);
        }

        /// <summary>
        /// Return a collection of all adjustments, regardless of which unit it applies to
        /// </summary>
        /// <returns></returns>
        public IEnumerable<short> Adjustments()
        {
            // Yields the eight values in field order 0 to 7, zeros included. Each value is read
            // from the struct only when the enumerator reaches it, so changes made between steps
            // show up in later items.
            yield return _data.adjustment0;
            yield return _data.adjustment1;
            yield return _data.adjustment2;
            yield return _data.adjustment3;
            yield return _data.adjustment4;
            yield return _data.adjustment5;
            yield return _data.adjustment6;
            yield return _data.adjustment7;
        }

        /// <summary>
        /// The packet is the base header bytes followed immediately by the 24 data bytes, matching
        /// the order ReadFromPacket reads them; a 16-byte header, for instance, gives a 40-byte
        /// result with the data starting at index 16.
        /// </summary>
        public override byte[] ConvertToPacket()
        {
            var header = base.ConvertToPacket();
            var data = ByteArrayConverter.RawSerialize(_data);
            var output = new byte[header.Length + data.Length];
            header.CopyTo(output, 0);
            data.CopyTo(output, header.Length);
            return output;
        }

        public override void ReadFromPacket(byte[] packet, ref int offset)
        {
            // The data block is read at offset as the base call leaves it, and offset then moves
            // on by the struct's 24 bytes so the caller can continue from there.
            base.ReadFromPacket(packet, ref offset);
            object obj =
                ByteArrayConverter.RawDeserialize(packet, offset, _data.GetType());
            _data = (DataStruct)obj;
            offset += Marshal.SizeOf(typeof(DataStruct));
        }

        /// <summary>
        /// Looks columns up by name once; because the results go into static fields, every later
        /// reader is expected to have these columns at the same positions.
        /// </summary>
        private void SetupOrdinals(SQLiteDataReader reader)
        {
            _adjustment0Ordinal = reader.GetOrdinal("Adjustment0");
            _adjustment1Ordinal = reader.GetOrdinal("Adjustment1");
            _adjustment2Ordinal = reader.GetOrdinal("Adjustment2");
            _adjustment3Ordinal = reader.GetOrdinal("Adjustment3");
            _adjustment4Ordinal = reader.GetOrdinal("Adjustment4");
            _adjustment5Ordinal = reader.GetOrdinal("Adjustment5");
            _adjustment6Ordinal = reader.GetOrdinal("Adjustment6");
            _adjustment7Ordinal = reader.GetOrdinal("Adjustment7");
            _statusReadByCNCOrdinal = reader.GetOrdinal("StatusReadByCNC");
        }

        public override void ReadFromDataReader(SQLiteDataReader reader)
        {
            // The read-status ordinal is assigned last in SetupOrdinals, so it serves as the
            // marker that all nine ordinals are set.
            if (_statusReadByCNCOrdinal == -1) { SetupOrdinals(reader); }
            base.ReadFromDataReader(reader);
            // The row values land in the same struct fields that ConvertToPacket serializes.
            _data.adjustment0 = reader.GetInt16(_adjustment0Ordinal);
            _data.adjustment1 = reader.GetInt16(_adjustment1Ordinal);
            _data.adjustment2 = reader.GetInt16(_adjustment2Ordinal);
            _data.adjustment3 = reader.GetInt16(_adjustment3Ordinal);
            _data.adjustment4 = reader.GetInt16(_adjustment4Ordinal);
            _data.adjustment5 = reader.GetInt16(_adjustment5Ordinal);
            _data.adjustment6 = reader.GetInt16(_adjustment6Ordinal);
            _data.adjustment7 = reader.GetInt16(_adjustment7Ordinal);
            _data.statusReadByCNC = reader.GetByte(_statusReadByCNCOrdinal);
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public override SQLiteCommand GetInsertCommand()
        {
            // The column list and the parameter list are built by matching loops, so Adjustment0
            // to Adjustment7 line up with @Adjustment0 to @Adjustment7; only these fixed names
            // enter the SQL text, and all values go in as parameters.
            var sql = new StringBuilder();
            sql.Append("INSERT INTO Adjustment(ToolID");
            for (uint i = 0; i < 8; ++i) {
                sql.AppendFormat(",Adjustment{0}", i);
            }
            sql.Append(",Status,Retries,Timestamp,StatusReadByCNC,QUAVIRASerialNo,DataHashCode,Source) VALUES(@ToolId");
            for (uint i = 0; i < 8; ++i) {
                sql.AppendFormat(",@Adjustment{0}", i);
            }
            sql.Append(",@Status,@Retries,@Timestamp,@StatusReadByCNC,@QUAVIRASerialNo,@DataHashCode,@Source)");

            var cmd = new SQLiteCommand(sql.ToString(), SQLiteCommonConnection.Connection);
            cmd.Parameters.AddWithValue("@ToolId", ToolId);
            cmd.Parameters.AddWithValue("@Adjustment0", _data.adjustment0);
            cmd.Parameters.AddWithValue("@Adjustment1", _data.adjustment1);
            cmd.Parameters.AddWithValue("@Adjustment2", _data.adjustment2);
            cmd.Parameters.AddWithValue("@Adjustment3", _data.adjustment3);
            cmd.Parameters.AddWithValue("@Adjustment4", _data.adjustment4);
            cmd.Parameters.AddWithValue("@Adjustment5", _data.adjustment5);
            cmd.Parameters.AddWithValue("@Adjustment6", _data.adjustment6);
            cmd.Parameters.AddWithValue("@Adjustment7", _data.adjustment7);
            cmd.Parameters.AddWithValue("@StatusReadByCNC", _data.statusReadByCNC);
            cmd.Parameters.AddWithValue("@Status", (UInt16)Status);
            cmd.Parameters.AddWithValue("@Retries", Retries);
            // Timestamp holds ticks, so it is wrapped as a UTC DateTime before binding; the update
            // command uses the same conversion.
            cmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            cmd.Parameters.AddWithValue("@QUAVIRASerialNo", QUAVIRASerialNo);
            // A zero DataHashCode is filled in from the serial number, the tool id and both 32-bit
            // halves of the timestamp, then kept on the object so later update and select commands
            // use the same key. For example, serial 5, tool 3 and timestamp 0x0000000100000002
            // give 5 ^ 3 ^ 2 ^ 1 = 5.
            if (DataHashCode == 0) {
                DataHashCode = (QUAVIRASerialNo ^ ToolId ^ (int)Timestamp ^ (int)(Timestamp >> 32));
            }
            cmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            cmd.Parameters.AddWithValue("@Source", (byte)Source);
            return cmd;
        }

        public override SQLiteCommand GetUpdateCommand()
        {
            // Only the status, retry count, timestamp and read-status columns change; the row is
            // found by DataHashCode, so the adjustment values stored at insert stay as they were.
            var cmd = new SQLiteCommand("UPDATE Adjustment SET Status=@Status,Retries=@Retries,Timestamp=@Timestamp,StatusReadByCNC=@StatusReadByCNC" +
                " WHERE DataHashCode=@DataHashCode", SQLiteCommonConnection.Connection);
            cmd.Parameters.AddWithValue("@StatusReadByCNC", _data.statusReadByCNC);
            cmd.Parameters.AddWithValue("@Status", (UInt16)Status);
            cmd.Parameters.AddWithValue("@Retries", Retries);
            cmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            cmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            return cmd;
        }

        public override SQLiteCommand GetSelectCommand()
        {
            SQLiteCommand cmd;
            // With a known DataHashCode the base query is used; without one, the newest row for
            // this tool by Timestamp is chosen, and LIMIT 1 returns at most that single row.
            if (DataHashCode != 0) { cmd = base.GetSelectCommand(); }
            else
            {
                cmd = new SQLiteCommand("SELECT * FROM Adjustment WHERE ToolID=@ToolID ORDER BY TIMESTAMP DESC LIMIT 1", SQLiteCommonConnection.Connection);
                cmd.Parameters.AddWithValue("@ToolID", ToolId);
            }
            return cmd;
        }

        /// <summary>
        /// This table name is also written literally into the SQL of the insert, update and select
        /// commands above, so renaming the table means changing all of them.
        /// </summary>
        public override string GetTableName()
        {
            return ("Adjustment");
        }
    }

}
