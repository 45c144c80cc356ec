/*
 * Tool status packet: a common header followed by a fixed 40-byte payload. The payload holds eight
 * unit statuses, eight unit offsets, an adjustment hash, a bar status and a battery level.
 * ConvertToPacket and ReadFromPacket copy the payload struct as raw bytes after the header, and
 * the indexed accessors map unit numbers 0 to 7 onto the struct's separate fields. The database
 * methods map the same fields onto ToolStatus columns named UnitStatus0 to UnitStatus7 and
 * UnitOffset0 to UnitOffset7. The SQL for these columns is built in loops, so column lists and
 * parameter names line up by index. Column ordinals are cached in static fields on the first read
 * and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TorviTra
{
    /// <summary>
    /// Structure for holding the tool status packet message
    /// </summary>
    public sealed class PacketToolStatus : PacketHeader, IPacket
    {


        #region structures

        /// <summary>
        /// Explicit offsets fix the wire layout: statuses at bytes 0 to 14, offsets at 16 to 30,
        /// the int hash at 32, bar status at 36 and battery level at 38. Size 40 is how far
        /// ReadFromPacket advances the offset, so the sender must use the same layout.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 40)]
        private struct DataStruct
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus0;

            [FieldOffset(2)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus1;

            [FieldOffset(4)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus2;

            [FieldOffset(6)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus3;

            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus4;

            [FieldOffset(10)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus5;

            [FieldOffset(12)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus6;

            [FieldOffset(14)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitStatus7;

            [FieldOffset(16)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset0;

            [FieldOffset(18)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset1;

            [FieldOffset(20)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset2;

            [FieldOffset(22)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset3;

            [FieldOffset(24)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset4;

            [FieldOffset(26)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset5;

            [FieldOffset(28)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset6;

            [FieldOffset(30)]
            [MarshalAs(UnmanagedType.I2)]
            public short unitOffset7;

            [FieldOffset(32)]
            [MarshalAs(UnmanagedType.I4)]
            public int adjustmentHashCode;

            [FieldOffset(36)]
            [MarshalAs(UnmanagedType.I2)]
            public short barStatus;

            [FieldOffset(38)]
            [MarshalAs(UnmanagedType.U1)]
            public byte batteryLevel;

            /// <summary>
            /// Fills the last byte so the payload is exactly 40 bytes; no property, accessor or SQL
            /// command reads or writes it.
            /// </summary>
            [FieldOffset(39)]
            [MarshalAs(UnmanagedType.U1)]
            public byte dummy39;
        }
        #endregion

        #region Members
        /// <summary>
        /// The whole payload as a value-type struct; deserialising replaces it wholesale, and every
        /// property reads or writes one of its fields.
        /// </summary>
        DataStruct _data;
        #endregion

        #region Constructor

        /// <summary>
        /// Every payload field starts at zero as the struct default; the explicit assignment only
        /// restates that for the hash.
        /// </summary>
        public PacketToolStatus()
            : base(PacketType.ToolStatus)
        {
            // initialise
            _data.adjustmentHashCode = 0;
        }

        #endregion

        #region Properties

        public int AdjustmentHashCode
        {
            get
            {
                return _data.adjustmentHashCode;
            }
            set
            {
                _data.adjustmentHashCode = value;
            }
        }

        public short BarStatus
        {
            get
            {
                return _data.barStatus;
            }
            set
            {
                _data.barStatus = value;
            }
        }


        public byte BatteryLevel
        {
            get
            {
                return _data.batteryLevel;
            }
            set
            {
                _data.batteryLevel = value;
            }
        }


        #endregion

        #region public functions

        /// <summary>
        /// Unit 0 maps to unitStatus0 through to unit 7 mapping to unitStatus7; any other index
        /// returns -1, which is also a value a unit can hold.
        /// </summary>
        public short GetUnitStatus(uint unit)
        {
            short returnValue = -1;
            switch (unit)
            {
                case (0):
                    returnValue = _data.unitStatus0;
                    break;
                case (1):
                    returnValue = _data.unitStatus1;
                    break;
                case (2):
                    returnValue = _data.unitStatus2;
                    break;
                case (3):
                    returnValue = _data.unitStatus3;
                    break;
                case (4):
                    returnValue = _data.unitStatus4;
                    break;
                case (5):
                    returnValue = _data.unitStatus5;
                    break;
                case (6):
                    returnValue = _data.unitStatus6;
                    break;
                case (7):
                    returnValue = _data.unitStatus7;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// An index outside 0 to 7 matches no case, so the call changes nothing and reports
        /// nothing.
        /// </summary>
        public void SetUnitStatus(uint unit, short value)
        {
            switch (unit)
            {
                case (0):
                    _data.unitStatus0 = value;
                    break;
                case (1):
                    _data.unitStatus1 = value;
                    break;
                case (2):
                    _data.unitStatus2 = value;
                    break;
                case (3):
                    _data.unitStatus3 = value;
                    break;
                case (4):
                    _data.unitStatus4 = value;
                    break;
                case (5):
                    _data.unitStatus5 = value;
                    break;
                case (6):
                    _data.unitStatus6 = value;
                    break;
                case (7):
                    _data.unitStatus7 = value;
                    break;
            }
        }

        /// <summary>
        /// Same index mapping as GetUnitStatus but over the offset fields; out-of-range units give
        /// -1.
        /// </summary>
        public short GetUnitOffset(uint unit)
        {
            short returnValue = -1;
            switch (unit)
            {
                case (0):
                    returnValue = _data.unitOffset0;
                    break;
                case (1):
                    returnValue = _data.unitOffset1;
                    break;
                case (2):
                    returnValue = _data.unitOffset2;
                    break;
                case (3):
                    returnValue = _data.unitOffset3;
                    break;
                case (4):
                    returnValue = _data.unitOffset4;
                    break;
                case (5):
                    returnValue = _data.unitOffset5;
                    break;
                case (6):
                    returnValue = _data.unitOffset6;
                    break;
                case (7):
                    returnValue = _data.unitOffset7;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Out-of-range units are ignored silently, as in SetUnitStatus.
        /// </summary>
        public void SetUnitOffset(uint unit, short value)
        {
            switch (unit)
            {
                case (0):
                    _data.unitOffset0 = value;
                    break;
                case (1):
                    _data.unitOffset1 = value;
                    break;
                case (2):
                    _data.unitOffset2 = value;
                    break;
                case (3):
                    _data.unitOffset3 = value;
                    break;
                case (4):
                    _data.unitOffset4 = value;
                    break;
                case (5):
                    _data.unitOffset5 = value;
                    break;
                case (6):
                    _data.unitOffset6 = value;
                    break;
                case (7):
                    _data.unitOffset7 = value;
                    break;
            }
        }

        /// <summary>
        /// Yields the eight statuses in unit order 0 to 7. Because this is an iterator, the fields
        /// are read when the sequence is enumerated, not when the method is called.
        /// </summary>
        public IEnumerable<Int16> CartridgeStatuses()
        {
            yield return _data.unitStatus0;
            yield return _data.unitStatus1;
            yield return _data.unitStatus2;
            yield return _data.unitStatus3;
            yield return _data.unitStatus4;
            yield return _data.unitStatus5;
            yield return _data.unitStatus6;
            yield return _data.unitStatus7;
        }
        /// <summary>
        /// Yields the eight offsets in unit order, read at enumeration time like CartridgeStatuses.
        /// </summary>
        public IEnumerable<Int16> CartridgeOffsets()
        {
            yield return _data.unitOffset0;
            yield return _data.unitOffset1;
            yield return _data.unitOffset2;
            yield return _data.unitOffset3;
            yield return _data.unitOffset4;
            yield return _data.unitOffset5;
            yield return _data.unitOffset6;
            yield return _data.unitOffset7;
        }
        #endregion

        #region Packet Functions

        /// <summary>
        /// Converts the packet into a byte array.
        /// </summary>
        /// <returns>Packet as a byte array.</returns>
        public override byte[] ConvertToPacket()
        {
            // The result is the header bytes followed by the 40 payload bytes; for example, a
            // header of H bytes gives a packet of H + 40 bytes.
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
            // The payload is read from wherever the header left offset, so the base read must run
            // first and must leave offset exactly at the payload start.
            _data = (DataStruct)dataObject;
            // Advancing by the struct size (40) leaves offset just past this packet, for any
            // caller that keeps reading the buffer.
            offset += Marshal.SizeOf(typeof(DataStruct));

        }
        #endregion

        #region Database Functions

        /// <summary>
        /// Static caches shared by all instances, filled once from the first reader seen; this
        /// relies on every reader having the same ToolStatus column layout.
        /// </summary>
        private static int[] _unitStatusOrdinal = new int[8];
        private static int[] _unitOffsetOrdinal = new int[8];
        private static int _barStatusOrdinal = -1;
        private static int _batteryLevelOrdinal = -1;
        /// <summary>
        /// A value of -1 means the ordinals have not been looked up yet; ReadFromDataReader tests
        /// this field alone.
        /// </summary>
        private static int _adjustmentHashCodeOrdinal = -1;
        
        /// <summary>
        /// Looks up columns UnitStatus0 to UnitStatus7, then UnitOffset0 to UnitOffset7, then the
        /// three scalar columns. The hash ordinal is set last, so if a lookup throws part-way, the
        /// -1 sentinel stays and the setup runs again next time.
        /// </summary>
        private void SetupOrdinals(SQLiteDataReader reader)
        {
            for (uint index = 0; index < 8; ++index)
            {
                _unitStatusOrdinal[index] = reader.GetOrdinal("UnitStatus" + index);
            }
            for (uint index = 0; index < 8; ++index)
            {
                _unitOffsetOrdinal[index] = reader.GetOrdinal("UnitOffset" + index);
            }
            _barStatusOrdinal = reader.GetOrdinal("BarStatus");
            _batteryLevelOrdinal = reader.GetOrdinal("BatteryLevel");
            _adjustmentHashCodeOrdinal = reader.GetOrdinal("AdjustmentHashCode");
        }

        /// <summary>
        /// Fills the packet object with data from the sqlite record.
        /// Note, this only reads the data elements, not header properties.
        /// </summary>
        /// <param name="reader"></param>
        public override void ReadFromDataReader(SQLiteDataReader reader)
        {
            // Only the first read in the process pays for the ordinal lookups; later reads reuse
            // the cached indexes.
            if (_adjustmentHashCodeOrdinal == -1) SetupOrdinals(reader);
            // The base class fills the header properties; the lines below fill only the payload.
            base.ReadFromDataReader(reader);

            for (uint index = 0; index < 8; ++index)
            {
                // Each unit column is read as a 16-bit integer and routed through SetUnitStatus
                // with the same index, so column N fills unit N.
                SetUnitStatus(index, reader.GetInt16(_unitStatusOrdinal[index]));
            }
            for (uint index = 0; index < 8; ++index)
            {
                SetUnitOffset(index, reader.GetInt16(_unitOffsetOrdinal[index]));
            }
            _data.barStatus = reader.GetInt16(_barStatusOrdinal);
            // The battery level column is read as a single byte, matching the byte field in the
            // payload.
            _data.batteryLevel = reader.GetByte(_batteryLevelOrdinal);
            _data.adjustmentHashCode = reader.GetInt32(_adjustmentHashCodeOrdinal);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public override SQLiteCommand GetInsertCommand()
        {
            // The column list and the VALUES placeholders are both generated in the same order:
            // four header columns, then UnitStatus0 to UnitStatus7, then UnitOffset0 to
            // UnitOffset7, then the fixed tail. Any new column must be added to both halves in the
            // same position.
            StringBuilder query = new StringBuilder();
            query.Append("INSERT INTO ToolStatus(QUAVIRASerialNo,ToolID,Status,Retries");
            for(uint index=0; index < 8; ++index)
            {
                query.AppendFormat(",UnitStatus{0}", index);
            }
            for(uint index=0; index < 8; ++index)
            {
                query.AppendFormat(",UnitOffset{0}", index);
            }
            query.Append(",BarStatus,BatteryLevel,Timestamp,DataHashCode,AdjustmentHashCode,Source) VALUES(@QUAVIRASerialNo,@ToolId,@Status,@Retries");
            for (uint index = 0; index < 8; ++index)
            {
                query.AppendFormat(",@UnitStatus{0}", index);
            }
            for (uint index = 0; index < 8; ++index)
            {
                query.AppendFormat(",@UnitOffset{0}", index);
            }
            query.Append(",@BarStatus,@BatteryLevel,@Timestamp,@DataHashCode,@AdjustmentHashCode,@Source)");

            // The command runs on the shared connection from SQLiteCommonConnection; the caller
            // owns and disposes the command.
            SQLiteCommand cmd = new SQLiteCommand(query.ToString(), SQLiteCommonConnection.Connection);
            cmd.Parameters.AddWithValue("@QUAVIRASerialNo", QUAVIRASerialNo);
            cmd.Parameters.AddWithValue("@ToolId", ToolId);
            for (uint index = 0; index < 8; ++index)
            {
                cmd.Parameters.AddWithValue("@UnitStatus" + index, GetUnitStatus(index));
            }
            for (uint index = 0; index < 8; ++index)
            {
                cmd.Parameters.AddWithValue("@UnitOffset" + index, GetUnitOffset(index));
            }
            cmd.Parameters.AddWithValue("@BarStatus", _data.barStatus);
            cmd.Parameters.AddWithValue("@BatteryLevel", _data.batteryLevel);
            // Timestamp is treated as a tick count and stored as a UTC DateTime.
            cmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            // A zero DataHashCode is derived by XOR-ing the serial, the tool id and the low and
            // high 32 bits of Timestamp. For example, serial 5, tool 3 and Timestamp 0x100000002
            // give 5^3^2^1 = 5. The value is kept on the packet, so later update and select
            // commands see it too.
            if (DataHashCode == 0)
            {
                DataHashCode = QUAVIRASerialNo ^ ToolId ^ (int)Timestamp ^ (int)(Timestamp >> 32);
            }
            cmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            // Source is stored as its byte value.
            cmd.Parameters.AddWithValue("@Source", (byte)Source);
            cmd.Parameters.AddWithValue("@AdjustmentHashCode", _data.adjustmentHashCode);
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@Retries", Retries);
            return cmd;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public override SQLiteCommand GetUpdateCommand()
        {
            StringBuilder query = new StringBuilder();
            // Only Status, Retries, the payload columns, Timestamp and AdjustmentHashCode change;
            // serial, tool id and Source stay as first inserted.
            query.Append("UPDATE ToolStatus SET Status=@Status,Retries=@Retries");
            for (uint index = 0; index < 8; ++index)
            {
                query.AppendFormat(",UnitStatus{0}=@UnitStatus{0}", index);
            }
            for (uint index = 0; index < 8; ++index)
            {
                query.AppendFormat(",UnitOffset{0}=@UnitOffset{0}", index);
            }
            query.Append(",BarStatus=@BarStatus,BatteryLevel=@BatteryLevel");
            query.Append(",Timestamp=@Timestamp,AdjustmentHashCode=@AdjustmentHashCode");
            // Rows are matched by DataHashCode, so the packet must carry the hash that was stored
            // on insert, or the update matches no row.
            query.Append(" WHERE DataHashCode=@DataHashCode");

            SQLiteCommand cmd = new SQLiteCommand(query.ToString(), SQLiteCommonConnection.Connection);
            for (uint index = 0; index < 8; ++index)
            {
                cmd.Parameters.AddWithValue("@UnitStatus" + index, GetUnitStatus(index));
            }
            for (uint index = 0; index < 8; ++index)
            {
                cmd.Parameters.AddWithValue("@UnitOffset" + index, GetUnitOffset(index));
            }
            cmd.Parameters.AddWithValue("@BarStatus", _data.barStatus);
            cmd.Parameters.AddWithValue("@BatteryLevel", _data.batteryLevel);
            cmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            cmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            cmd.Parameters.AddWithValue("@AdjustmentHashCode", _data.adjustmentHashCode);
            cmd.Parameters.AddWithValue("@Status", Status);
            cmd.Parameters.AddWithValue("@Retries", Retries);
            return cmd;
        }

        public override SQLiteCommand GetSelectCommand()
        {
            SQLiteCommand cmd;
            // A packet that already has a hash uses the base class's select. Without one, the
            // query returns the most recent ToolStatus row for this ToolId, or no row at all.
            if (DataHashCode != 0)
            {
                cmd = base.GetSelectCommand();
            }
            else
            {
                cmd = new SQLiteCommand("SELECT * FROM ToolStatus WHERE ToolID=@ToolID ORDER BY TIMESTAMP DESC LIMIT 1", SQLiteCommonConnection.Connection);
                cmd.Parameters.AddWithValue("@ToolID", ToolId);
            }
            return cmd;
        }

        /// <summary>
        /// Matches the table name written literally into the SQL above.
        /// </summary>
        public override string GetTableName()
        {
            return "ToolStatus";
        }

        #endregion
    }
}
