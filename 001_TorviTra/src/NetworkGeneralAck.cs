using System;
using System.Runtime.InteropServices;

namespace TorviTra
{
    /// <summary>
    /// Reply to a network request that carries only the outcome: a fixed 24-byte record.
    /// </summary>
    public class NetworkGeneralAck : NetworkCommonData
    {
        /// <summary>
        /// Create a new NetworkGeneralAck
        /// </summary>
        public NetworkGeneralAck()
        {
            PacketType = Type.NetworkGeneralAck;
            PacketStructureVersion = 1;
            Timestamp = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// The packet type
        /// </summary>
        public Type PacketType { get { return _data.packetType; } set { _data.packetType = value; } }

        /// <summary>
        /// Version of packet structure
        /// </summary>
        public byte PacketStructureVersion { get { return _data.packetStructureVersion; } private set { _data.packetStructureVersion = value; } }

        /// <summary>
        /// In Universal Coordinated Time
        /// </summary>
        public long Timestamp { get { return _data.timestamp; } set { _data.timestamp = value; } }

        /// <summary>
        /// Id number for tool having acknowledgement status
        /// </summary>
        public uint ToolId { get { return _data.toolId; } set { _data.toolId = value; } }

        /// <summary>
        /// Serial number of the QUAVIRA connected to the tool
        /// </summary>
        public uint QuaviraSerialNumber { get { return _data.quaviraSerialNumber; } set { _data.quaviraSerialNumber = value; } }

        /// <summary>
        /// Outcome of the requested action
        /// </summary>
        public Status ActionStatus { get { return _data.actionStatus; } set { _data.actionStatus = value; } }

        /// <summary>
        /// The first 21 bytes share their layout with NetworkStatusAckData.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 24)]
        private struct NetworkGeneralAckData
        {
            [FieldOffset(0), MarshalAs(UnmanagedType.U1)]
            public Type packetType;
            [FieldOffset(1), MarshalAs(UnmanagedType.U1)]
            public byte packetStructureVersion;
            [FieldOffset(2), MarshalAs(UnmanagedType.U2)]
            public UInt16 reserved2;
            [FieldOffset(4), MarshalAs(UnmanagedType.U4)]
            public uint toolId;
            [FieldOffset(8), MarshalAs(UnmanagedType.I8)]
            public long timestamp;
            [FieldOffset(16), MarshalAs(UnmanagedType.U4)]
            public uint quaviraSerialNumber;
            [FieldOffset(20), MarshalAs(UnmanagedType.U1)]
            public Status actionStatus;
            [FieldOffset(21), MarshalAs(UnmanagedType.U1)]
            public byte reserved21;
            [FieldOffset(22), MarshalAs(UnmanagedType.U2)]
            public UInt16 reserved22;
        }
        private NetworkGeneralAckData _data;

        /// <summary>
        /// Convert this acknowledgement to a format suitable for sending over the network.
        /// </summary>
        /// <returns>The byte array.</returns>
        public byte[] ConvertToPacket()
        {
            try {
                return ByteArrayConverter.RawSerialize(_data);
            } catch (Exception) {
                throw new Exception("Error encoding NetworkGeneralAck packet.");
            }
        }
    }
}
