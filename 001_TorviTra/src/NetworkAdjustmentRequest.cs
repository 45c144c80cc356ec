using System;
using System.Runtime.InteropServices;

namespace TorviTra
{
    /// <summary>
    /// Request to adjust a tool's units 1 to 7; the reply is a NetworkGeneralAck. The wire record
    /// is a fixed 32 bytes.
    /// </summary>
    public class NetworkAdjustmentRequest : NetworkCommonData
    {
        /// <summary>
        /// Create a new NetworkAdjustmentRequest
        /// </summary>
        public NetworkAdjustmentRequest()
        {
            PacketType = Type.NetworkAdjustmentRequest;
            PacketStructureVersion = 1;
            Timestamp = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// The packet type
        /// </summary>
        public Type PacketType { get { return _data.packetType; } private set { _data.packetType = value; } }

        /// <summary>
        /// Version of packet structure
        /// </summary>
        public byte PacketStructureVersion { get { return _data.packetStructureVersion; } private set { _data.packetStructureVersion = value; } }

        /// <summary>
        /// In UTC (ticks)
        /// </summary>
        public long Timestamp { get { return _data.timestamp; } set { _data.timestamp = value; } }

        /// <summary>
        /// Tool serial number of the tool to adjust
        /// </summary>
        public uint ToolId { get { return _data.toolId; } set { _data.toolId = value; } }

        /// <summary>
        /// Adjustment of unit 1 to 7; any other number throws.
        /// </summary>
        public short Adjustment(int unit)
        {
            switch (unit) {
                case 1:
                    return _data.adjustment1;
                case 2:
                    return _data.adjustment2;
                case 3:
                    return _data.adjustment3;
                case 4:
                    return _data.adjustment4;
                case 5:
                    return _data.adjustment5;
                case 6:
                    return _data.adjustment6;
                case 7:
                    return _data.adjustment7;
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// The first 16 bytes share their layout with NetworkStatusQueryData: type, version,
        /// reserved, toolId, timestamp. The seven adjustments follow.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 32)]
        private struct NetworkAdjustmentRequestData
        {
            [FieldOffset(0), MarshalAs(UnmanagedType.U1)]
            public Type packetType;
            [FieldOffset(1), MarshalAs(UnmanagedType.U1)]
            public byte packetStructureVersion;
            [FieldOffset(2), MarshalAs(UnmanagedType.U2)]
            public UInt16 reserved;
            [FieldOffset(4), MarshalAs(UnmanagedType.U4)]
            public uint toolId;
            [FieldOffset(8), MarshalAs(UnmanagedType.I8)]
            public long timestamp;
            [FieldOffset(16), MarshalAs(UnmanagedType.I2)]
            public short adjustment1;
            [FieldOffset(18), MarshalAs(UnmanagedType.I2)]
            public short adjustment2;
            [FieldOffset(20), MarshalAs(UnmanagedType.I2)]
            public short adjustment3;
            [FieldOffset(22), MarshalAs(UnmanagedType.I2)]
            public short adjustment4;
            [FieldOffset(24), MarshalAs(UnmanagedType.I2)]
            public short adjustment5;
            [FieldOffset(26), MarshalAs(UnmanagedType.I2)]
            public short adjustment6;
            [FieldOffset(28), MarshalAs(UnmanagedType.I2)]
            public short adjustment7;
            [FieldOffset(30), MarshalAs(UnmanagedType.U2)]
            public UInt16 reserved30;
        }
        private NetworkAdjustmentRequestData _data;

        /// <summary>
        /// Extract an adjustment request from a byte array.
        /// </summary>
        /// <param name="packet">The byte array.</param>
        public void ReadFromPacket(byte[] packet)
        {
            try {
                _data = (NetworkAdjustmentRequestData)
                    ByteArrayConverter.RawDeserialize(packet, 0, typeof(NetworkAdjustmentRequestData));
            } catch (Exception) {
                throw new Exception("Error decoding the NetworkAdjustmentRequest packet.");
            }
        }
    }
}
