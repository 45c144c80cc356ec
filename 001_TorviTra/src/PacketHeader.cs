/*
 * Defines the 32-byte header at the front of every packet and the shared SQLite plumbing for the
 * packet classes built on it. The header fields live in one explicitly laid-out struct that the
 * public properties read and write. ConvertToPacket and ReadFromPacket move that struct to and
 * from bytes, and subclasses append their own data after it. The Get…Command methods build SQLite
 * commands against SQLiteCommonConnection.Connection using the table name each subclass returns.
 * ReadFromDataReader fills the header from a query row, caching column ordinals in static fields
 * on its first call.
 */
using System;
using System.Data.SQLite;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace TorviTra
{
    public abstract class PacketHeader
    {
        /// <summary>
        /// These ordinals are static, so they are shared by every instance of every subclass. A
        /// value of -1 means not yet resolved; SetupOrdinals fills all seven on the first
        /// ReadFromDataReader call, and later readers reuse those positions.
        /// </summary>
        static private int _toolIdOrdinal    = -1;
        static private int _statusOrdinal    = -1;
        static private int _retriesOrdinal   = -1;
        static private int _timestampOrdinal = -1;
        static private int _quaviraSerialNoOrdinal = -1;
        static private int _dataHashCodeOrdinal     = -1;
        static private int _sourceOrdinal = -1;

        /// <summary>
        /// Holds all header state; the properties below are thin wrappers over its fields, so
        /// ConvertToPacket always serializes the current property values.
        /// </summary>
        private DataStruct _data;
        
        /// <summary>
        /// The explicit offsets fix the wire layout: four single-byte fields, two 16-bit fields,
        /// then the 64-bit timestamp at byte 8 and four 32-bit ints from byte 16. Moving or
        /// resizing a field changes the packet format for every packet type.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 32)]
        private struct DataStruct
        {
            [FieldOffset(0)][MarshalAs (UnmanagedType.U1)] public PacketType      packetType;
            [FieldOffset(1)][MarshalAs (UnmanagedType.U1)] public PacketAction    action;
            [FieldOffset(2)][MarshalAs (UnmanagedType.U1)] public PacketSource    source;
            [FieldOffset(3)][MarshalAs (UnmanagedType.U1)] public byte    retries;
            [FieldOffset(4)][MarshalAs (UnmanagedType.U2)] public PacketError     error;
            [FieldOffset(6)][MarshalAs (UnmanagedType.U2)] public PacketStatus    status;
            [FieldOffset(8)][MarshalAs (UnmanagedType.U8)] public long     timestamp;
            [FieldOffset(16)][MarshalAs (UnmanagedType.I4)] public int     dataHashCode;
            [FieldOffset(20)][MarshalAs (UnmanagedType.I4)] public int     quaviraSerialNo;
            [FieldOffset(24)][MarshalAs (UnmanagedType.I4)] public int     toolId;
            /// <summary>
            /// Has no property and keeps bytes 28–31 of the 32-byte layout; ReadFromPacket
            /// overwrites it with whatever the sender supplied.
            /// </summary>
            [FieldOffset(28)][MarshalAs (UnmanagedType.I4)] public int     dummy28;
        }

        #region Public Enums
        public enum PacketAction : byte
        {
            None,
            RequestData,
            RequestAllData,
            ReturnData,
            SendData,
            AckData,
            DeleteData,
            RejectRequest,
            CancelData
        }

        public enum PacketError : ushort
        {
            OK,
            RecordNotFound,
            ErrorDeletingRecord,
            ErrorStoringRecord,
            RecordExists,
            InvalidAction
        }

        public enum PacketSource : byte
        {
            Unset,
            ActiveNet,
            CNC,
            User,
            WebUI,
            Mobile
        }
        
        public enum PacketStatus : ushort
        {
            Queued,
            Active,
            Completed,
            NoCommandAck,
            Error,
            ToolNotFound,
            Cancelled,
            NoStatusAck,
            ExistingRecord,
            ErrorStoringRecord,
            NoRecordForToolId,
            UnknownCommand,
            UnknownEsbVersion,
            NoSuchCartridge,
            CheckCartridge,
            Success_Client,
            Success_Server,
            Fail_CompensationFailed,
            Fail_ZeroComp_TooBig,
            RxCmdOk,
            RxProgressOk,
            RxLightsDimmedFailed,
            RxLightsOffFailed,
            RxBatteryRemoved,
            RxNoConnection,
            RxNoCmdResponse,
            RxNoProgressResponse
        }

        public enum PacketType : byte
        {
            Debug,
            Adjustment,
            ToolStatus,
            Update,
            Calibrate,
            ToolOp,
            Writeback,
            UserAdjustment,
            UserAdjustmentQuery,
            LogEvent,
            BinaryData,
            User5Adjustment,
            NetworkAdjustmentRequest,
            NetworkStatusQuery,
            NetworkGeneralAck,
            NetworkStatusAck
        }
        #endregion

        #region Public Properties
        public PacketAction Action
        {
            get { return _data.action; }
            set { _data.action = value; }
        }

        public PacketError Error
        {
            get { return _data.error; }
            set { _data.error = value; }
        }

        public PacketSource Source
        {
            get { return _data.source; }
            set { _data.source = value; }
        }

        public PacketType Type
        {
            get { return _data.packetType; }
            set { _data.packetType = value; }
        }

        public long Timestamp
        {
            get { return _data.timestamp; }
            set { _data.timestamp = value; }
        }

        public int DataHashCode
        {
            get { return _data.dataHashCode; }
            set { _data.dataHashCode = value; }
        }

        public int QUAVIRASerialNo
        {
            get { return _data.quaviraSerialNo; }
            set { _data.quaviraSerialNo = value; }
        }

        public PacketStatus Status
        {
            get { return _data.status; }
            set { _data.status = value; }
        }

        public byte Retries
        {
            get { return _data.retries; }
            set { _data.retries = value; }
        }

        public int ToolId
        {
            get { return _data.toolId; }
            set { _data.toolId = value; }
        }

        /// <summary>
        /// Builds human-readable text from Status. For Error it uses the nested switch on Error.
        /// Any status not listed here returns an empty string, and so does Error combined with
        /// InvalidAction.
        /// </summary>
        public virtual string StatusDescription
        {
            get
            {
                string description = "";
                switch (Status)
                {
                    case PacketStatus.Queued:
                        description = "Action has been queued.";
                        break;
                    case PacketStatus.Active :
                        description = "Action is being processed.";
                        break;
                    case PacketStatus.Completed:
                         description = "Action has completed.";
                        break;
                    case PacketStatus.NoCommandAck:
                        description = "Command acknowledgement not received from the BrivoNia tool.";
                        break;
                    case PacketStatus.NoStatusAck :
                        description = "Status acknowledgement not received from the BrivoNia tool.";
                        break;
                    case PacketStatus.Error :
                        switch (Error)
                        {
                            case PacketError.OK :
                                description = "No error.";
                                break;
                            case PacketError.RecordNotFound :
                                description = "Record not found.";
                                break;
                            case PacketError.ErrorDeletingRecord :
                                description = "Error deleting record.";
                                break;
                            case PacketError.ErrorStoringRecord :
                                description = "Error storing record.";
                                break;
                            case PacketError.RecordExists :
                                description = "Record already exists.";
                                break;
                        }
                        break;
                    case PacketStatus.ToolNotFound :
                        description = "BrivoNia tool was not found.";
                        break;
                    case PacketStatus.Cancelled :
                        description = "Action has been cancelled.";
                        break;
                }
                return description;
            }
        }
        #endregion

        public PacketHeader(PacketType type)
        {
            _data.action       = PacketAction.None;
            _data.error        = PacketError.OK;
            _data.source       = PacketSource.ActiveNet;
            _data.packetType   = type;
            // Defaults the timestamp to the ticks of 1 January 1970. Status, Retries, ToolId and
            // QUAVIRASerialNo keep their zero defaults, which are Queued for Status.
            _data.timestamp    = new DateTime(1970,1,1).Ticks;
            _data.dataHashCode = 0;
        }
        
        /// <summary>
        /// Returns only the header bytes; subclasses call this first and append their own struct
        /// and payload after it.
        /// </summary>
        public virtual byte[] ConvertToPacket()
        {
            return ByteArrayConverter.RawSerialize(_data);
        }
        
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual SQLiteCommand GetCancelCommand()
        {
            // Only rows still in Queued status are switched to Cancelled. A row already Active,
            // Completed or in any other status is left unchanged. The table name is concatenated
            // into the SQL, while every value is passed as a parameter.
            SQLiteCommand cancelCmd = new SQLiteCommand("UPDATE " + GetTableName() + " SET Status=@Cancelled,Timestamp=@Timestamp WHERE DataHashCode=@DataHashCode AND Status=@Queued", SQLiteCommonConnection.Connection);
            cancelCmd.Parameters.AddWithValue("@Queued", (int)PacketStatus.Queued);
            cancelCmd.Parameters.AddWithValue("@Cancelled", (int)PacketStatus.Cancelled);
            cancelCmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            // Timestamp stores DateTime ticks, so wrapping them as a UTC DateTime gives the value
            // that ReadFromDataReader later converts back to ticks.
            cancelCmd.Parameters.AddWithValue("@Timestamp", new DateTime(Timestamp, DateTimeKind.Utc));
            return cancelCmd;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual SQLiteCommand GetDeleteCommand()
        {
            SQLiteCommand deleteCmd = new SQLiteCommand("DELETE FROM " + GetTableName() + " WHERE DataHashCode=@DataHashCode", SQLiteCommonConnection.Connection);
            deleteCmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            return deleteCmd;
        }
        
        public abstract SQLiteCommand GetInsertCommand();
        
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual SQLiteCommand GetSelectCommand()
        {
            // Matches rows by DataHashCode alone, so the header must already carry the hash of a
            // stored record for this to find it.
            SQLiteCommand selectCmd = new SQLiteCommand("SELECT * FROM " + GetTableName() + " WHERE DataHashCode=@DataHashCode", SQLiteCommonConnection.Connection); 
            selectCmd.Parameters.AddWithValue("@DataHashCode", DataHashCode);
            return selectCmd;
        }
       
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual SQLiteCommand GetSelectFromDateCommand(DateTime fromDate)
        {
            // Selects every row whose Timestamp is at or after fromDate and ignores this packet's
            // own fields apart from the table name.
            SQLiteCommand selectCmd = new SQLiteCommand("SELECT DISTINCT * FROM " + GetTableName() + " WHERE Timestamp>=@Timestamp", SQLiteCommonConnection.Connection); 
            selectCmd.Parameters.AddWithValue("@Timestamp", fromDate);
            return selectCmd;
        }
        
        public abstract SQLiteCommand GetUpdateCommand();
        
        public abstract string GetTableName();

        /// <summary>
        /// Resolves the header columns by name once. The positions are then used for rows from any
        /// table read through this base class.
        /// </summary>
        private void SetupOrdinals(SQLiteDataReader reader)
        {
            _toolIdOrdinal    = reader.GetOrdinal("ToolID");
            _statusOrdinal    = reader.GetOrdinal("Status");
            _retriesOrdinal   = reader.GetOrdinal("Retries");
            _timestampOrdinal = reader.GetOrdinal("Timestamp");
            _quaviraSerialNoOrdinal     = reader.GetOrdinal("QUAVIRASerialNo");
            _dataHashCodeOrdinal    = reader.GetOrdinal("DataHashCode");
            _sourceOrdinal = reader.GetOrdinal("Source");
        }

        public virtual void ReadFromDataReader(SQLiteDataReader reader)
        {
           // The ordinals are all set together, so checking one of them is enough to know whether
           // they are resolved.
           if (_sourceOrdinal == -1)
           {
                SetupOrdinals(reader);
           }

           ToolId          = reader.GetInt32(_toolIdOrdinal);
           // Status is read as a 16-bit value to match its ushort width in the header struct.
           Status          = (PacketStatus) reader.GetInt16(_statusOrdinal);
           Retries         = reader.GetByte(_retriesOrdinal);
           DateTime dt     = reader.GetDateTime(_timestampOrdinal);
           // The stored DateTime is normalized to UTC before its ticks are kept, so that Timestamp
           // matches the UTC ticks that StampTime produces.
           dt = dt.ToUniversalTime();
           Timestamp       = dt.Ticks;
           QUAVIRASerialNo     = reader.GetInt32(_quaviraSerialNoOrdinal);
           DataHashCode    = reader.GetInt32(_dataHashCodeOrdinal);
           Source          = (PacketSource) reader.GetByte(_sourceOrdinal);
        }

        /// <summary>
        /// Replaces the entire header struct from the bytes at offset and then advances offset past
        /// it. Subclass overrides depend on this advance to read their own data directly after the
        /// header.
        /// </summary>
        public virtual void ReadFromPacket(byte[] packet, ref int offset)
        {
            Object dataAsObject = ByteArrayConverter.RawDeserialize(packet, offset, (_data.GetType()));
            _data = (DataStruct) dataAsObject;
            offset += Marshal.SizeOf(typeof(DataStruct));
        }
        
        /// <summary>
        /// Overwrites the timestamp with the current UTC ticks. Insert commands derive DataHashCode
        /// from the timestamp when the hash is zero, so the stamp affects that hash.
        /// </summary>
        public void StampTime()
        {
            _data.timestamp = DateTime.UtcNow.Ticks;
        }
    }
}
