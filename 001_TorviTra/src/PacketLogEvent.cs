/*
 * Turns off CS0618 warnings in this file, which would otherwise report uses of members marked
 * Obsolete. The file defines a log-event packet: a header, then a 16-byte event struct, then a
 * UTF-8 text payload whose byte length is stored in that struct. ConvertToPacket and
 * ReadFromPacket write and read the three parts in that order. The SQLite methods store the same
 * fields in the LogEvent table, and when DataHashCode is zero they derive it from the serial
 * number, tool id and timestamp.
 */
#pragma warning disable 618
using System;
using System.Data;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Text;

namespace TorviTra
{
    [Obsolete("Now handled by PacketToolOp.")]
    public sealed class PacketLogEvent : PacketHeader, IPacket
    {
        /// <summary>
        /// This is the second block on the wire, placed right after the 32-byte header. logEvent
        /// and the payload length take the first 8 bytes, and two unused ints fill the block out to
        /// 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        private struct DataStruct
        {
            [FieldOffset(0)][MarshalAs (UnmanagedType.I4)] public LogEvents logEvent;
            [FieldOffset(4)][MarshalAs (UnmanagedType.I4)] public int       additionalBytes;
            [FieldOffset(8)][MarshalAs (UnmanagedType.I4)] public int  dummy8;
            [FieldOffset(12)][MarshalAs (UnmanagedType.I4)] public int dummy12;
        }

        #region Public Enums

        public enum LogEvents
        {
            Unset,
            CalibrateInterface,
            Reboot,
            UpdVersion,
            Error,
            Calibrated,
            AGCStrengthAdjust,
            AGCVoltageAdjust
        }

        #endregion

        #region Public Properties

        public LogEvents LogEvent
        {
            get { return _data.logEvent; }
            set { _data.logEvent = value; }
        }

        /// <summary>
        /// If the value is longer than 255 characters, the field keeps its first 255 characters and
        /// the setter then throws. A caller that catches the exception is left holding the
        /// truncated text.
        /// </summary>
        public string Additional
        {
            get { return _additional; }
            set
            {
                _additional = value;
                if (_additional.Length > 255)
                {
                    _additional = _additional.Substring(0, 255); 
                    throw new Exception("Additional data string was too long, limit is 255 chars.");
                }
            }
        }
        #endregion

        private DataStruct _data;
        private string _additional = "";
        
        /// <summary>
        /// Unlike the header's ordinals, these are instance fields, so each new PacketLogEvent
        /// looks up the columns again on its first read.
        /// </summary>
        private int _logEventOrdinal = -1;
        private int _additionalOrdinal = -1;

        public PacketLogEvent()
            : base(PacketType.LogEvent)
        {
            LogEvent      = LogEvents.Unset;
        }

        /// <summary>
        /// The output is the header bytes, then this struct, then the UTF-8 text. For example, with
        /// Additional "abc", a 32-byte header and a 16-byte struct give a packet of 32 + 16 + 3 =
        /// 51 bytes.
        /// </summary>
        public override byte[] ConvertToPacket()
        {
            byte[] headerBytes = base.ConvertToPacket();
            
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] additionalBytes = encoding.GetBytes(_additional);
            // The length is taken from the encoded bytes and not from the string length, because
            // UTF-8 can use several bytes for one character.
            _data.additionalBytes = additionalBytes.Length;
            
            byte[] dataBytes = ByteArrayConverter.RawSerialize(_data);
            
            byte[] packet  = new byte[headerBytes.Length + dataBytes.Length + additionalBytes.Length];
            
            headerBytes.CopyTo(packet, 0);
            dataBytes.CopyTo(packet, headerBytes.Length);
            if (additionalBytes.Length > 0)
            {
                additionalBytes.CopyTo(packet, headerBytes.Length + dataBytes.Length);
            }
          
            return packet;
        }

