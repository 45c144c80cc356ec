/*
 * Defines the tool-operation packet: the 32-byte header, then a 16-byte block holding an
 * instruction and a payload length, then a UTF-8 text payload. It follows the same encode, decode
 * and SQLite pattern as the log-event packet, but against the ToolOperation table. It also differs
 * in two ways: setting Additional to an empty string has no effect, and the column ordinals are
 * static. ReadFromPacket checks the declared payload length against the bytes actually left before
 * decoding.
 */
using System;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Text;

namespace TorviTra
{
    /// <summary> A Tool Operation (calibration, update version) packet. </summary>
    public sealed class PacketToolOp : PacketHeader, IPacket
    {
        /// <summary>
        /// Sits directly after the header on the wire. instruction and the payload byte length fill
        /// the first 8 bytes, and two unused ints pad the block to 16.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 16)]
        private struct DataStruct
        {
            [FieldOffset(0)][MarshalAs (UnmanagedType.I4)] public Instructions instruction;
            [FieldOffset(4)][MarshalAs (UnmanagedType.I4)] public int       additionalBytes;
            [FieldOffset(8)][MarshalAs (UnmanagedType.I4)] public int  dummy8;
            [FieldOffset(12)][MarshalAs (UnmanagedType.I4)] public int dummy12;
        }

        #region Public Enums

        public enum Instructions
        {
            CalibrateInterface,
            Shutdown,
            WriteValue,
            ReadValue,
            ReplaceCartridge,
            Reboot,
            ManualDrive,
            MemoryDump,
            DataCapture,
            UpdVersion,
            CartridgeIDs,
            CartridgeRecords,
            ToolConfiguration,
            ReadCartridgeADCs,
            ToolParameters,
            CartridgeCalibration,
            Accelerometer,
            WriteToolConfiguration,
            ReturnToNormalMode,
            ReadCartridgeId,
            Configure,
            KeyPress,
            ToolCalGet
        }

        #endregion

        #region Public Properties

        public Instructions Instruction
        {
            get { return _data.instruction; }
            set { _data.instruction = value; }
        }

        public string Additional
        {
            get { return _additional; }
            set
            {
            	// doesn't do anything if value = ""
            	if ( value != "" )
            	{
                	_additional = value;               	
				}
            }
        }
        #endregion

        private DataStruct _data;
        private string _additional = "";
        
        /// <summary>
        /// Static, so they are resolved once and shared by all PacketToolOp instances for the life
        /// of the process.
        /// </summary>
        private static int _instructionOrdinal = -1;
        private static int _additionalOrdinal = -1;

        public PacketToolOp()
            : base(PacketType.ToolOp)
        {
        }
     
        /// <summary>
        /// Recomputes additionalBytes from the UTF-8 encoding on every call, so the length sent
        /// always matches the payload bytes appended. For example, "é" encodes as 2 bytes, giving
        /// 32 + 16 + 2 = 50 bytes in all.
        /// </summary>
        public override byte[] ConvertToPacket()
        {
            byte[] headerBytes = base.ConvertToPacket();

            UTF8Encoding encoding = new UTF8Encoding();
            byte[] additionalBytes = encoding.GetBytes(_additional);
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

            // A negative length, or one larger than the bytes that follow the struct, throws
            // before any decoding is attempted.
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
            // Advances offset past the payload, so it ends up just after the packet.
            offset += _data.additionalBytes;
        }
        
        private void SetupOrdinals(SQLiteDataReader reader)
        {
            _instructionOrdinal  = reader.GetOrdinal("Instruction");
            _additionalOrdinal  = reader.GetOrdinal("Additional");
        }

        public override void ReadFromDataReader(SQLiteDataReader reader)
        {
           if (_additionalOrdinal == -1)
           {
                SetupOrdinals(reader);
           }

           // The base call resolves the header ordinals and reads the header fields; after it, the
           // instruction and text are read from their own columns.
           base.ReadFromDataReader(reader);

           // The instruction is read as a 16-bit value and cast to the enum.
           _data.instruction    = (Instructions) reader.GetInt16(_instructionOrdinal);
           _additional          = reader.GetString(_additionalOrdinal);
            
           // This records the character count; ConvertToPacket later replaces it with the UTF-8
           // byte count.
           _data.additionalBytes    = _additional.Length;
        }

        public override SQLiteCommand GetInsertCommand()
        {
            SQLiteCommand insertCmd = new SQLiteCommand(
                "INSERT INTO ToolOperation(ToolID,Status,Retries,Timestamp,Instruction,Additional,QUAVIRASerialNo,DataHashCode,Source) " +
                "VALUES(@ToolId,@Status,@Retries,@Timestamp,@Instruction,@Additional,@QUAVIRASerialNo,@DataHashCode,@Source)"
            , SQLiteCommonConnection.Connection);

            insertCmd.Parameters.AddWithValue("@ToolId", ToolId);
            insertCmd.Parameters.AddWithValue("@Instruction", _data.instruction);
            insertCmd.Parameters.AddWithValue("@Additional", _additional);
            insertCmd.Parameters.AddWithValue("@Status", (ushort) Status);
            insertCmd.Parameters.AddWithValue("@Retries", Retries);
            insertCmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            insertCmd.Parameters.AddWithValue("@QUAVIRASerialNo", QUAVIRASerialNo);

            // A zero hash becomes serial ^ toolId ^ low 32 bits of the ticks ^ high 32 bits. For
            // example, serial 8, tool 1 and ticks 0x0000000200000004 give 8^1=9, then 9^4=13, then
            // 13^2=15. The result is kept on the packet, so the update and delete commands match
            // the inserted row.
            if (DataHashCode == 0)
            {
                DataHashCode        = QUAVIRASerialNo ^ ToolId ^ (int)Timestamp ^ (int)(Timestamp>>32);
            }
            insertCmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            insertCmd.Parameters.AddWithValue("@Source", (byte) Source);
            
            return insertCmd;
        }

        /// <summary>
        /// Rewrites status, retries, timestamp and text for the row with this DataHashCode. The
        /// instruction, tool id and source are not changed.
        /// </summary>
        public override SQLiteCommand GetUpdateCommand()
        {
            SQLiteCommand updateCmd = new SQLiteCommand(
                "UPDATE ToolOperation SET Status=@Status,Retries=@Retries,Timestamp=@Timestamp,Additional=@Additional" +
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
            return "ToolOperation";
        }

    }
}