        public override void ReadFromPacket(byte[] packet, ref int offset)
        {
            base.ReadFromPacket(packet, ref offset);
            Object dataAsObject = ByteArrayConverter.RawDeserialize(packet, offset, (_data.GetType()));
            _data = (DataStruct) dataAsObject;
            offset += Marshal.SizeOf(typeof(DataStruct));

            // The declared length comes from the incoming bytes. It is rejected when it is
            // negative or larger than the bytes left after the struct, before anything is decoded.
            if (_data.additionalBytes < 0 || _data.additionalBytes > packet.Length - offset)
            {
                throw new ArgumentOutOfRangeException("packet", "Additional data length does not fit within the packet.");
            }

            if (_data.additionalBytes > 0)
            {
                UTF8Encoding encoding = new UTF8Encoding();
                _additional = encoding.GetString(packet, offset, _data.additionalBytes); 
            }
            else
            {
                _additional = "";
            }
            // Leaves offset at the first byte after this packet.
            offset += _data.additionalBytes;
        }
        
        private void SetupOrdinals(SQLiteDataReader reader)
        {
            _logEventOrdinal  = reader.GetOrdinal("LogEvent");
            _additionalOrdinal  = reader.GetOrdinal("Additional");
        }

        public override void ReadFromDataReader(SQLiteDataReader reader)
        {
            if (_additionalOrdinal == -1)
            {
                SetupOrdinals(reader);
            }

            base.ReadFromDataReader(reader);

            _data.logEvent        = (LogEvents) reader.GetInt16(_logEventOrdinal);
            _additional    = reader.GetString(_additionalOrdinal);
            
            // This counts characters, not UTF-8 bytes. ConvertToPacket recomputes the value from
            // the encoded bytes before anything is sent.
            _data.additionalBytes = _additional.Length;
        }

        public override SQLiteCommand GetInsertCommand()
        {
            SQLiteCommand insertCmd = new SQLiteCommand(
                "INSERT INTO LogEvent(ToolID,Status,Retries,Timestamp,LogEvent,Additional,QUAVIRASerialNo,DataHashCode,Source) " +
                "VALUES(@ToolId,@Status,@Retries,@Timestamp,@LogEvent,@Additional,@QUAVIRASerialNo,@DataHashCode,@Source)"
            , SQLiteCommonConnection.Connection);

            insertCmd.Parameters.AddWithValue("@ToolId", ToolId);
            insertCmd.Parameters.AddWithValue("@LogEvent", _data.logEvent);
            insertCmd.Parameters.AddWithValue("@Additional", _additional);
            insertCmd.Parameters.AddWithValue("@Status", (ushort) Status);
            insertCmd.Parameters.AddWithValue("@Retries", Retries);
            insertCmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            insertCmd.Parameters.AddWithValue("@QUAVIRASerialNo", QUAVIRASerialNo);

            // A zero hash is replaced by the XOR of the serial number, the tool id and both 32-bit
            // halves of the timestamp. For example, serial 5, tool 3 and ticks 0x0000000100000002
            // give 5^3=6, then 6^2=4, then 4^1=5. The new hash is also stored on the packet, so
            // later update, select and delete commands use it.
            if (DataHashCode == 0)
            {
                DataHashCode = QUAVIRASerialNo ^ ToolId ^ (int)Timestamp ^ (int)(Timestamp >> 32);
            }
            insertCmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            insertCmd.Parameters.AddWithValue("@Source", (byte) Source);
            
            return insertCmd;
        }

        /// <summary>
        /// Updates status, retries, timestamp and text only. LogEvent, ToolID, serial number and
        /// source keep the values they were inserted with.
        /// </summary>
        public override SQLiteCommand GetUpdateCommand()
        {
            SQLiteCommand updateCmd = new SQLiteCommand(
                "UPDATE LogEvent SET Status=@Status,Retries=@Retries,Timestamp=@Timestamp,Additional=@Additional" +
                " WHERE DataHashCode=@DataHashCode", SQLiteCommonConnection.Connection);
            updateCmd.Parameters.AddWithValue("@Additional", _additional);
            updateCmd.Parameters.AddWithValue("@Status", (ushort) Status);
            updateCmd.Parameters.AddWithValue("@Retries", Retries);
            updateCmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            updateCmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            return updateCmd;
        }

        public override string GetTableName()
        {
            return "LogEvent";
        }

    }
}
